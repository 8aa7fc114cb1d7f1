/*
 * Tests for loading a humanoid VRM in each loader mode (Local, World, Ragdoll, Animation and IK).
 * Each test writes a model built by Models.Humanoid, runs Pick to reach the licence panel, and
 * then confirms with Accept or with the No button. It then checks the panel, the avatar left in
 * the scene and the handles tied to it. Pick must come before Accept, because Accept releases the
 * buttons and the hand that Pick's script leaves held. With and Text look objects up in the order
 * Host.Ordered gives.
 */
using System.IO;
using System.Linq;
using RootMotion.FinalIK;
using UnityEngine;
using Xunit;

public class AvatarTests : SceneTest
{
    /// <summary>
    /// Results keep Host.Ordered's order, so the tests that compare With&lt;BillBoard&gt;() against
    /// a fixed sequence depend on that order.
    /// </summary>
    static GameObject[] With<T>() => Host.Ordered().Where(o => o.GetComponent<T>() != null).ToArray();

    /// <summary>
    /// The true argument includes inactive children in the search. Single fails the test if no
    /// TextMesh, or more than one, carries the name.
    /// </summary>
    static string Text(string name, string panel = "License_Local") =>
        Find(panel).GetComponentsInChildren<TextMesh>(true).Single(t => t.name == name).text;

    /// <summary>Loads the VRM file through the mode's loader up to the licence panel.</summary>
    void Pick(string mode, byte[] vrm)
    {
        // Every call writes the same file name, so a later Pick in the same test replaces the
        // earlier model rather than adding a second list entry.
        File.WriteAllBytes(Path.Combine(Content, "VRM", "model.vrm"), vrm);
        // The script ends with L A and L B still pressed, which is the state Accept expects to
        // undo.
        Run($"frames 1\ngrab L LoadVRM_{mode}\nframes 1\nmove R Cube\nframes 2\npress L A\npress L B\nframes 1");
    }

    /// <summary>Confirms the licence with Yes.</summary>
    void Accept(string mode) => Run($"release L A\nrelease L B\ndrop L\ngrab R Yes_{mode}\nframes 1\ndrop R\nframes 2");

    /// <summary>
    /// Local mode with a 3×2 thumbnail. The width check at the end proves that the file's own
    /// thumbnail, not the default one, reaches the panel.
    /// </summary>
    [Fact]
    public void LoadVRMListsTheFilesAndShowsTheLicencePanelOfTheLoadedAvatar()
    {
        var thumbnail = new Texture2D(3, 2);
        Pick("Local", Models.Humanoid("Alice", thumbnail: thumbnail.EncodeToJPG()));
        // The list entry shows the file name with a leading slash and without its extension.
        Assert.Equal("/model", Find("Cube").GetComponentInChildren<TextMesh>().text);
        // Right after Pick the loader label reads Loading. One more frame finishes the load and
        // opens the panel.
        Assert.Equal("Loading", Find("LoadVRM_LocalText").GetComponent<TextMesh>().text);
        Run("frames 1");
        Assert.False(Find("VRM").activeSelf);
        var panel = Find("License_Local");
        Assert.True(panel.activeSelf);
        // The panel is expected 0.15 above the loader tool.
        Near(Find("LoadVRM_Local").transform.position + new Vector3(0, 0.15f, 0), panel.transform.position);
        Assert.Equal("Aliceの人格に関する許諾範囲", Text("TitleText2"));
        Assert.Equal("その他のライセンス条件\n\nhttps://example.com/Alice", Text("OtherText"));
        Assert.Equal("全員許可", Text("PersonalOK1"));
        // Humanoid's defaults (violent Allow, sexual Disallow, commercial Allow) should show the
        // OK, NG and OK icon of each pair and hide the other icon.
        Assert.Equal(new[] { true, false, true, false, true, false }, new[] { "PunchOK", "PunchNG", "HeartNG", "HeartOK", "MoneyOK", "MoneyNG" }.Select(n => Find(n).activeSelf));
        Assert.Equal(3, Find("Thumbnail").GetComponent<Renderer>().material.mainTexture.width);

        // The file list is gone once the panel is up.
        Assert.DoesNotContain(Host.Ordered(), o => o.name == "Cube");
        // A second B press while the panel is open must not throw.
        Run("release L B\nframes 1\npress L B\nframes 1");
        Assert.DoesNotContain("Exception", Output.ToString());
    }

    /// <summary>
    /// The World loader with allowed set to OnlyAuthor. With no thumbnail, Humanoid writes no
    /// texture, so the panel must fall back to DefaultThumbnail.
    /// </summary>
    [Fact]
    public void NoDestroysTheAvatarAndTheDefaultThumbnailStandsInForAMissingOne()
    {
        Pick("World", Models.Humanoid("Bob", allowed: "OnlyAuthor"));
        Run("frames 1");
        Assert.Equal("作者のみ", Text("PersonalOK", "License_World"));
        Assert.Equal("DefaultThumbnail", Find("License_World").GetComponentInChildren<Renderer>().material.mainTexture.name);
        // Choosing No must destroy the avatar, hide the panel and restore the loader label.
        Run("drop L\ngrab R No_World\nframes 1\ndrop R\nframes 2");
        Assert.DoesNotContain(Host.Ordered(), o => o.name == "VRM");
        Assert.False(Find("License_World").activeSelf);
        Assert.Equal("VRM", Find("LoadVRM_WorldText").GetComponent<TextMesh>().text);
    }

    /// <summary>
    /// The head is turned 180° before confirming. The avatar's yaw is still expected to be 0, so it
    /// does not copy the head's facing.
    /// </summary>
    [Fact]
    public void LocalModePutsTheAvatarAtTheToolWithHandlesThatTheKeyDeletes()
    {
        Pick("Local", Models.Humanoid("Alice"));
        Run("move head 0 1.6 3\nturn head 0 180 0\nframes 1");
        Accept("Local");
        var avatar = Find("VRM");
        Assert.True(avatar.activeSelf);
        Near(0, avatar.transform.eulerAngles.y, 0.01f);
        // Exactly one LinkAngPos2 key exists. Its ObjectList holds every handle that the final
        // Delete is expected to destroy.
        var key = With<LinkAngPos2>().Single();
        Assert.Equal("KEY", key.name);
        var handles = key.GetComponent<LinkAngPos2>().ObjectList;
        Assert.Equal(15 + 5, handles.Count);
        // The handle that drives Hips carries the VRMMatCtrlBone material.
        Assert.Equal("VRMMatCtrlBone", handles.Single(h => h.GetComponent<LinkAngle2>()?.Target.name == "Hips").GetComponent<LinkAngle2>().Mat.name);
        Assert.Equal(new[] { "Shape", "Eye", "Hand", "Hand" }, With<BillBoard>().Select(o => o.GetComponentInChildren<TextMesh>().text));
        // Several LinkMouth objects exist, but only one is active. That one must also be among the
        // key's handles.
        var mouth = With<LinkMouth>().Single(o => o.activeSelf);
        Assert.Contains(mouth, handles);

        var body = Find("Body").GetComponent<SkinnedMeshRenderer>();
        // Grab the mouth handle and press and re-press B before moving it.
        Run($"grab R {mouth.name}\npress R A\npress R B\nframes 1\nrelease R B\nframes 1\npress R B\nframes 1");
        // Lowering the mouth handle by 0.1 is expected to give preset index 7 ("i") a weight of 30
        // and leave index 6 ("a") at 0.
        mouth.transform.position += new Vector3(0, -0.1f, 0);
        Run("frames 1");
        Near(30, body.GetBlendShapeWeight(7));
        Near(0, body.GetBlendShapeWeight(6));
        // The show command prints blend shape weights as blendShapeN=value pairs.
        Run("show Body");
        Assert.Contains("blendShape6=0 blendShape7=30", Output.ToString());

        var eye = With<LinkEye>().Single().transform;
        // With the eye handle 1 unit to +x of LeftEye, the eye must turn to face +x.
        eye.position = Find("LeftEye").transform.position + new Vector3(1, 0, 0);
        Run("frames 1");
        Near(Vector3.right, Find("LeftEye").transform.forward);

        // Touching KEY with Delete destroys the avatar and all its handles. The destroyed objects
        // compare false through Unity's overloaded bool.
        Run("drop R\ngrab R Delete\nmove Delete KEY\nframes 2");
        Assert.False(avatar);
        Assert.True(handles.All(h => !h));
    }

    /// <summary>
    /// After one frame of grabbing and releasing, the mouth handle is put back at its rest Offset.
    /// Turning Head and LeftHand must then leave every preset weight at 0 and the finger pose
    /// unchanged.
    /// </summary>
    [Fact]
    public void HandlesAtRestLeaveTheFaceAndFingersStillWhenTheirBonesTurn()
    {
        Pick("Local", Models.Humanoid("Alice"));
        Accept("Local");
        var mouth = With<LinkMouth>().Single(o => o.activeSelf);
        Run($"grab R {mouth.name}\npress R A\npress R B\nframes 1\nrelease R A\nrelease R B\ndrop R\nframes 1");
        mouth.transform.localPosition = mouth.GetComponent<LinkMouth>().Offset;
        Find("Head").transform.localEulerAngles = new Vector3(-30, 0, 0);
        Find("LeftHand").transform.localEulerAngles = new Vector3(0, 0, 30);
        Run("frames 1");
        var body = Find("Body").GetComponent<SkinnedMeshRenderer>();
        Assert.All(Models.Presets.Select((p, i) => body.GetBlendShapeWeight(i)), w => Near(0, w));
        // LeftRingProximal's local right axis staying at +x shows the finger kept its rest
        // rotation.
        Near(Vector3.right, Find("LeftRingProximal").transform.localRotation * Vector3.right);
    }

    /// <summary>
    /// In World mode a bone copies its handle's world rotation: (10, 20, 30) on the handle gives
    /// the same angles on Head.
    /// </summary>
    [Fact]
    public void WorldModeBonesTakeTheirHandlesWorldRotation()
    {
        Pick("World", Models.Humanoid("Alice"));
        Accept("World");
        var handle = With<LinkAngle>().Single(o => o.GetComponent<LinkAngle>().BoneTrans.name == "Head").transform;
        handle.eulerAngles = new Vector3(10, 20, 30);
        Run("frames 1");
        Near(new Vector3(10, 20, 30), Find("Head").transform.eulerAngles, 0.01f);
    }

    /// <summary>
    /// Ragdoll mode leaves one clone named VRM(Clone). It is throwable, joined by a FixedJoint to
    /// the avatar's Hips body, and none of its 17 rigidbodies use gravity.
    /// </summary>
    [Fact]
    public void RagdollModeLeavesAFloatingThrowableCopyJoinedAtTheHips()
    {
        Pick("Ragdoll", Models.Humanoid("Alice"));
        Accept("Ragdoll");
        // Single fails if more than one object's name starts with VRM.
        var ragdoll = Host.Ordered().Single(o => o.name.StartsWith("VRM"));
        Assert.Equal("VRM(Clone)", ragdoll.name);
        Assert.NotNull(ragdoll.GetComponent<Valve.VR.InteractionSystem.Throwable>());
        Assert.Same(Find("Hips").GetComponent<Rigidbody>(), ragdoll.GetComponent<FixedJoint>().connectedBody);
        Assert.Equal(17, ragdoll.GetComponentsInChildren<Rigidbody>().Length);
        Assert.All(ragdoll.GetComponentsInChildren<Rigidbody>(), r => Assert.False(r.useGravity));
    }

    [Fact]
    public void AnimationModeDrivesTheAvatarWithTheChosenMotion()
    {
        // Two BVH frames. The second raises the Hips Y channel from 90 to 95 and sets LeftArm's
        // Zrotation from 0 to 40.
        File.WriteAllText(Path.Combine(Content, "BVH", "wave.bvh"), string.Join("\n",
            "HIERARCHY", "ROOT Hips", "{", "OFFSET 0 90 0", "CHANNELS 6 Xposition Yposition Zposition Zrotation Xrotation Yrotation",
            "JOINT LeftArm", "{", "OFFSET 15 40 0", "CHANNELS 3 Zrotation Xrotation Yrotation", "End Site", "{", "OFFSET 25 0 0", "}", "}", "}",
            "MOTION", "Frames: 2", "Frame Time: 0.0111111", "0 90 0 0 0 0 0 0 0", "0 95 0 0 0 0 40 0 0"));
        Pick("Animation", Models.Humanoid("Alice"));
        // A second pass over the list picks the motion file after the model.
        Run("release L A\nrelease L B\nframes 1\nmove R Cube\nframes 2\npress L A\npress L B\nframes 2");
        Accept("Animation");
        var skeleton = Find("BVH");
        // The BVH skeleton must sit under the avatar with its own renderer hidden, while the body
        // renders even off screen.
        Assert.Equal("VRM", skeleton.transform.parent.name);
        Assert.False(skeleton.GetComponent<SkinnedMeshRenderer>().enabled);
        Assert.True(Find("Body").GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen);
        Assert.Equal("KEY", With<LinkAngPos2>().Single().name);
        var arm = Find("LeftUpperArm").transform;
        var hips = skeleton.transform.parent.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Hips);
        Run("frames 1");
        float first = arm.eulerAngles.z, firstHeight = hips.localPosition.y;
        Run("frames 1");
        // The expression wraps the angle change into [-180, 180). For example, from 350 to 30: (30
        // - 350 + 540) % 360 - 180 = 40.
        Near(40, System.Math.Abs((arm.eulerAngles.z - first + 540) % 360 - 180), 0.01f);
        // The 5-unit BVH rise is expected as 0.05 on the hips.
        Near(0.05f, System.Math.Abs(hips.localPosition.y - firstHeight));
    }

    /// <summary>
    /// IK mode. VRIK targets sit 0.5 above Head and 0.2 above LeftFoot, and the right leg has a
    /// rotation weight of 1.
    /// </summary>
    [Fact]
    public void IKModeGivesVRIKItsTargetsAndTheKneesTheirSwivel()
    {
        Pick("IK", Models.Humanoid("Alice"));
        Accept("IK");
        var ik = Find("VRM").GetComponent<VRIK>().solver;
        Near(Find("Head").transform.position + new Vector3(0, 0.5f, 0), ik.spine.headTarget.position);
        Near(Find("LeftFoot").transform.position + new Vector3(0, 0.2f, 0), ik.leftLeg.target.position);
        Assert.Equal(1, ik.rightLeg.rotationWeight);
        Assert.Equal("VRMMatBone", ik.leftArm.target.GetComponent<SetMaterial>().Mat.name);
        // The knee handle for RightLowerLeg: its 25° yaw must become the leg's swivelOffset.
        var knee = With<SetSwivelOffset>().Single(o => o.GetComponent<SetSwivelOffset>().Bone == HumanBodyBones.RightLowerLeg).transform;
        knee.eulerAngles = new Vector3(0, 25, 0);
        Run("frames 1");
        Near(25, ik.rightLeg.swivelOffset);
        Run("show VRM");
        Assert.Contains("solver.rightLeg.target=" + ik.rightLeg.target.name + " solver.rightLeg.positionWeight=1 solver.rightLeg.rotationWeight=1 solver.rightLeg.swivelOffset=25", Output.ToString());
        // IK mode shows four billboards.
        Assert.Equal(4, With<BillBoard>().Length);
        // Grabbing and dropping the right arm target must leave it parented under KEY.
        Run("grab R " + ik.rightArm.target.name + "\ndrop R\nframes 1");
        Assert.Equal("KEY", ik.rightArm.target.parent.name);
    }
}
