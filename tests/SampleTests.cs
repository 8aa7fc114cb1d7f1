using System;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using Valve.VR;
using Valve.VR.Extras;
using Xunit;

public class SampleTests : SceneTest
{
    [Fact]
    public void TheUpArrowSpinsTheWheelAndItsMotionGoesToItsOwnMaterial()
    {
        Run("key UpArrow\nframes 10");
        var wheel = Find("Wheel");
        Near(-10, wheel.GetComponent<Rigidbody>().angularVelocity.x);
        var material = wheel.GetComponent<Renderer>().sharedMaterial;
        Assert.Equal("WheelMotionVectors (Instance)", material.name);
        Near(0.1f, material.GetFloat("_MotionAmount"));
        Run("frames 200\nunkey UpArrow\nframes 1");
        Near(-100, wheel.GetComponent<Rigidbody>().angularVelocity.x);
        Near(0.25f, material.GetFloat("_MotionAmount"));
    }

    [Fact]
    public void MaterialFactoryCachesAMaterialPerShaderAndDisposesThem()
    {
        var factory = new MaterialFactory();
        var texture = factory.Get("Unlit/Texture");
        Assert.Same(texture, factory.Get("Unlit/Texture"));
        Assert.Equal("PostFX - Texture", texture.name);
        Assert.Equal("PostFX - Standard", factory.Get("Standard").name);
        Assert.Equal(HideFlags.DontSave, texture.hideFlags);
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));
        factory.Dispose();
        Run("frames 1");
        Assert.True(texture == null);
        Assert.NotSame(texture, factory.Get("Unlit/Texture"));
    }

    [Fact]
    public void TestThrowHoldsTheSpawnThenThrowsItWithTheHandsMotion()
    {
        Run("activate TestThrow\nframes 1\npress R A\nframes 1");
        var ball = Find("ThrowBall(Clone)");
        Assert.Same(Find("AttachPoint").GetComponent<Rigidbody>(), ball.GetComponent<FixedJoint>().connectedBody);
        Near(Find("AttachPoint").transform.position, ball.transform.position);
        Find("Player").transform.localScale = new Vector3(2, 2, 2);
        Run("frames 1\nmove R 0.6 2.4 0.6\nturn R 0 1 0\nrelease R A\nframes 1");
        var body = ball.GetComponent<Rigidbody>();
        Assert.Null(ball.GetComponent<FixedJoint>());
        Near(new Vector3(0.2f * 90, 0, 0), body.velocity, 0.05f);
        Near(new Vector3(0, Mathf.Deg2Rad * 90 * 2, 0), body.angularVelocity, 0.05f);
        Near(body.angularVelocity.magnitude, body.maxAngularVelocity);
        Run("frames 1340");
        Assert.True(ball);
        Run("frames 20");
        Assert.False(ball);
    }

    [Fact]
    public void TrackedCameraSwitchesOffWithoutACameraAndShowsTheFrameWithOne()
    {
        var script = Engine.Objects.Single(o => o.name == "TrackedCamera").GetComponent<SteamVR_TestTrackedCamera>();
        Run("activate TrackedCamera\nframes 1");
        Assert.False(script.enabled);
        Assert.Null(script.material.mainTexture);

        var frame = new Texture2D(640, 480);
        SteamVR_TrackedCamera.Connect(frame, new VRTextureBounds_t { uMin = 0.1f, vMin = 0.2f, uMax = 0.9f, vMax = 0.8f },
            new SteamVR_Utils.RigidTransform(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0)));
        try
        {
            script.enabled = true;
            Run("frames 1");
            Assert.Same(frame, script.material.mainTexture);
            Near(new Vector3(0.1f, 0.2f, 0), script.material.mainTextureOffset);
            Near(new Vector3(0.8f, 0.6f, 0), script.material.mainTextureScale);
            Near(new Vector3(1, 1 / (640f / 480f * 0.8f / 0.6f), 1), script.target.localScale);
            Near(new Vector3(1, 2, 3), script.target.localPosition);
            script.cropped = false;
            Run("frames 1");
            Near(new Vector3(1, -1, 0), script.material.mainTextureScale);
            Near(new Vector3(1, 0.75f, 1), script.target.localScale);
        }
        finally
        {
            SteamVR_TrackedCamera.Connect(null, default(VRTextureBounds_t), null);
        }
    }
}
