/*
 * Hand-held photo camera for a SteamVR rig. While it is held, pressing both grab actions copies
 * the Tex render texture into a JPEG under a Photo folder beside the data path. It then spawns a
 * floating photo plane and a sphere handle tied to that plane through LinkScale and Photo. Every
 * frame it also sets the FoV camera's field of view from the distance to Target, recolors Target
 * by its parent, and returns under Player when it has no parent.
 */
using System;
using System.IO;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class Cam : MonoBehaviour
{
    [SerializeField]
    private RenderTexture Tex = default;
    [SerializeField]
    private SteamVR_ActionSet ActionSet;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionA;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionB;
    [SerializeField]
    private Transform Target;
    [SerializeField]
    private Material Mat;
    [SerializeField]
    private Material MatAct;
    [SerializeField]
    private Material MatImg;
    [SerializeField]
    private Material MatScale;
    [SerializeField]
    private Material MatScaleAct;
    [SerializeField]
    private Camera FoV;
    [SerializeField]
    private GameObject Player;
    [SerializeField]
    private AudioSource SE;
    private Interactable interactable;
    /// <summary>
    /// Player scale at start; its ratio to the current scale keeps the field of view steady as the
    /// player is resized.
    /// </summary>
    private float Scale;

    // Start is called before the first frame update
    void Start()
    {
        Scale = Player.transform.localScale.x;
        // ✅Interactableコンポーネント取得
        interactable = GetComponent<Interactable>();
        // ✅アタッチされた場合に、指定のActionSetを有効にする
        interactable.activateActionSetOnAttach = ActionSet;
    }

    // Update is called once per frame
    void Update()
    {
        if (interactable.attachedToHand)
        {
            // A shot fires once per combined press, on the frame one grab action goes down while
            // the other is already held.
            var handType = interactable.attachedToHand.handType;
            // ✅トリガーが引かれているならば
            if (GrabActionA.GetStateDown(handType) && GrabActionB.GetState(handType) ||
                GrabActionA.GetState(handType) && GrabActionB.GetStateDown(handType))
            {
                // ✅カメラからの画像
                CameraToImage();
            }
        }

        float distance = Vector3.Distance(FoV.transform.position, Target.position);
        // Example: with Target 0.3 units away at the starting scale, the field of view is 30
        // degrees. After the player halves in size, 0.15 units gives the same angle. The result is
        // clamped to 1..180.
        FoV.fieldOfView = Mathf.Clamp(distance * 100f * (Scale / Player.transform.localScale.x), 1, 180);

        // Target shows Mat while parented to this camera and MatAct under any other parent.
        if (Target.parent != null)
        {
            if (Target.parent.gameObject == this.gameObject)
            {
                Target.gameObject.GetComponent<Renderer>().material = this.Mat;
            }
            else
            {
                Target.gameObject.GetComponent<Renderer>().material = this.MatAct;
            }
        }

        // Re-attaches to the rig once released, so the camera keeps moving with the player.
        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }

    private void CameraToImage()
    {
        // 現在の画面を新しく作ったテクスチャに貼り付ける
        Texture2D currentCameraView = new Texture2D(Tex.width, Tex.height, TextureFormat.RGB24, false);
        // ReadPixels reads from the active render texture, so this assignment must come before it.
        RenderTexture.active = Tex;

        // スクリーンショット
        currentCameraView.ReadPixels(new Rect(0, 0, Tex.width, Tex.height), 0, 0);
        currentCameraView.Apply();

        // 保存
        var tex = currentCameraView.EncodeToJPG();
        string text;
        // The file name is fourteen digits, year through second, so two shots in the same second
        // overwrite one file. The Photo folder must already exist, or WriteAllBytes throws.
        text = Application.dataPath + "\\..\\Photo\\";
        text += DateTime.Now.Year.ToString("D4");
        text += DateTime.Now.Month.ToString("D2");
        text += DateTime.Now.Day.ToString("D2");

        text += DateTime.Now.Hour.ToString("D2");
        text += DateTime.Now.Minute.ToString("D2");
        text += DateTime.Now.Second.ToString("D2");

        text += ".jpg";

        File.WriteAllBytes(text, tex);

        // 写真オブジェクト作成
        SetPhoto(currentCameraView, text);

        // SE
        SE.Play();
    }

    private void SetPhoto(Texture2D tex, string path)
    {
        // Height over width, handed to LinkScale so it can keep the photo's aspect.
        float ratio = (float)tex.height / (float)tex.width;

        // オブジェクト生成
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Plane);
        go.transform.position = transform.position;
        // Orientation is copied from the fourth child, so the camera needs at least four children.
        go.transform.eulerAngles = transform.GetChild(3).eulerAngles;
        go.GetComponent<Renderer>().material = MatImg;
        go.GetComponent<Renderer>().material.SetTexture("_MainTex", tex);
        // The plane's MeshCollider is swapped for a trigger BoxCollider. The Rigidbody used below
        // is the one that comes with Throwable, since CreatePrimitive adds none.
        Destroy(go.GetComponent<MeshCollider>());
        go.AddComponent<BoxCollider>();
        go.GetComponent<BoxCollider>().isTrigger = true;
        go.AddComponent<Throwable>();
        go.GetComponent<Throwable>().releaseVelocityStyle = ReleaseStyle.NoChange;
        go.GetComponent<Rigidbody>().useGravity = false;

        SetController(go, ratio, path);
    }

    private void SetController(GameObject go, float ratio, string path)
    {
        GameObject Key = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        Key.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        // Spawned 0.1 units below the camera on the Marker layer, which Hide toggles on the view
        // camera.
        Key.transform.position = new Vector3(transform.position.x, transform.position.y - 0.1f, transform.position.z);
        Key.layer = LayerMask.NameToLayer("Marker");
        Key.AddComponent<Throwable>();
        Key.GetComponent<Throwable>().releaseVelocityStyle = ReleaseStyle.NoChange;
        Key.GetComponent<Rigidbody>().useGravity = false;
        Key.GetComponent<SphereCollider>().isTrigger = true;

        // 制御を持たせる
        var link = Key.AddComponent<LinkScale>();
        link.Target = go.transform;
        link.Mat = this.MatScale;
        link.MatAct = this.MatScaleAct;
        link.Ratio = ratio;

        var photo = Key.AddComponent<Photo>();
        photo.Path = path;

        // Only the clone, named KEY, is kept, and it carries the components set up above. Delete
        // finds handles by this name.
        var prefab = Instantiate(Key);
        prefab.name = "KEY";
        Destroy(Key);
    }

}
