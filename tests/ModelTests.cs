/*
 * Tests for the GLB stage and item loaders, the LoaderGLB and LoaderPng objects, and the Loader
 * and Loader2 VRM posing rigs. Each test writes files built by Models under Content, drives the
 * tools with Run scripts, and checks the transforms, components and blend shape weights that
 * result.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using VRM;
using Xunit;

public class ModelTests : SceneTest
{
    void Write(string path, byte[] data) => File.WriteAllBytes(Path.Combine(Content, path), data);

    /// <summary>
    /// Exact name match, in Host.Ordered's order.
    /// </summary>
    static GameObject[] Named(string name) => Host.Ordered().Where(o => o.name == name).ToArray();

    /// <summary>
    /// Stage loading. The entries follow file order, so Stage#1 is the house.
    /// </summary>
    [Fact]
    public void LoadGLBStageShowsTheMarkedModelAndReplacesTheLastOne()
    {
        Write("GLB/house.glb", Models.Prop("House", animated: true));
        Write("GLB/tree.glb", Models.Prop("Tree"));
        Run("grab L LoadStage\nframes 1");
        Assert.Equal(new[] { "/house", "/tree" }, Named("Stage").Select(e => e.GetComponentInChildren<TextMesh>().text));
        var status = Find("LoadStageText").GetComponent<TextMesh>();
        Run("move R Stage#1\nframes 2\npress L A\npress L B\nframes 1");
        Assert.Equal("Loading", status.text);
        Run("frames 1");
        Assert.Equal("GLB", status.text);
        var house = Find("House");
        // The file places House at (1, 2, 3) and turns HouseMesh 90° about Y. The test expects z =
        // -3 and 270°, the file's z axis mirrored.
        Near(new Vector3(1, 2, -3), house.transform.position);
        Near(new Vector3(0, 270, 0), Find("HouseMesh").transform.eulerAngles, 0.01f);
        Assert.True(Find("HouseMesh").GetComponent<MeshRenderer>().enabled);
        // The animated prop plays through an Animation component on its parent.
        Assert.True(house.transform.parent.GetComponent<Animation>().isPlaying);

        // Loading a second stage must remove the house. The tree has no animation, so its parent
        // gets no Animation component.
        Run("release L A\nrelease L B\nmove R Stage#2\nframes 2\npress L A\npress L B\nframes 2");
        Assert.Empty(Named("House"));
        Assert.Null(Find("Tree").transform.parent.GetComponent<Animation>());
    }

    /// <summary>
    /// An item gets a KEY 0.1 above LoadItem. Moving and turning the key carries the prop, and
    /// Delete removes both.
    /// </summary>
    [Fact]
    public void LoadGLBItemGetsAKeyThatCarriesItAndDeletesIt()
    {
        Write("GLB/chair.glb", Models.Prop("Chair"));
        Run("grab L LoadItem\nframes 1\nmove R Item\nframes 2\npress L A\npress L B\nframes 3\ndrop L\nrelease L A\nrelease L B\nframes 1");
        var key = Find("KEY");
        var prop = Find("Chair").transform.parent;
        Near(Find("LoadItem").transform.position + new Vector3(0, 0.1f, 0), key.transform.position);
        Run("move KEY 2 1 2\nturn KEY 0 30 0\nframes 1");
        // The key at (2, 1, 2) puts the prop at (2, 1.1, 2), keeping the 0.1 offset, and the key's
        // 30° yaw carries over.
        Near(new Vector3(2, 1.1f, 2), prop.position);
        Near(30, prop.eulerAngles.y);
        Run("grab R Delete\nmove Delete KEY\npress R A\npress R B\nframes 2");
        Assert.False(prop);
        Assert.Empty(Named("KEY"));
    }

    /// <summary>
    /// Every GLB file loads under LoaderGLB, two levels up from the node, with its mesh visible.
    /// </summary>
    [Fact]
    public void LoaderGLBLoadsEveryFileUnderItselfShown()
    {
        Write("GLB/a.glb", Models.Prop("A"));
        Write("GLB/b.glb", Models.Prop("B"));
        Run("activate LoaderGLB\nframes 2");
        foreach (var name in new[] { "A", "B" })
        {
            Assert.Equal("LoaderGLB", Find(name).transform.parent.parent.name);
            Assert.True(Find(name + "Mesh").GetComponent<Renderer>().enabled);
        }
    }

    [Fact]
    public void AFileThatIsNotGLBIsRefusedAndTheAppGoesOn()
    {
        // Thirteen bytes without the GLB header. The error must be logged, and the player height
        // control must still work afterwards.
        Write("GLB/bad.glb", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 });
        Run("activate LoaderGLB\nframes 2\ngrab L CtrlPlayerHeight\nstick L 0 1\nframes 1");
        Assert.Contains("not a GLB file", Output.ToString());
        Assert.True(Find("Player").transform.position.y > 0);
    }

    [Fact]
    public void LoaderPngPutsUpAPanelPerPictureWithAScaleHandle()
    {
        // A 6×3 picture. The panel's texture keeps its width, and its x scale starts at 0.1.
        WriteImage("PNG/p.png", 6, 3, 0, 0, 255);
        Run("activate LoaderPng\nframes 2");
        var panel = Find("Quad");
        Assert.Equal(6, panel.GetComponent<Renderer>().material.mainTexture.width);
        var handle = Host.Ordered().Single(o => o.GetComponent<LinkScale>() != null);
        Assert.Same(panel.transform, handle.GetComponent<LinkScale>().Target);
        Near(0.1f, panel.transform.localScale.x);
    }

    /// <summary>
    /// Loader: one LinkAngPos sphere drives the body's position and rotation, and 14 cubes each
    /// drive one bone.
    /// </summary>
    [Fact]
    public void LoaderMovesTheBodyWithTheSphereAndTheBonesWithTheCubes()
    {
        Write("VRM/a.vrm", Models.Humanoid("Alice"));
        Run("activate Loader\nframes 2");
        Assert.Contains("meta: title:Alice", Output.ToString());
        var sphere = Host.Ordered().Single(o => o.GetComponent<LinkAngPos>() != null).transform;
        var cubes = sphere.GetComponent<LinkAngPos>().TransList;
        Assert.Equal(14, cubes.Count);
        Assert.All(cubes, c => Assert.NotNull(c.GetComponent<LinkAngle>().BoneTrans));
        var body = Find("VRM").transform;
        Assert.Equal("Loader", body.parent.name);

        sphere.position = new Vector3(1, 0, 1);
        sphere.eulerAngles = new Vector3(0, 20, 0);
        Run("frames 2");
        Near(new Vector3(1, 0, 1), body.position);
        var head = Find("Head").transform;
        // A 20° sphere yaw also turns the head by 20°.
        Near(20, head.eulerAngles.y, 0.01f);
        var headCube = cubes.Single(c => c.GetComponent<LinkAngle>().BoneTrans == head);
        Near(head.position, headCube.position);
        // A cube's world rotation is copied onto its bone.
        headCube.eulerAngles = new Vector3(0, 0, 45);
        Run("frames 1");
        Near(new Vector3(0, 0, 45), head.eulerAngles, 0.01f);
    }

    /// <summary>
    /// Loader2 on a model without a chest bone, posed through the key, face, hand and bone handles.
    /// </summary>
    [Fact]
    public void Loader2PosesBonesFaceAndHandsOfAModelWithoutChest()
    {
        Write("VRM/b.vrm", Models.Humanoid("Bob", chest: false));
        Run("activate Loader2\nframes 3");
        var root = Find("VRM").transform;
        var key = Host.Ordered().Single(o => o.GetComponent<LinkAngPos2>() != null);
        key.transform.position = new Vector3(1, 0, 0);
        Run("frames 1");
        // The root follows the key, 0.1 higher.
        Near(new Vector3(1, 0.1f, 0), root.position);

        var body = Find("Body").GetComponent<SkinnedMeshRenderer>();
        var face = Host.Ordered().Single(o => o.GetComponent<LinkShape>() != null).transform;
        // The face offset (-0.1, 0.2, 0.1) is expected to set joy 30, sorrow 60 and blink_r 30
        // (Presets indices 0, 3 and 5) and leave angry, fun and blink at 0.
        face.localPosition += new Vector3(-0.1f, 0.2f, 0.1f);
        Run("frames 1");
        Near(30, body.GetBlendShapeWeight(0));
        Near(0, body.GetBlendShapeWeight(1));
        Near(0, body.GetBlendShapeWeight(2));
        Near(60, body.GetBlendShapeWeight(3));
        Near(0, body.GetBlendShapeWeight(4));
        Near(30, body.GetBlendShapeWeight(5));

        var hand = Host.Ordered().Single(o => o.GetComponent<LinkHand>() != null && o.GetComponent<LinkHand>().Left).transform;
        // Raising the left hand handle by 0.1 bends the ring fingers and spreads the index finger.
        // Lowering it to 0.1 below the start bends the index fingers.
        hand.localPosition += new Vector3(0, 0.1f, 0);
        Run("frames 1");
        Near(new Vector3(0, 0, 30), Find("LeftRingDistal").transform.localEulerAngles, 0.01f);
        Near(new Vector3(0, 6, 0), Find("LeftIndexProximal").transform.localEulerAngles, 0.01f);
        hand.localPosition -= new Vector3(0, 0.2f, 0);
        Run("frames 1");
        Near(new Vector3(0, 0, 30), Find("LeftIndexDistal").transform.localEulerAngles, 0.01f);

        var bones = Host.Ordered().Where(o => o.GetComponent<LinkAngle2>() != null).ToList();
        // With no chest there are 14 bone handles.
        Assert.Equal(14, bones.Count);
        var arm = bones.Single(o => o.GetComponent<LinkAngle2>().Target.name == "LeftLowerArm").transform;
        var before = Find("LeftLowerArm").transform.rotation;
        // A handle's rotation is applied to its bone as a change on top of the bone's current
        // rotation. The handle then returns to zero.
        arm.rotation = Quaternion.Euler(0, 0, 30);
        Run("frames 1");
        Near(Quaternion.Euler(0, 0, 30) * before * Vector3.right, Find("LeftLowerArm").transform.rotation * Vector3.right);
        Near(Vector3.zero, arm.eulerAngles);
    }
}
