/*
 * Turns a hand-held SteamVR object into a picker for the .png and .jpg files in the IMG folder
 * next to the data folder. On the first frame it is attached to a hand, SetItemList builds one
 * labelled cube per file as children of this object. While it is held, the thumbstick scrolls
 * those cubes. Pressing one grab action while the other is held decodes the selected file and
 * spawns a floating, grabbable quad that shows it, sized to the image's aspect. SetController then
 * adds a sphere handle whose LinkScale targets that quad, and letting go destroys the cubes.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;
using System.IO;
using System.Linq;

public class LoadIMG : MonoBehaviour
{
    [SerializeField] GameObject Selector;

    [SerializeField] Material Mat;
    [SerializeField] Material MatAct;
    [SerializeField] Material MatScale;
    [SerializeField] Material MatScaleAct;
    [SerializeField] SteamVR_ActionSet ActionSet;
    [SerializeField] SteamVR_Action_Vector2 ActionVec2;
    [SerializeField] SteamVR_Action_Boolean GrabActionA;
    [SerializeField] SteamVR_Action_Boolean GrabActionB;
    [SerializeField] Material MatImg;
    [SerializeField] GameObject Player;

    Valve.VR.InteractionSystem.Interactable interactable;

    /// <summary>
    /// Entry cubes made by SetItemList; destroyed on release and cleared from the list on the next
    /// grab.
    /// </summary>
    List<GameObject> ItemList = null;

    /// <summary>
    /// Set on the first held frame so that the list is built once per grab; cleared when the object
    /// is not held.
    /// </summary>
    bool isClutched = false;

    // Start is called before the first frame update
    void Start()
    {
        interactable = GetComponent<Valve.VR.InteractionSystem.Interactable>();
        interactable.activateActionSetOnAttach = ActionSet;
        isClutched = false;

        ItemList = new List<GameObject>();

    }

    // Update is called once per frame
    void Update()
    {

        if (interactable.attachedToHand)
        {
            var source = interactable.attachedToHand.handType;
            if (!isClutched)
            {
                isClutched = true;

                SetItemList();
            }

            // True only on the frame one grab action goes down while the other is already held, in
            // either order, so holding both spawns one image, not one per frame.
            if (((GrabActionA.GetStateDown(source) && GrabActionB.GetState(source)  ) ||
                (GrabActionA.GetState(source) && GrabActionB.GetStateDown(source)  )) &&
                ItemList.Any(x => x.GetComponent<Item>().State))
            {
                // A press with no entry marked is ignored, so First always finds one.
                var item = ItemList.Where(x => x.GetComponent<Item>().State == true).First();
                Texture2D tex = ReadImage(item.GetComponent<Item>().Path);

                // Height over width, e.g. a 1920 x 1080 picture gives 0.5625, used to scale the
                // quad's height and passed to the scale handle.
                float ratio = (float)tex.height / (float)tex.width;

                var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
                go.transform.position = this.transform.position;
                // The quad takes this object's position but the rotation of its second child
                // (index 1), so the object needs at least two children.
                go.transform.eulerAngles = this.transform.GetChild(1).eulerAngles;
                // Width stays 0.1 and height becomes 0.1 × ratio, e.g. 0.05625 for a 1920 x 1080
                // image.
                go.transform.localScale = new Vector3(0.1f, 0.1f*ratio, 0.1f);
                go.GetComponent<Renderer>().material = MatImg;
                // Reading Renderer.material makes a copy for this renderer, so setting the texture
                // leaves the MatImg asset unchanged.
                go.GetComponent<Renderer>().material.SetTexture("_MainTex", tex);
                // The quad's MeshCollider is swapped for a trigger BoxCollider; Destroy only takes
                // effect at the end of the frame.
                Destroy(go.GetComponent<MeshCollider>());
                go.AddComponent<BoxCollider>();
                go.GetComponent<BoxCollider>().isTrigger = true;
                var throwable = go.AddComponent<Valve.VR.InteractionSystem.Throwable>();
                throwable.releaseVelocityStyle = Valve.VR.InteractionSystem.ReleaseStyle.NoChange;
                go.GetComponent<Rigidbody>().useGravity = false;

                SetController(go, ratio);
            }

            var stickValue = ActionVec2.GetAxis(source);

            // Full stick up (1.0) moves every entry 0.2 local units per frame, one 2-unit entry
            // spacing every 10 frames.
            var posV = new Vector3(0, stickValue.y / 5, 0);

            foreach (var item in ItemList)
            {
                item.transform.localPosition += posV;
            }

        }
        else
        {
            // Runs on every frame the object is not held, so the entries vanish as soon as it is
            // released.
            foreach (var item in ItemList)
            {
                Destroy(item);
            }
            isClutched = false;
        }

        if (transform.parent == null)
        {
            // Setting parent keeps the world position; whenever this object has no parent it is
            // put back under Player.
            transform.parent = Player.transform;
        }

    }

    void SetItemList()
    {

        ItemList.Clear();

        var path = Application.dataPath + "\\..\\IMG\\";
        // PNG paths come first and JPG paths after them, and the entries stack in that order.
        var dir = Directory.GetFiles(path, "*.png");
        var dir2 = Directory.GetFiles(path, "*.jpg");

        List<string> pathList2 = new List<string>();
        pathList2.AddRange(dir);
        pathList2.AddRange(dir2);

        int count = 0;        
        foreach (var s in pathList2)
        {
            var item = GameObject.CreatePrimitive(PrimitiveType.Cube);
            item.name = "IMG";
            item.transform.parent = this.transform;
            // Entries are 2 units apart in y and 1.5 units back in local z.
            item.transform.localPosition = new Vector3(0, 2*count, -1.5f);
            item.transform.localEulerAngles = new Vector3(0, 0, 0);
            item.transform.localScale = new Vector3(10, 1, 1);
            item.gameObject.GetComponent<Renderer>().material = Mat;
            item.GetComponent<BoxCollider>().isTrigger = true;


            var obj = new GameObject();
            obj.transform.parent = item.transform;
            obj.transform.localPosition = new Vector3(0, 0, 0);
            obj.transform.localEulerAngles = new Vector3(0, 180, 0);
            // 10 × 0.01 cancels the cube's 10x width, leaving the label at an even 0.1 scale.
            obj.transform.localScale = new Vector3(0.01f, 0.1f, 0.1f);
            var text = obj.AddComponent<TextMesh>();
            // Keeps the text after "\IMG\" with its extension, e.g. ...\IMG\cat.png is shown as
            // cat.png.
            text.text = s.Substring(s.IndexOf("\\IMG\\") + 5);
            text.anchor = TextAnchor.MiddleCenter;
            text.alignment = TextAlignment.Left;
            text.fontSize = 128;
            text.fontStyle = FontStyle.Bold;
            text.color = new Color(1, 1, 0.5f);

            // Update reads State to choose the entry and Path to load the image.
            Item item2 = item.AddComponent<Item>();
            item2.Path = s;
            item2.Mat = Mat;
            item2.MatAct = MatAct;
            item2.Selector = Selector;

            ItemList.Add(item);

            count++;
        }

    }

    private void SetController(GameObject go, float ratio)
    {
        var cont = GameObject.CreatePrimitive(PrimitiveType.Sphere);

        cont.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        // The handle starts 0.1 units below this object, wherever the quad is later moved.
        cont.transform.position = new Vector3(this.transform.position.x, this.transform.position.y-0.1f, this.transform.position.z);
        cont.layer = LayerMask.NameToLayer("Marker");
        var throwable = cont.AddComponent<Valve.VR.InteractionSystem.Throwable>();
        throwable.releaseVelocityStyle = Valve.VR.InteractionSystem.ReleaseStyle.NoChange;
        cont.GetComponent<Rigidbody>().useGravity = false;
        cont.GetComponent<SphereCollider>().isTrigger = true;
        // LinkScale gets the quad, the MatScale pair and the height-over-width ratio.
        LinkScale link = cont.AddComponent<LinkScale>();
        link.Target = go.transform;
        link.Mat = MatScale;
        link.MatAct = MatScaleAct;
        link.Ratio = ratio;

        // Only the clone, named KEY, stays in the scene; the template sphere is destroyed at the
        // end of the frame.
        var clone = Instantiate(cont);
        clone.name = "KEY";
        Destroy(cont);
    }

    private Texture2D ReadImage(string path)
    {
        var b = ReadFile(path);

        // The 1 x 1 size is only a placeholder; LoadImage resizes the texture to the decoded
        // image.
        var tex = new Texture2D(1, 1);

        tex.LoadImage(b);

        return tex;

    }

    //バイト配列を返す
    private byte[] ReadFile(string path)
    {
        FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader bin = new BinaryReader(fileStream);
        // Reads the whole file at once; the length is cast to int, so it must be under 2 GB.
        // Closing the reader also closes the FileStream.
        byte[] values = bin.ReadBytes((int)bin.BaseStream.Length);
        bin.Close();
        return values;
    }
}
