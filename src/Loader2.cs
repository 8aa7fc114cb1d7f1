/*
 * On Start, finds every .vrm file in a VRM folder one level above the data path, parses each one
 * and loads it asynchronously under this object. When a model finishes loading, SetController
 * surrounds it with draggable marker spheres: one for the model root, one per humanoid bone in
 * BoneList that the rig has, one for blend shapes at the first-person bone, and one per hand.
 * Every sphere is built the same way: a small shadowless primitive on the "Marker" layer with a
 * trigger collider, a gravity-free Throwable and a link component given its target and two
 * materials. The spheres depend on the loaded model's Root and its components, so they can only be
 * made from the load callback.
 */
using DepthFirstScheduler;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VRM;
using UniGLTF;

public class Loader2 : MonoBehaviour {

	[SerializeField] private Material MatBone;
	[SerializeField] private Material MatBoneAct;
	[SerializeField] private Material MatPos;
	[SerializeField] private Material MatPosAct;
	[SerializeField] private Material MatShape;
	[SerializeField] private Material MatShapeAct;

	/// <summary>
	/// Bones that get a rotation marker, filled once in Start before any model loads.
	/// </summary>
	private List<HumanBodyBones> BoneList;

	void Start() {

		BoneList = new List<HumanBodyBones>();
		BoneList.Add(HumanBodyBones.Hips);
		BoneList.Add(HumanBodyBones.LeftUpperLeg);
		BoneList.Add(HumanBodyBones.RightUpperLeg);
		BoneList.Add(HumanBodyBones.LeftLowerLeg);
		BoneList.Add(HumanBodyBones.RightLowerLeg);
		BoneList.Add(HumanBodyBones.LeftFoot);
		BoneList.Add(HumanBodyBones.RightFoot);
		BoneList.Add(HumanBodyBones.Chest);
		BoneList.Add(HumanBodyBones.Head);
		BoneList.Add(HumanBodyBones.LeftUpperArm);
		BoneList.Add(HumanBodyBones.RightUpperArm);
		BoneList.Add(HumanBodyBones.LeftLowerArm);
		BoneList.Add(HumanBodyBones.RightLowerArm);
		BoneList.Add(HumanBodyBones.LeftHand);
		BoneList.Add(HumanBodyBones.RightHand);

		// The path is built with backslashes. With zero .vrm files nothing loads; if the folder
		// does not exist, GetFiles throws and Start stops there.
		string dir = Application.dataPath + "\\..\\VRM\\";
		string[] files = Directory.GetFiles(dir, "*.vrm", SearchOption.TopDirectoryOnly);
		foreach(string file in files) {
			ImportVRMAsync(file);
		}
	}

	/// <summary>
	/// Reading and parsing run synchronously here; only LoadAsync is deferred. Each file gets its
	/// own context, and the lambda captures it so OnLoaded receives the matching model.
	/// </summary>
	private void ImportVRMAsync(string path) {
		var bytes = File.ReadAllBytes(path);
		var context = new VRMImporterContext();

		context.ParseGlb(bytes);
		var meta = context.ReadMeta(false);
		Debug.LogFormat("meta: title:{0}", meta.Title);

		context.LoadAsync(_ =>
		{
			OnLoaded(context);
		}, null);
	}

	/// <summary>
	/// With worldPositionStays false, the model's local pose is kept relative to this object rather
	/// than its world pose.
	/// </summary>
	private void OnLoaded(VRMImporterContext context) {
		var model = context.Root;
		model.transform.SetParent(transform, false);
		context.ShowMeshes();

		SetController(model);
	}

	private void SetController(GameObject go) {
		GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		// Set SphereScale.
		obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		// Set Layer.
		obj.layer = LayerMask.NameToLayer("Marker");
		// Set Shadow.
		obj.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		// Add Throwable.
		Throwable throwable = obj.AddComponent<Throwable>();
		// CreatePrimitive adds no Rigidbody, so the one read on the next line comes with
		// Throwable. With gravity off, a released marker does not fall.
		throwable.releaseVelocityStyle = ReleaseStyle.NoChange;
		obj.GetComponent<Rigidbody>().useGravity = false;
		// Set IsTrigger.
		obj.GetComponent<SphereCollider>().isTrigger = true;
		// Add Script.
		LinkAngPos2 linkposang = obj.AddComponent<LinkAngPos2>();
		linkposang.Root = go.transform;
		linkposang.Mat = MatPos;
		linkposang.MatAct = MatPosAct;
		// Create Object.
		GameObject newobj = Instantiate(obj) as GameObject;
		Destroy(obj);

		Animator animator = go.GetComponent<Animator>();

		// Fifteen bones are tried. One the rig lacks, such as the optional Chest, yields a null
		// transform and gets no marker.
		foreach(var v in BoneList) {
			SetLinkAngle(animator, v);
		}

		VRMBlendShapeProxy proxy = go.GetComponent<VRMBlendShapeProxy>();
		Transform target = go.GetComponent<VRMFirstPerson>().FirstPersonBone;
		Vector3 offset = go.GetComponent<VRMFirstPerson>().FirstPersonOffset;

		SetLinkShape(proxy, target, offset);

		SetLinkHand(go, false);	// Right
		SetLinkHand(go, true);	// Left
	}

	private void SetLinkAngle(Animator animator, HumanBodyBones bone) {
		Transform target = animator.GetBoneTransform(bone);
		if(target != null) {
			GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			// Set SphereScale.
			obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			// Set Layer.
			obj.layer = LayerMask.NameToLayer("Marker");
			// Set Shadow.
			obj.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			// Add Throwable.
			Throwable throwable = obj.AddComponent<Throwable>();
			throwable.releaseVelocityStyle = ReleaseStyle.NoChange;
			obj.GetComponent<Rigidbody>().useGravity = false;
			// Set IsTrigger.
			obj.GetComponent<SphereCollider>().isTrigger = true;
			// Add Script.
			LinkAngle2 linkang = obj.AddComponent<LinkAngle2>();
			linkang.Target = target;
			linkang.Mat = MatBone;
			linkang.MatAct = MatBoneAct;
			// Create Object.
			GameObject newobj = Instantiate(obj) as GameObject;
			Destroy(obj);
		}
	}

	/// <summary>
	/// The marker is tied to the first-person bone plus its offset, so it sits near the head rather
	/// than at the bone itself.
	/// </summary>
	private void SetLinkShape(VRMBlendShapeProxy shape, Transform target, Vector3 offset) {
		GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		obj.layer = LayerMask.NameToLayer("Marker");
		obj.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		Throwable throwable = obj.AddComponent<Throwable>();
		throwable.releaseVelocityStyle = ReleaseStyle.NoChange;
		obj.GetComponent<Rigidbody>().useGravity = false;
		obj.GetComponent<SphereCollider>().isTrigger = true;
		LinkShape linkshape = obj.AddComponent<LinkShape>();
		linkshape.Shape = shape;
		linkshape.Target = target;		
		linkshape.Offset = offset;
		linkshape.Mat = MatShape;
		linkshape.MatAct = MatShapeAct;
		GameObject newobj = Instantiate(obj) as GameObject;
		Destroy(obj);
	}

	/// <summary>
	/// Both hand markers reuse the blend-shape materials. The right hand is made first, then the
	/// left.
	/// </summary>
	private void SetLinkHand(GameObject go, bool left) {
		Animator animator = go.GetComponent<Animator>();

		GameObject obj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		obj.layer = LayerMask.NameToLayer("Marker");
		obj.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		Throwable throwable = obj.AddComponent<Throwable>();
		throwable.releaseVelocityStyle = ReleaseStyle.NoChange;
		obj.GetComponent<Rigidbody>().useGravity = false;
		obj.GetComponent<SphereCollider>().isTrigger = true;
		LinkHand linkhand = obj.AddComponent<LinkHand>();
		linkhand.Left = left;
		linkhand.Mat = MatShape;
		linkhand.MatAct = MatShapeAct;
		linkhand.Root = go;
		GameObject newobj = Instantiate(obj) as GameObject;
		Destroy(obj);
	}
}
