/*
 * Lets a VR player pick an avatar from a hand-held list, load it, review its license panel and
 * then place it in the scene with a control rig. While the object is held, Update reads SteamVR
 * input and fills the list with SetItemList and SetItem, from a local folder or from VRoid Hub
 * hearts, and a confirm press calls ImportVRMAsync. Both load paths end in Loaded, which keeps the
 * model hidden in CharModel and fills the License panel. SetCharModel or DeleteCharMode then
 * finishes it, and SetCharModel dispatches on Mode to build marker spheres, a ragdoll, a BVH
 * animation or a VRIK rig.
 */
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UniHumanoid;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VRM;
using VRoidSDK;

public class LoadVRM : MonoBehaviour
{
    [SerializeField]
    private GameObject Selector;
    [SerializeField]
    private Material Mat;
    [SerializeField]
    private Material MatAct;
    [SerializeField]
    private SteamVR_ActionSet ActionSet;
    [SerializeField]
    private SteamVR_Action_Vector2 ActionVec2;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionA;
    [SerializeField]
    private SteamVR_Action_Boolean GrabActionB;

    [SerializeField]
    private Material MatBone;
    [SerializeField]
    private Material MatBoneAct;
    [SerializeField]
    private Material MatCtrlBone;
    [SerializeField]
    private Material MatCtrlBoneAct;
    [SerializeField]
    private Material MatPos;
    [SerializeField]
    private Material MatPosAct;
    [SerializeField]
    private Material MatShape;
    [SerializeField]
    private Material MatShapeAct;

    [SerializeField]
    private GameObject License;
    [SerializeField]
    private TextMesh Text;
    [SerializeField]
    private Texture Thumbnail;
    [SerializeField]
    private GameObject Player;
    [SerializeField]
    private GameObject Mouth;
    [SerializeField]
    private GameObject VRCamera;

    /// <summary>
    /// Bones that get a rotation handle in Local and World modes; bones an avatar lacks are skipped
    /// in SetLinkAngle.
    /// </summary>
    private List<HumanBodyBones> BoneList;
    /// <summary>
    /// IK target bones, in the exact order SetIK reads them back by index: 0 head, 1 left hand, 2
    /// right hand, 3 left foot, 4 right foot.
    /// </summary>
    private List<HumanBodyBones> TargetList;
    private Interactable interactable;
    /// <summary>
    /// List entries currently shown; each one carries an Item component that Update queries for
    /// State, Path and License.
    /// </summary>
    private List<GameObject> ItemList;
    /// <summary>
    /// Model that has been loaded but not yet confirmed; SetCharModel sets it to null after placing
    /// it, so the next Loaded does not destroy the placed model.
    /// </summary>
    private GameObject CharModel;
    /// <summary>
    /// Player scale at Start, used as the reference for scaling the License panel and its offset.
    /// </summary>
    private float PlayerScale;
    /// <summary>
    /// True once the list has been built for the current grab, so it is built only once per grab.
    /// </summary>
    private bool IsClutched;
    /// <summary>
    /// Animation mode only: false while a model is being chosen, true once the list has switched to
    /// BVH files.
    /// </summary>
    private bool SelectBVH;

    /// <summary>
    /// Model path chosen in the first Animation-mode step, kept until the BVH is chosen.
    /// </summary>
    private string PathVRM;
    /// <summary>
    /// BVH file that SetAnimation parses; set just before the load in Animation mode.
    /// </summary>
    private string PathBVH;
    private CharacterLicense SelectBVH_License;

    [SerializeField]
    private LoadMode Mode;
    [SerializeField]
    private TextMesh Load;

    /// <summary>
    /// Local is the first member and so has value 0, which SetLinkAngle tests as Mode == 0.
    /// </summary>
    private enum LoadMode
    {
        Local,
        World,
        Ragdoll,
        Animation,
        IK,
    };

    private void Start()
    {
        interactable = GetComponent<Interactable>();
        interactable.activateActionSetOnAttach = ActionSet;
        IsClutched = false;
        SelectBVH = false;
        PathVRM = string.Empty;
        PathBVH = string.Empty;

        BoneList = new List<HumanBodyBones>
        {
            HumanBodyBones.Hips,
            HumanBodyBones.LeftUpperLeg, //👈ひざ
            HumanBodyBones.RightUpperLeg, //👈ひざ
            HumanBodyBones.LeftLowerLeg,
            HumanBodyBones.RightLowerLeg,
            HumanBodyBones.LeftFoot,
            HumanBodyBones.RightFoot,
            HumanBodyBones.Chest,
            HumanBodyBones.Head,
            HumanBodyBones.LeftUpperArm, //👈肩
            HumanBodyBones.RightUpperArm, //👈肩
            HumanBodyBones.LeftLowerArm,
            HumanBodyBones.RightLowerArm,
            HumanBodyBones.LeftHand,
            HumanBodyBones.RightHand,
        };
        TargetList = new List<HumanBodyBones>
        {
            HumanBodyBones.Head,
            HumanBodyBones.LeftHand,
            HumanBodyBones.RightHand,
            HumanBodyBones.LeftFoot,
            HumanBodyBones.RightFoot,
        };

        ItemList = new List<GameObject>();
        // Only the x component is kept, so the scaling code assumes the player is scaled
        // uniformly.
        PlayerScale = Player.transform.localScale.x;
    }

    private void Update()
    {
        // The License panel counts as busy: while it is showing, the else branch runs and the list
        // is torn down even if the object is held.
        if (interactable.attachedToHand && !License.activeInHierarchy)
        {
            SteamVR_Input_Sources source = interactable.attachedToHand.handType;
            if (!IsClutched)
            {
                IsClutched = true;
                // The Load label chooses the source: "Local" reads the VRM folder, and any other
                // text queries VRoid Hub.
                if (Load.text == "Local")
                {
                    SetItemList("VRM", "vrm");
                }
                else
                {
                    SetItemList("VRoid", "Hub");
                }
            }

            // b button = A && B
            bool ButtonB = GrabActionA.GetStateDown(source) && GrabActionB.GetState(source);
            bool ButtonA = GrabActionA.GetState(source) && GrabActionB.GetStateDown(source);

            if ((ButtonB || ButtonA) && ItemList.Any(x => x.GetComponent<Item>().State))
            {
                if (Mode != LoadMode.Animation)
                {
                    // A confirm press with no highlighted entry in the list is ignored, so First()
                    // always finds one.
                    GameObject item = ItemList.Where(x => x.GetComponent<Item>().State).First();
                    string path = item.GetComponent<Item>().Path;
                    CharacterLicense license = item.GetComponent<Item>().License;
                    ImportVRMAsync(path, license);
                }
                else
                {
                    // Animation mode takes two confirms: the first stores the model and its
                    // license and swaps the list for BVH files, and the second loads the stored
                    // model once PathBVH is set.
                    if (!SelectBVH)
                    {
                        GameObject item = ItemList.Where(x => x.GetComponent<Item>().State).First();
                        PathVRM = item.GetComponent<Item>().Path;
                        SelectBVH_License = item.GetComponent<Item>().License;
                        foreach (GameObject go in ItemList)
                        {
                            // Entries are destroyed here because SetItemList only clears the list
                            // and does not destroy the old objects.
                            Destroy(go);
                        }
                        SetItemList("BVH", "bvh");
                        SelectBVH = true;
                    }
                    else
                    {
                        GameObject item = ItemList.Where(x => x.GetComponent<Item>().State).First();
                        PathBVH = item.GetComponent<Item>().Path;
                        ImportVRMAsync(PathVRM, SelectBVH_License);
                    }
                }
            }

            // move
            Vector2 JoyAxis = ActionVec2.GetAxis(source);
            // Scrolling follows stick tilt each frame: a full tilt of 1 moves every entry 0.2
            // local units up per frame.
            Vector3 scroll = new Vector3(0f, JoyAxis.y / 5f, 0f);
            foreach (GameObject item in ItemList)
            {
                item.transform.localPosition += scroll;
            }
        }
        else
        {
            // Letting go, or showing the License panel, destroys the entries and resets both
            // flags, so the next grab starts again at the model list.
            foreach (GameObject go in ItemList)
            {
                Destroy(go);
            }
            IsClutched = false;
            SelectBVH = false;
        }

        // license pose
        Vector3 vec = new Vector3(0f, 0.15f, 0f) * (Player.transform.localScale.x / PlayerScale);
        License.transform.position = transform.position + vec;
        License.transform.eulerAngles = transform.eulerAngles;

        // Whenever this object ends up with no parent, it is put back under Player so it moves
        // with the player rig.
        if (transform.parent == null)
        {
            transform.parent = Player.transform;
        }
    }

    /// <summary>
    /// Builds one list entry as a trigger cube stretched to 10 by 1 by 1 and stacked 2 local units
    /// per index: count 3 gives y 6 and z -1.5.
    /// </summary>
    private GameObject SetItem(int count, string path, string name, CharacterLicense license)
    {
        GameObject Quad = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Quad.transform.parent = transform;
        Quad.transform.localPosition = new Vector3(0f, 2 * count, -1.5f);
        Quad.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        Quad.transform.localScale = new Vector3(10f, 1f, 1f);
        Quad.gameObject.GetComponent<Renderer>().material = Mat;
        // The trigger collider keeps the entries from pushing physics objects.
        Quad.GetComponent<BoxCollider>().isTrigger = true;

        GameObject text = new GameObject();
        text.transform.parent = Quad.transform;
        text.transform.localPosition = new Vector3(0f, 0f, 0f);
        // The label is turned 180 degrees so it faces the viewer side of the cube.
        text.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        // This scale cancels the cube's 10x stretch: 10 times 0.01 in x and 1 times 0.1 in y and z
        // both come to 0.1, so the text is not distorted.
        text.transform.localScale = new Vector3(0.01f, 0.1f, 0.1f);
        TextMesh text_mesh = text.AddComponent<TextMesh>();
        text_mesh.text = name;
        text_mesh.anchor = TextAnchor.MiddleCenter;
        text_mesh.alignment = TextAlignment.Center;
        text_mesh.fontSize = 128;
        text_mesh.fontStyle = FontStyle.Bold;
        text_mesh.color = new Color(1f, 1f, 0.5f);

        // The Item gets both materials and the Selector, and Update relies on its State to find
        // the highlighted entry.
        Item item = Quad.AddComponent<Item>();
        item.Path = path;
        item.License = license;
        item.Mat = Mat;
        item.MatAct = MatAct;
        item.Selector = Selector;

        return Quad;
    }

    /// <summary>
    /// Any directory other than "VRoid" is read from disk with exp as the file extension; "VRoid"
    /// fetches hearted Hub models instead.
    /// </summary>
    private void SetItemList(string dir, string exp)
    {
        ItemList.Clear();
        int count = 0;
        if (dir != "VRoid")
        {
            // The folder sits one level above the data path, so "VRM" resolves to a VRM folder
            // next to the application's data folder.
            string folder = Application.dataPath + "\\..\\" + dir + "\\";
            string[] files = Directory.GetFiles(folder, "*." + exp, SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                string path = file;
                // The +5 skips the five-character "\VRM\" or "\BVH\" marker, so
                // "...\VRM\Alice.vrm" gives the label "Alice".
                string name = file.Substring(file.IndexOf("\\" + dir + "\\") + 5).Replace("." + exp, string.Empty);
                // Local files carry no Hub license, so the default value is stored.
                GameObject item = SetItem(count, path, name, default(CharacterLicense));
                ItemList.Add(item);
                count++;
            }
        }
        else
        {
            // アバター情報を取得
            HubApi.GetHearts
            (
                100,                                                 //取得したいキャラクタ情報の数 100個取得
                                                                     // 通信が成功した時の処理
                new System.Action<List<CharacterModel>>((characterModels) =>
                {
                    // This runs later, when the request finishes, so ItemList stays empty for a
                    // while after the call, and count, captured by the lambda, keeps numbering
                    // from 0.
                    foreach (CharacterModel characterModel in characterModels)
                    {
                        string name = characterModel.character.name + " / " + characterModel.name;
                        // For Hub entries the stored Path is the model id, which ImportVRMAsync
                        // passes to the Hub loader.
                        GameObject item = SetItem(count, characterModel.id, name, characterModel.license);
                        ItemList.Add(item);
                        count++;
                    }
                }),
                // 通信エラーなどのエラーが発生した時の処理
                new System.Action<ApiErrorFormat>((errorFormat) =>
                {
                    // On error nothing is added, so the list stays empty and no confirm can fire.
                    Debug.Log("通信エラーなどのエラーが発生した時の処理");
                })
            );
        }
    }

    /// <summary>
    /// path is a file path for "Local" and a Hub model id otherwise; both branches finish in
    /// Loaded.
    /// </summary>
    private void ImportVRMAsync(string path, CharacterLicense license)
    {
        if (Load.text == "Local")
        {
            Text.text = "Loading";
            // The panel is hidden while loading; Loaded turns it back on with the new model's
            // data.
            License.SetActive(false);
            var bytes = File.ReadAllBytes(path);
            var context = new VRMImporterContext();
            context.ParseGlb(bytes);

            var meta = context.ReadMeta(false);
            Debug.LogFormat("meta: title:{0}", meta.Title);

            // OnLoaded runs when the asynchronous load completes, and it shows the meshes before
            // handing over to Loaded.
            context.LoadAsync(_ => OnLoaded(context), null);
        }
        else
        {
            HubModelDeserializer.Instance.LoadCharacterAsync
            (
                path,
                                                        // モデルのダウンロード処理が完了した時の処理
                new System.Action<GameObject>((characterObj) =>
                {
                    // A downloaded object whose VRMMeta has no Meta is dropped without reaching
                    // Loaded.
                    VRMMetaObject vrmMeta = characterObj.GetComponent<VRMMeta>().Meta;
                    if (vrmMeta != null)
                    {
                        Loaded(characterObj, vrmMeta, license);
                    }
                }),
                // ダウンロード進捗が変化するごとに呼ばれる処理
                new System.Action<float>((progress) =>
                {
                    // Progress is a fraction: 0.457 becomes Mathf.Round(45.7) = 46, shown as
                    // "46%".
                    Text.text = Mathf.Round(progress * 100f) + "%";
                }),
                // ダウンロード中にエラーが発生した場合、呼び出される
                new System.Action<System.Exception>((error) =>
                {
                    Debug.Log(" 実行中にエラーが発生した場合、呼び出される");
                    Text.text = "Error";
                })
            );
        }
    }

    private void OnLoaded(VRMImporterContext context)
    {
        context.ShowMeshes();
        Loaded(context.Root, context.Meta, default(CharacterLicense));
    }

    private void Loaded(GameObject model, VRMMetaObject meta, CharacterLicense license)
    {
        // Any earlier model that was loaded but never confirmed is discarded so that only one is
        // pending.
        Destroy(CharModel);
        CharModel = model;
        // The model stays hidden until SetCharModel activates it.
        CharModel.SetActive(false);
        License licenseScript = License.GetComponent<License>();
        // A model without its own thumbnail shows the serialized default texture.
        Texture thumbnail = meta.Thumbnail ?? Thumbnail;
        licenseScript.Thumbnail.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", thumbnail);
        licenseScript.Title = meta.Title;
        licenseScript.Personal = GetAvatarPermission(meta.AllowedUser);
        // Each flag is true when that use is disallowed: Punch for violent use, Heart for sexual
        // use, Money for commercial use.
        licenseScript.Punch = (meta.ViolentUssage == UssageLicense.Disallow);
        licenseScript.Heart = (meta.SexualUssage == UssageLicense.Disallow);
        licenseScript.Money = (meta.CommercialUssage == UssageLicense.Disallow);
        licenseScript.Other = meta.OtherLicenseUrl;
        licenseScript.VRoidL = license;

        License.transform.localScale = Player.transform.localScale / PlayerScale;
        // Showing the panel makes Update take its idle branch, which clears the selection list.
        License.SetActive(true);
    }

    /// <summary>
    /// Places the model at this object, turned to face the camera (its yaw plus 180), then hangs a
    /// rotation handle per available bone from one key handle.
    /// </summary>
    private void SetController(GameObject go)
    {
        go.transform.position = transform.position;
        go.transform.eulerAngles = new Vector3(0f, VRCamera.transform.eulerAngles.y+180f, 0f);

        // SetLinkKey returns the live copy, and its LinkAngPos2 collects every handle made below.
        LinkAngPos2 link = SetLinkKey(go).GetComponent<LinkAngPos2>();
        Animator animator = go.GetComponent<Animator>();
        foreach (HumanBodyBones bone in BoneList)
        {
            GameObject LinkAngPos = SetLinkAngle(animator, bone);
            if (LinkAngPos != null)
            {
                link.ObjectList.Add(LinkAngPos);
            }
        }
        SetController(go, link);
    }

    /// <summary>
    /// Makes the root handle 0.1 above this object, pointing LinkAngPos2 at the model root; only
    /// the copy named "KEY" survives, because the template is destroyed.
    /// </summary>
    private GameObject SetLinkKey(GameObject go)
    {
        GameObject SphereKey = SetThrowable();
        SphereKey.transform.position = new Vector3(transform.position.x, transform.position.y + 0.1f, transform.position.z);
        LinkAngPos2 link = SphereKey.AddComponent<LinkAngPos2>();
        link.Root = go.transform;
        link.Mat = MatPos;
        link.MatAct = MatPosAct;
        link.ObjectList = new List<GameObject>();
        GameObject key = Instantiate(SphereKey);
        key.name = "KEY";
        Destroy(SphereKey);
        return key;
    }

    /// <summary>
    /// Template for every handle: a 0.1 sphere on the Marker layer with no shadow, and a Throwable
    /// whose release keeps no velocity.
    /// </summary>
    private GameObject SetThrowable()
    {
        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        sphere.layer = LayerMask.NameToLayer("Marker");
        sphere.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        Throwable throwable = sphere.AddComponent<Throwable>();
        throwable.releaseVelocityStyle = ReleaseStyle.NoChange;
        // Gravity off and a trigger collider make the handle float where it is released without
        // pushing anything.
        sphere.GetComponent<Rigidbody>().useGravity = false;
        sphere.GetComponent<SphereCollider>().isTrigger = true;
        return sphere;
    }

    /// <summary>
    /// Adds the face and hand handles shared by Local, World and IK modes, all registered on the
    /// key handle's list.
    /// </summary>
    private void SetController(GameObject go, LinkAngPos2 link)
    {
        // shape
        VRMBlendShapeProxy shape = go.GetComponent<VRMBlendShapeProxy>();
        // The first-person bone and offset anchor the shape, mouth and eye handles near the head.
        UnityEngine.Transform target = go.GetComponent<VRMFirstPerson>().FirstPersonBone;
        var offset = go.GetComponent<VRMFirstPerson>().FirstPersonOffset;
        link.ObjectList.Add(SetLinkShape(shape, target, offset));

        // mouth
        GameObject prefab = Instantiate(Mouth);
        var mouthScript = prefab.GetComponent<LinkMouth>();
        mouthScript.Shape = shape;
        mouthScript.Target = target;
        // The mouth handle sits 0.1 below and 0.1 in front of the face anchor.
        mouthScript.Offset = offset + new Vector3(0f, -0.1f, 0.1f);
        prefab.SetActive(true);
        link.ObjectList.Add(prefab);

        // eye
        link.ObjectList.Add(SetLookAt(go, target, offset + new Vector3(0f, 0f, 0.2f)));

        // hand
        link.ObjectList.Add(SetLinkHand(go, false));
        // false and true set LinkHand.Left, giving one handle per hand.
        link.ObjectList.Add(SetLinkHand(go, true));
    }

    /// <summary>
    /// Returns null and logs the bone when the avatar has no such bone, and the caller skips nulls.
    /// </summary>
    private GameObject SetLinkAngle(Animator animator, HumanBodyBones bone)
    {
        GameObject Go = null;
        var target = animator.GetBoneTransform(bone);
        if (target != null)
        {
            GameObject SphereAngle = SetThrowable();
            // With Local being 0, Local mode gets LinkAngle2 and World mode gets LinkAngle, which
            // starts aligned to the bone's world rotation.
            if (Mode == 0)
            {
                LinkAngle2 link2 = SphereAngle.AddComponent<LinkAngle2>();
                link2.Target = target;
                // The hips handle uses the control-bone materials and every other bone the plain
                // bone materials.
                link2.Mat = bone != HumanBodyBones.Hips ? MatBone : MatCtrlBone;
                link2.MatAct = bone != HumanBodyBones.Hips ? MatBoneAct : MatCtrlBoneAct;
            }
            else
            {
                LinkAngle link = SphereAngle.AddComponent<LinkAngle>();
                link.BoneTrans = target;
                link.Mat0 = bone != HumanBodyBones.Hips ? MatBone : MatCtrlBone;
                link.Mat1 = bone != HumanBodyBones.Hips ? MatBoneAct : MatCtrlBoneAct;
                SphereAngle.transform.eulerAngles = target.transform.eulerAngles;
            }
            GameObject angle = Instantiate(SphereAngle);
            Destroy(SphereAngle);
            Go = angle;
        }
        else
        {
            Debug.Log(bone);
        }
        return Go;
    }

    private GameObject SetLinkShape(VRMBlendShapeProxy shape, Transform target, Vector3 offset)
    {
        GameObject SphereShape = SetThrowable();
        LinkShape link = SphereShape.AddComponent<LinkShape>();
        link.Shape = shape;
        link.Target = target;
        link.Offset = offset;
        link.Mat = MatShape;
        link.MatAct = MatShapeAct;
        // BillBoard with diff false is added to the shape, hand and eye handles alike.
        BillBoard bill = SphereShape.AddComponent<BillBoard>();
        bill.diff = false;
        GameObject shapeObj = Instantiate(SphereShape);
        Destroy(SphereShape);
        SetText(shapeObj.transform, "Shape", new Color(0.5f, 1f, 0.5f));
        return shapeObj;
    }

    /// <summary>
    /// Builds a hand handle; left chooses the side, and Root gives LinkHand the whole model.
    /// </summary>
    private GameObject SetLinkHand(GameObject go, bool left)
    {
        Animator animator = go.GetComponent<Animator>();
        GameObject SphereHand = SetThrowable();
        LinkHand link = SphereHand.AddComponent<LinkHand>();
        link.Left = left;
        link.Mat = MatShape;
        link.MatAct = MatShapeAct;
        link.Root = go;
        BillBoard bill = SphereHand.AddComponent<BillBoard>();
        bill.diff = false;
        GameObject shape = Instantiate(SphereHand);
        Destroy(SphereHand);
        SetText(shape.transform, "Hand", new Color(0.5f, 1f, 0.5f));
        return shape;
    }

    private GameObject SetLookAt(GameObject go, Transform target, Vector3 offset)
    {
        GameObject SphereLookAt = SetThrowable();
        LinkEye link = SphereLookAt.AddComponent<LinkEye>();
        link.Target = target;
        link.Offset = offset;
        link.Mat = MatShape;
        link.MatAct = MatShapeAct;
        BillBoard bill = SphereLookAt.AddComponent<BillBoard>();
        bill.diff = false;
        GameObject lookat = Instantiate(SphereLookAt);
        Destroy(SphereLookAt);
        SetText(lookat.transform, "Eye", new Color(0.5f, 1f, 0.5f));

        // The model's VRMLookAtHead now aims at this handle, so moving it steers the gaze.
        var script = go.GetComponent<VRMLookAtHead>();
        script.Target = lookat.transform;
        return lookat;
    }

    /// <summary>
    /// Adds a child label 0.02 in scale on the Marker layer, turned 180 degrees in world yaw.
    /// </summary>
    private void SetText(Transform parent, string text, Color color)
    {
        GameObject gameObject = new GameObject
        {
            layer = LayerMask.NameToLayer("Marker")
        };
        gameObject.transform.parent = parent;
        gameObject.transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
        gameObject.transform.eulerAngles = new Vector3(0f, 180f, 0f);
        TextMesh textMesh = gameObject.AddComponent<TextMesh>();
        textMesh.text = text;
        textMesh.anchor = TextAnchor.MiddleCenter;
        textMesh.alignment = TextAlignment.Center;
        textMesh.fontSize = 128;
        textMesh.fontStyle = FontStyle.Bold;
        textMesh.color = color;
    }

    /// <summary>
    /// Builds a ragdoll on the model, with gravity off on every ragdoll body so it floats.
    /// </summary>
    private void SetRagdoll(GameObject go)
    {
        go.transform.position = transform.position;
        go.transform.eulerAngles = new Vector3(0f, VRCamera.transform.eulerAngles.y + 180f, 0f);
        go.AddComponent<Throwable>();

        BipedRagdollReferences references = BipedRagdollReferences.FromAvatar(go.GetComponent<Animator>());
        BipedRagdollCreator.Create(references, BipedRagdollCreator.Options.Default);
        UnityEngine.Transform[] childsTransform = references.GetRagdollTransforms();
        foreach (UnityEngine.Transform childTransform in childsTransform)
        {
            // Unassigned ragdoll slots come back as null transforms and are skipped.
            Rigidbody rigidbody = (childTransform != null) ? childTransform.gameObject.GetComponent<Rigidbody>() : null;
            if (rigidbody != null)
            {
                rigidbody.useGravity = false;
            }
        }
        // A fixed joint from the root to the hips lets grabbing the root through its Throwable
        // carry the whole ragdoll.
        FixedJoint joint = references.root.gameObject.AddComponent<FixedJoint>();
        references.root.gameObject.GetComponent<Rigidbody>().useGravity = false;
        joint.connectedBody = references.hips.gameObject.GetComponent<Rigidbody>();

        // The scene keeps only a copy of the finished model; the original is destroyed.
        Instantiate(go);
        Destroy(go);
    }

    /// <summary>
    /// Plays PathBVH on the model: the BVH skeleton's mesh is hidden, the skeleton is parented to
    /// the model, and its pose is copied every frame through HumanPoseTransfer.
    /// </summary>
    private void SetAnimation(GameObject go)
    {
        BvhImporterContext context = new BvhImporterContext();
        context.Parse(PathBVH);
        context.Load();
        context.Root.GetComponent<SkinnedMeshRenderer>().enabled = false;
        context.Root.transform.parent = go.transform;
        HumanPoseTransfer sorce_pose = context.Root.GetComponent<HumanPoseTransfer>();
        HumanPoseTransfer target_vrm = go.AddComponent<HumanPoseTransfer>();
        target_vrm.Source = sorce_pose;
        target_vrm.SourceType = HumanPoseTransfer.HumanPoseTransferSourceType.HumanPoseTransfer;
        SkinnedMeshRenderer[] meshes = go.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer mesh in meshes)
        {
            // Keeps the animated meshes updating even when the camera no longer sees their bounds.
            mesh.updateWhenOffscreen = true;
        }
        SetLinkKey(go);
    }

    /// <summary>
    /// Puts the model under VRIK with one floating target per TargetList bone, plus knee handles
    /// and the shared face and hand handles.
    /// </summary>
    private void SetIK(GameObject go)
    {
        go.transform.position = transform.position;
        go.transform.eulerAngles = new Vector3(0f, VRCamera.transform.eulerAngles.y + 180f, 0f);
        GameObject link = SetLinkKey(go);
        List<GameObject> GoList = new List<GameObject>();
        Animator animator = go.GetComponent<Animator>();
        foreach (HumanBodyBones bone in TargetList)
        {
            var target = animator.GetBoneTransform(bone);
            GameObject SphereOffset = SetThrowable();
            SphereOffset.transform.position = target.position;
            SphereOffset.transform.eulerAngles = target.eulerAngles;
            if (bone == HumanBodyBones.Head)
            {
                // The head target starts 0.5 above the head bone and the hand and foot targets 0.2
                // above theirs.
                SphereOffset.transform.position += new Vector3(0f, 0.5f, 0f);
            }
            else
            {
                SphereOffset.transform.position += new Vector3(0f, 0.2f, 0f);
            }
            SetMaterial setMat = SphereOffset.AddComponent<SetMaterial>();
            // Each target receives the key handle as its Parent through SetMaterial.
            setMat.Parent = link;
            setMat.Mat = MatBone;
            setMat.MatAct = MatBoneAct;
            GoList.Add(Instantiate(SphereOffset));
            Destroy(SphereOffset);
        }
        VRIK vrik = go.AddComponent<VRIK>();
        // The indices follow TargetList order, so reordering that list would swap these targets.
        vrik.solver.spine.headTarget = GoList[0].transform;
        vrik.solver.leftArm.target = GoList[1].transform;
        vrik.solver.rightArm.target = GoList[2].transform;
        vrik.solver.leftLeg.target = GoList[3].transform;
        // Only the legs get full position and rotation weights here.
        vrik.solver.leftLeg.positionWeight = 1f;
        vrik.solver.leftLeg.rotationWeight = 1f;
        vrik.solver.rightLeg.target = GoList[4].transform;
        vrik.solver.rightLeg.positionWeight = 1f;
        vrik.solver.rightLeg.rotationWeight = 1f;

        LinkAngPos2 LinkIK = link.GetComponent<LinkAngPos2>();
        // One swivel handle per knee, built on the lower leg bones.
        LinkIK.ObjectList.Add(SetIK_Leg(animator, vrik, HumanBodyBones.LeftLowerLeg));
        LinkIK.ObjectList.Add(SetIK_Leg(animator, vrik, HumanBodyBones.RightLowerLeg));
        SetController(go, link.GetComponent<LinkAngPos2>());
    }

    /// <summary>
    /// Builds a handle whose SetSwivelOffset gets the VRIK solver, the lower leg bone and that
    /// bone's Transform.
    /// </summary>
    private GameObject SetIK_Leg(Animator animator, VRIK vrik, HumanBodyBones bone)
    {
        GameObject SphereLeg = SetThrowable();
        SetSwivelOffset solver = SphereLeg.AddComponent<SetSwivelOffset>();
        solver.Target = animator.GetBoneTransform(bone);
        solver.Mat = MatShape;
        solver.MatAct = MatShapeAct;
        solver.VRIK = vrik;
        solver.Bone = bone;
        GameObject leg = Instantiate(SphereLeg);
        Destroy(SphereLeg);
        return leg;
    }

    /// <summary>
    /// Activates the pending model and builds the rig for the current Mode; it expects Loaded to
    /// have set CharModel first.
    /// </summary>
    public void SetCharModel()
    {
        CharModel.SetActive(true);
        if (Mode == LoadMode.Local || Mode == LoadMode.World)
        {
            SetController(CharModel);
        }
        else if (Mode == LoadMode.Ragdoll)
        {
            SetRagdoll(CharModel);
        }
        else if (Mode == LoadMode.Animation)
        {
            SetAnimation(CharModel);
        }
        else if (Mode == LoadMode.IK)
        {
            SetIK(CharModel);
        }
        CharModel = null;
        Text.text = "VRM";
    }

    /// <summary>
    /// Throws away the pending model without placing it and resets the label.
    /// </summary>
    public void DeleteCharMode()
    {
        Destroy(CharModel);
        Text.text = "VRM";
    }

    /// <summary>
    /// Turns the VRM allowed-user value into a short Japanese label; any other value gives an empty
    /// string.
    /// </summary>
    private string GetAvatarPermission(AllowedUser allowedUser)
    {
        string permission = string.Empty;
        switch (allowedUser)
        {
            case AllowedUser.OnlyAuthor:
                permission = "作者のみ";
                break;
            case AllowedUser.ExplicitlyLicensedPerson:
                permission = "限定のみ";
                break;
            case AllowedUser.Everyone:
                permission = "全員許可";
                break;
        }
        return permission;
    }
}
