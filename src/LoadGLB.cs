/*
 * Turns a hand-held SteamVR object into a picker for the .glb files in the GLB folder next to the
 * data folder. On the first frame the object is attached to a hand, SetItemList builds one
 * labelled cube per file as children of this object. While it is held, the thumbstick scrolls
 * those cubes up and down. Pressing one grab action while the other is held loads the entry whose
 * Item component has State set. UniGLTF loads the file asynchronously, and OnLoaded then either
 * swaps the single stage model or spawns a grabbable handle for a new item; letting go destroys
 * the cubes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UniGLTF;
using System.Linq;
using Valve.VR;

public class LoadGLB : MonoBehaviour
{
    /// <summary>
    /// Handed to every entry's Item component along with both materials.
    /// </summary>
    [SerializeField] GameObject Selector;

    [SerializeField] Material Mat;
    [SerializeField] Material MatAct;
    [SerializeField] SteamVR_ActionSet ActionSet;
    [SerializeField] SteamVR_Action_Vector2 ActionVec2;
    [SerializeField] SteamVR_Action_Boolean GrabActionA;
    [SerializeField] SteamVR_Action_Boolean GrabActionB;
    [SerializeField] TextMesh Text;
    [SerializeField] GameObject Player;

    /// <summary>
    /// Stage keeps one loaded model at a time and replaces it on each load, while Item keeps every
    /// loaded model and gives each its own sphere handle; the mode also names the entry cubes.
    /// </summary>
    [SerializeField] LoadMode Mode;

    [SerializeField] Material MatPos;
    [SerializeField] Material MatPosAct;


    enum LoadMode
    {
        Stage,
        Item
    }

    Valve.VR.InteractionSystem.Interactable interactable;

    /// <summary>
    /// Entry cubes made by SetItemList; after a release they are destroyed but stay listed until
    /// SetItemList clears the list on the next grab.
    /// </summary>
    List<GameObject> ItemList = null;

    /// <summary>
    /// Set on the first held frame so that SetItemList runs once per grab rather than every frame;
    /// cleared when the object is not held.
    /// </summary>
    bool isClutched = false;

    /// <summary>
    /// Root of the current stage model, tracked only so that Stage mode can destroy it when the
    /// next one loads.
    /// </summary>
    GameObject Model = null;

    // Start is called before the first frame update
    void Start()
    {
        interactable = GetComponent<Valve.VR.InteractionSystem.Interactable>();
        // The action set is switched on while the object is attached to a hand, which the grab and
        // stick actions read below.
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
            // either order, so keeping both held does not reload every frame.
            if (((GrabActionA.GetStateDown(source) && GrabActionB.GetState(source)  ) ||
                (GrabActionA.GetState(source) && GrabActionB.GetStateDown(source)  )) &&
                ItemList.Any(x => x.GetComponent<Item>().State))
            {
                // A press with no entry marked selected is ignored, so First always finds one.
                var item = ItemList.Where(x => x.GetComponent<Item>().State == true).First();
                ImportVRMAsync(item.GetComponent<Item>().Path);
            }

            var stickValue = ActionVec2.GetAxis(source);

            // Only the stick's y axis is used, at a fifth per frame: full up (1.0) moves every
            // entry 0.2 local units, so with entries 2 units apart the list scrolls one entry per
            // 10 frames.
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

        // Folder beside the data folder; Directory.GetFiles throws if it does not exist.
        var path = Application.dataPath + "\\..\\GLB\\";
        var dir = Directory.GetFiles(path, "*.glb");

        int count = 0;
        foreach (var s in dir)
        {
            var item = GameObject.CreatePrimitive(PrimitiveType.Cube);
            item.name = Mode == LoadMode.Stage ? "Stage" : "Item";
            item.transform.parent = this.transform;
            // Entries stack 2 units apart in y starting from 0, and sit 1.5 units back in local z.
            item.transform.localPosition = new Vector3(0, 2 * count, -1.5f);
            item.transform.localEulerAngles = new Vector3(0, 0, 0);
            item.transform.localScale = new Vector3(10, 1, 1);
            item.gameObject.GetComponent<Renderer>().material = Mat;
            item.GetComponent<BoxCollider>().isTrigger = true;


            var obj = new GameObject();
            obj.transform.parent = item.transform;
            obj.transform.localPosition = new Vector3(0, 0, 0);
            obj.transform.localEulerAngles = new Vector3(0, 180, 0);
            // Cancels the cube's 10x width: 10 × 0.01 gives the label an effective x scale of 0.1,
            // matching y and z, so it is not stretched; the 180° turn faces it the other way.
            obj.transform.localScale = new Vector3(0.01f, 0.1f, 0.1f);
            var text = obj.AddComponent<TextMesh>();
            // Keeps the text after "\GLB\" (5 characters) and drops ".glb", e.g. ...\GLB\room.glb
            // is shown as room.
            text.text = s.Substring(s.IndexOf("\\GLB\\") + 5).Replace(".glb", string.Empty);
            text.anchor = TextAnchor.MiddleCenter;
            text.alignment = TextAlignment.Left;
            text.fontSize = 128;
            text.fontStyle = FontStyle.Bold;
            text.color = new Color(1, 1, 0.5f);

            // Update reads this component's State to choose the file and its Path to load it.
            Item item2 = item.AddComponent<Item>();
            item2.Path = s;
            item2.Mat = Mat;
            item2.MatAct = MatAct;
            item2.Selector = Selector;

            ItemList.Add(item);

            count++;
        }

    }

    private void ImportVRMAsync(string path)
    {
        Text.text = "Loading";

        // The file is read synchronously; only LoadAsync runs asynchronously, and when it finishes
        // OnLoaded gets the same context.
        var data = System.IO.File.ReadAllBytes(path);
        var context = new ImporterContext();
        context.ParseGlb(data);

        context.LoadAsync(_ => OnLoaded(context));
    }

    private void OnLoaded(ImporterContext context)
    {
        Text.text = "GLB";

        context.ShowMeshes();
        var animation = context.Root.GetComponent<Animation>();
        // Plays the root's legacy Animation component if the import added one.
        if (animation != null)
        {
            animation.Play();
        }

        if(Mode == LoadMode.Stage)
        {
            // Only one stage model exists at a time: the previous root is destroyed before the new
            // one is kept.
            Destroy(Model);

            Model = context.Root;
        }
        else if(Mode == LoadMode.Item)
        {
            var cont = GameObject.CreatePrimitive(PrimitiveType.Sphere);

            cont.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            // The handle is on the Marker layer, casts no shadows and can be grabbed through
            // Throwable, whose Rigidbody is set to float and whose collider becomes a trigger.
            cont.layer = LayerMask.NameToLayer("Marker");
            cont.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var throwable = cont.AddComponent<Valve.VR.InteractionSystem.Throwable>();
            throwable.releaseVelocityStyle = Valve.VR.InteractionSystem.ReleaseStyle.NoChange;
            cont.GetComponent<Rigidbody>().useGravity = false;
            cont.GetComponent<SphereCollider>().isTrigger = true;
            // Placed 0.1 units above this object.
            cont.transform.position = new Vector3(transform.position.x, transform.position.y +0.1f, transform.position.z);
            LinkAngPos3 link = cont.AddComponent<LinkAngPos3>();
            link.Target = context.Root.transform;
            link.Mat = MatPos;
            link.MatAct = MatPosAct;

            // Only the clone, named KEY, stays in the scene; the template sphere is destroyed at
            // the end of the frame.
            var clone = Instantiate(cont);
            clone.name = "KEY";
            Destroy(cont);

        }
    }
}
