/*
 * Drives whole-scene scenarios through the host's commands and checks the resulting physics,
 * materials and component state: a wheel spun by a key, a material cache, a spawned ball that is
 * held and then thrown, and a camera frame shown on a target. Each test starts from the fresh
 * scene and content folder that SceneTest sets up. It sends command scripts with Run, reads
 * objects back with Find and compares them with Near's tolerances.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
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
        // The " (Instance)" suffix is the name Unity gives a material copied for one renderer, so
        // the wheel is expected to own its material rather than share the asset.
        Assert.Equal("WheelMotionVectors (Instance)", material.name);
        Near(0.1f, material.GetFloat("_MotionAmount"));
        Run("show Wheel");
        // The show command is expected to print the material together with its motion property's
        // current value.
        Assert.Contains("material=WheelMotionVectors (Instance)(_MotionAmount=0.1)", Output.ToString());
        Run("frames 200\nunkey UpArrow\nframes 1");
        // Ten frames of the held key give -10, but 210 frames give only -100 rather than the -210
        // a steady -1 per frame would reach, so the spin stops growing. The motion amount goes
        // from 0.1 to 0.25, which is not in proportion to the spin.
        Near(-100, wheel.GetComponent<Rigidbody>().angularVelocity.x);
        Near(0.25f, material.GetFloat("_MotionAmount"));
    }

    [Fact]
    public void MaterialFactoryCachesAMaterialPerShaderAndDisposesThem()
    {
        var factory = new MaterialFactory();
        var texture = factory.Get("Unlit/Texture");
        Assert.Same(texture, factory.Get("Unlit/Texture"));
        // Names take the last segment of the shader path: "Unlit/Texture" gives "PostFX -
        // Texture", while "Standard" has no slash and is kept whole. A shader that cannot be found
        // raises ArgumentException.
        Assert.Equal("PostFX - Texture", texture.name);
        Assert.Equal("PostFX - Standard", factory.Get("Standard").name);
        Assert.Equal(HideFlags.DontSave, texture.hideFlags);
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));
        factory.Dispose();
        // One frame must pass before the disposed material compares equal to null through Unity's
        // overloaded ==. The later Get returning a new object shows the cache was emptied.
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
        // The released ball is expected to take both the hand's linear motion and its turn, and
        // its angular speed cap is set to exactly that spin's magnitude.
        Near(new Vector3(0.2f * 90, 0, 0), body.velocity, 0.05f);
        Near(new Vector3(0, Mathf.Deg2Rad * 90 * 2, 0), body.angularVelocity, 0.05f);
        Near(body.angularVelocity.magnitude, body.maxAngularVelocity);
        // The ball still exists after 1340 frames and is gone 20 frames later, so its lifetime
        // ends between those counts. Unity's bool conversion turns false once the object is
        // destroyed.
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

        WriteImage("frame.png", 64, 48, 0, 255, 0);
        // The path is relative and the working directory is the content folder, so the image
        // written above is the one found. The finally block clears the variable so later tests
        // start without a frame.
        Environment.SetEnvironmentVariable("TRACKED_CAMERA_FRAME", "frame.png");
        try
        {
            script.enabled = true;
            Run("move head 0.5 1.7 0.2\nturn head 0 90 0\nframes 1");
            var frame = (Texture2D)script.material.mainTexture;
            Assert.Equal(64, frame.width);
            Assert.Equal(new Color(0, 1, 0, 1), frame.GetPixel(3, 3));
            Near(Vector3.zero, script.material.mainTextureOffset);
            Near(new Vector3(1, 1, 0), script.material.mainTextureScale);
            // The target's height follows the frame's aspect ratio, 48 / 64 = 0.75, while its
            // position and rotation copy the head pose set above.
            Near(new Vector3(1, 0.75f, 1), script.target.localScale);
            Near(new Vector3(0.5f, 1.7f, 0.2f), script.target.localPosition);
            Near(new Vector3(0, 90, 0), script.target.localEulerAngles);
            script.cropped = false;
            Run("frames 1");
            // With cropping off, the texture's vertical scale flips to -1.
            Near(new Vector3(1, -1, 0), script.material.mainTextureScale);
        }
        finally
        {
            Environment.SetEnvironmentVariable("TRACKED_CAMERA_FRAME", null);
        }
    }
}
