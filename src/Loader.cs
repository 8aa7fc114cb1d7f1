/*
 * Loads every .vrm file in a VRM folder beside the application data folder and builds grab handles
 * for each model. Each file is parsed with the VRM importer and loaded asynchronously. OnLoaded
 * then parents the model under this object, shows its meshes and creates one sphere handle. The
 * sphere moves the model and turns fourteen cube handles, each of which drives one humanoid bone
 * through LinkAngle.
 */
using System.IO;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class Loader : MonoBehaviour
{
    [SerializeField]
    Material UIMaterial0;
    [SerializeField]
    Material UIMaterial1;
    [SerializeField]
    Material UIMaterial2;

    void Start()
    {
        // The .. step puts the folder beside the data folder rather than inside it, and subfolders
        // are not searched.
        string dir = Application.dataPath + "\\..\\VRM\\";
        string[] files = Directory.GetFiles(dir, "*.vrm", SearchOption.TopDirectoryOnly);
        foreach (string file in files)
        {
            ImportVRMAsync(file);
        }
    }

    void ImportVRMAsync(string path)
    {
        var bytes = File.ReadAllBytes(path);
        var context = new VRM.VRMImporterContext();
        context.ParseGlb(bytes);
        // The meta is read only so the model's title can be logged.
        var meta = context.ReadMeta(false);
        Debug.LogFormat("meta: title:{0}", meta.Title);
        // The callback captures context, so OnLoaded reads Root from the same importer that ran
        // the load.
        context.LoadAsync(_ => OnLoaded(context), null);
    }

    void OnLoaded(VRM.VRMImporterContext context)
    {
        var root = context.Root;
        // Passing false keeps the model's local values, so it takes on this object's position and
        // scale.
        root.transform.SetParent(transform, false);
        context.ShowMeshes();
        SetJointCtrl(root);
    }

    void SetJointCtrl(GameObject go)
    {
        var ani = go.GetComponent<Animator>();
        SetLinkAngPos(go.transform, ani);
    }

    Transform SetLinkAngle(Transform trans)
    {
        // No position is set here; LinkAngle's first Update moves the cube onto its bone.
        var obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        var throwable = obj.AddComponent<Throwable>();
        throwable.releaseVelocityStyle = ReleaseStyle.NoChange;
        obj.GetComponent<Rigidbody>().useGravity = false;
        obj.GetComponent<BoxCollider>().isTrigger = true;
        var link = obj.AddComponent<LinkAngle>();
        link.BoneTrans = trans;
        link.Mat0 = UIMaterial0;
        link.Mat1 = UIMaterial1;
        obj.GetComponent<Renderer>().material = UIMaterial0;
        // Only the Instantiate copy, with its components and references, lives on, and its
        // transform is returned.
        var copy = Instantiate(obj);
        Destroy(obj);
        return copy.transform;
    }

    void SetLinkAngPos(Transform body, Animator ani)
    {
        var obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        obj.transform.position = body.transform.position;
        var throwable = obj.AddComponent<Throwable>();
        throwable.releaseVelocityStyle = ReleaseStyle.NoChange;
        obj.GetComponent<Rigidbody>().useGravity = false;
        obj.GetComponent<SphereCollider>().isTrigger = true;
        var link = obj.AddComponent<LinkAngPos>();
        link.BoneTrans = body;
        link.BodyTrans = body;
        // Each cube copy goes into TransList, so turning the sphere turns every cube by the same
        // amount, and the cubes pass that turn to their bones.
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.Hips)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.LeftUpperLeg)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.RightUpperLeg)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.LeftLowerLeg)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.RightLowerLeg)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.LeftFoot)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.RightFoot)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.Head)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.LeftUpperArm)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.RightUpperArm)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.LeftLowerArm)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.RightLowerArm)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.LeftHand)));
        link.TransList.Add(SetLinkAngle(ani.GetBoneTransform(HumanBodyBones.RightHand)));
        link.Mat0 = UIMaterial2;
        link.Mat1 = UIMaterial2;
        obj.GetComponent<Renderer>().material = UIMaterial2;
        Instantiate(obj);
        Destroy(obj);
    }
}
