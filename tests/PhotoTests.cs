/*
 * Tests for the camera tool, photo panels and their LinkScale keys, the picture and sky loaders,
 * Delete, the background tint, the light tools and the position reset. Each test drives the scene
 * with Run scripts and checks saved files, materials, transforms and component fields. Photos are
 * written as JPG files under Content/Photo.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PhotoTests : SceneTest
{
    /// <summary>
    /// sharedMaterial reads the renderer's material without creating a per-renderer copy, so the
    /// name stays the asset name.
    /// </summary>
    static Material MaterialOf(string name) => Find(name).GetComponent<Renderer>().sharedMaterial;

    [Fact]
    public void CamSavesTheRenderTextureAndPutsUpAPhotoPanelWithItsKey()
    {
        var tex = Host.Scene.CamTexture;
        // Left half red, right half blue, so the saved photo shows whether left and right are
        // kept.
        for (int x = 0; x < tex.width; x++)
        {
            for (int y = 0; y < tex.height; y++)
            {
                tex.SetPixel(x, y, x < tex.width / 2 ? Color.red : Color.blue);
            }
        }
        // B alone must not save.
        Run("frames 1\nmove L 1 1 1\ngrab L Cam\npress L B\nframes 1");
        Assert.Empty(Directory.GetFiles(Path.Combine(Content, "Photo"), "*.jpg"));
        Run("press L A\nframes 2");

        string file = Directory.GetFiles(Path.Combine(Content, "Photo"), "*.jpg").Single();
        // The file name is 14 digits plus .jpg.
        Assert.Matches(new Regex(@"^\d{14}\.jpg$"), Path.GetFileName(file));
        var saved = new Texture2D(1, 1);
        saved.LoadImage(File.ReadAllBytes(file));
        // The photo is saved at 32×18. Pixel (2, 2) is red and pixel (29, 15) is blue, so the
        // halves stay in place.
        Assert.Equal(32, saved.width);
        Assert.Equal(18, saved.height);
        Assert.True(saved.GetPixel(2, 2).r > 0.8f && saved.GetPixel(2, 2).b < 0.2f);
        Assert.True(saved.GetPixel(29, 15).b > 0.8f && saved.GetPixel(29, 15).r < 0.2f);

        var panel = Find("Plane");
        Near(Find("Cam").transform.position, panel.transform.position);
        Near(Find("PhotoPose").transform.eulerAngles, panel.transform.eulerAngles);
        Assert.Equal(Color.red, ((Texture2D)panel.GetComponent<Renderer>().material.mainTexture).GetPixel(0, 0));
        var key = Find("KEY");
        Near(Find("Cam").transform.position - new Vector3(0, 0.1f, 0), key.transform.position);
        // The key is on layer 8. Its scale ratio is height over width, 18 / 32 = 0.5625.
        Assert.Equal(8, key.layer);
        Assert.Equal(18f / 32f, key.GetComponent<LinkScale>().Ratio);
        Assert.Same(panel.transform, key.GetComponent<LinkScale>().Target);
        // The stored path may use backslashes, so they are swapped before comparing.
        Assert.Equal(file, Path.GetFullPath(key.GetComponent<Photo>().Path.Replace('\\', '/')));
        Assert.Equal(1, Find("SE").GetComponent<AudioSource>().playCount);
        Assert.Single(Host.Ordered(), o => o.GetComponent<LinkScale>() != null);

        // A second shot after the target moves plays the sound again and adds Plane#2 with its own
        // KEY.
        Run("grab R Target\nmove R 0 3 2\ndrop R\nframes 1\nrelease L A\nframes 1\npress L A\nframes 1");
        Assert.Equal(2, Find("SE").GetComponent<AudioSource>().playCount);
        Near(Find("PhotoPose").transform.eulerAngles, Find("Plane#2").transform.eulerAngles);
        Assert.Equal(32, Find("Plane#2").GetComponent<Renderer>().material.mainTexture.width);
        Assert.Equal(2, Host.Ordered().Count(o => o.name == "KEY"));
        Assert.DoesNotContain("Exception", Output.ToString());
    }

    /// <summary>
    /// The Target's material switches while it is held. Far off, the field of view is 180. On the
    /// FoV camera it is 1. Otherwise it is 50 per unit of distance, so 1.2 units gives 60.
    /// </summary>
    [Fact]
    public void CamZoomFollowsTheTargetAndShowsWhetherItIsOnTheCamera()
    {
        Find("Player").transform.localScale = new Vector3(1, 1, 1);
        Run("frames 1");
        Assert.Equal("CamMat", MaterialOf("Target").name);
        Run("grab R Target\nmove R 0 5 0\nframes 1");
        var fov = Find("FoV");
        Assert.Equal(180, fov.GetComponent<Camera>().fieldOfView);
        Assert.Equal("CamMatAct", MaterialOf("Target").name);
        Run("move Target FoV\nframes 1");
        Assert.Equal(1, fov.GetComponent<Camera>().fieldOfView);
        Find("Player").transform.localScale = new Vector3(2, 2, 2);
        Run("move Target 0 0 0\nframes 1");
        Near(Vector3.Distance(fov.transform.position, Vector3.zero) * 50, fov.GetComponent<Camera>().fieldOfView);
    }

    /// <summary>
    /// The key 0.4 along z from the panel gives a scale of (0.4, 0.225, 0.225), since 0.4 × 18 / 32
    /// = 0.225. Moving the panel afterwards drags the key and leaves the scale alone.
    /// </summary>
    [Fact]
    public void LinkScaleSizesThePanelFromTheKeyAndFollowsThePanel()
    {
        Run("grab L Cam\npress L A\npress L B\nframes 2\ndrop L\nframes 1");
        var panel = Find("Plane").transform;
        Run("grab R KEY");
        Move("KEY", panel.position + new Vector3(0, 0, 0.4f));
        Run("frames 1");
        Near(new Vector3(0.4f, 0.4f * 18 / 32f, 0.4f * 18 / 32f), panel.localScale);
        Assert.Equal("CamMatScaleAct", MaterialOf("KEY").name);
        Run("drop R\nframes 1\nmove Plane 3 3 3\nframes 1");
        Near(new Vector3(3, 3, 3.4f), Find("KEY").transform.position);
        Near(new Vector3(0.4f, 0.4f * 18 / 32f, 0.4f * 18 / 32f), panel.localScale);
        Assert.Equal("CamMatScale", MaterialOf("KEY").name);
    }

    /// <summary>
    /// Entries list in file order under LoadIMG. The stick scrolls them, and marking one sets
    /// Item.State and its active material.
    /// </summary>
    [Fact]
    public void LoadIMGListsPicturesAndPutsUpTheMarkedOne()
    {
        WriteImage("IMG/wide.png", 40, 20, 255, 0, 0);
        WriteImage("IMG/tall.jpg", 10, 30, 0, 255, 0);
        Run("grab L LoadIMG\nframes 2");
        var entries = Host.Ordered().Where(o => o.name == "IMG").ToList();
        Assert.Equal(new[] { "/wide.png", "/tall.jpg" }, entries.Select(e => e.GetComponentInChildren<TextMesh>().text));
        Assert.All(entries, e => Assert.Equal("LoadIMG", e.transform.parent.name));
        Run("stick L 0 1\nframes 1\nstick L 0 0");
        Near(new Vector3(0, 2.2f, -1.5f), entries[1].transform.localPosition);

        Run("move R IMG#2\nframes 2");
        Assert.True(entries[1].GetComponent<Item>().State);
        Assert.Equal("IMGMatAct", MaterialOf("IMG#2").name);
        Run("press L A\nframes 1\npress L B\nframes 1");
        var quad = Find("Quad");
        var picture = (Texture2D)quad.GetComponent<Renderer>().material.mainTexture;
        Assert.Equal(10, picture.width);
        Assert.True(picture.GetPixel(5, 5).g > 0.9f);
        // The 10×30 picture gets a scale of (0.1, 0.3, 0.1), with height following the 3:1 aspect.
        // The key 0.2 along x doubles it to (0.2, 0.6, 0.6).
        Near(new Vector3(0.1f, 0.3f, 0.1f), quad.transform.localScale);
        Assert.Same(quad.transform, Find("KEY").GetComponent<LinkScale>().Target);
        Run("grab R KEY");
        Move("KEY", quad.transform.position + new Vector3(0.2f, 0, 0));
        Run("frames 1");
        Near(new Vector3(0.2f, 0.6f, 0.6f), quad.transform.localScale);
        Run("drop R");

        // Dropping the loader removes all entries.
        Run("drop L\nframes 1");
        Assert.DoesNotContain(Host.Ordered(), o => o.name == "IMG");
    }

    /// <summary>
    /// With nothing marked, pressing A and B loads nothing and throws nothing. The single entry
    /// still scrolls.
    /// </summary>
    [Fact]
    public void LoadIMGWithNothingMarkedIgnoresThePress()
    {
        WriteImage("IMG/wide.png", 4, 2, 255, 0, 0);
        Run("grab L LoadIMG\nframes 1\npress L A\npress L B\nframes 1\nstick L 0 1\nframes 1");
        Assert.DoesNotContain("Exception", Output.ToString());
        Near(new Vector3(0, 0.2f, -1.5f), Find("IMG").transform.localPosition);
        Assert.DoesNotContain(Host.Ordered(), o => o.name == "Quad");
    }

    /// <summary>
    /// The first press with nothing marked must not throw. Marking sky.jpg sets the skybox texture,
    /// and marking _Blank clears it to null.
    /// </summary>
    [Fact]
    public void LoadSKYSetsTheSkyboxAndBlankClearsIt()
    {
        WriteImage("SKY/_Blank.png", 1, 1, 0, 0, 0);
        WriteImage("SKY/sky.jpg", 8, 4, 0, 0, 255);
        var skybox = Host.Scene.Skybox;
        Run("grab L LoadSKY\nframes 1\npress L A\npress L B\nframes 1\nrelease L A\nrelease L B");
        Assert.DoesNotContain("Exception", Output.ToString());
        Run("move R SKY#2\nframes 1\npress L A\npress L B\nframes 1");
        Assert.Equal(8, skybox.GetTexture("_MainTex").width);
        Run("release L A\nrelease L B\nmove R SKY#1\nframes 2\npress L A\npress L B\nframes 1");
        Assert.Null(skybox.GetTexture("_MainTex"));
    }

    /// <summary>
    /// Delete needs both buttons: with A alone the key survives. It removes the KEY and its Plane
    /// and leaves a plain trigger sphere untouched.
    /// </summary>
    [Fact]
    public void DeleteRemovesATouchedKeyWithWhatItLinksOnly()
    {
        Run("grab L Cam\npress L A\npress L B\nframes 2\ndrop L\nrelease L A\nrelease L B");
        var plain = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        plain.AddComponent<Rigidbody>();
        plain.GetComponent<Collider>().isTrigger = true;
        Run("grab R Delete\nmove Delete KEY\nmove Sphere KEY\npress R A\nframes 2");
        Assert.NotNull(Find("KEY"));
        Run("press R B\nframes 2");
        Assert.DoesNotContain(Host.Ordered(), o => o.name == "KEY" || o.name == "Plane");
        Assert.True(plain);
    }

    /// <summary>
    /// Placing CtrlBG near CtrlBG_R gives a tint of r 0.25, g 1 and a 0.5. Scaling the player keeps
    /// it. Destroying the tool restores grey 0.5 in every channel.
    /// </summary>
    [Fact]
    public void CtrlBGTintsTheBackgroundAndPutsTheColourBackWhenDestroyed()
    {
        var skybox = Host.Scene.Skybox;
        Run("frames 1");
        Move("CtrlBG", Find("CtrlBG_R").transform.position + new Vector3(0, 0, 0.05f));
        Run("frames 1");
        var tint = skybox.GetColor("_Tint");
        Near(0.25f, tint.r);
        Near(1, tint.g);
        Near(0.5f, tint.a);
        Find("Player").transform.localScale = new Vector3(4, 4, 4);
        Run("frames 1");
        Near(0.25f, skybox.GetColor("_Tint").r);
        Object.Destroy(Find("CtrlBG"));
        Run("frames 1");
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), skybox.GetColor("_Tint"));
    }

    /// <summary>
    /// The colour handle at its B marker zeroes blue and keeps red at 1. The intensity handle at
    /// (0, 2, 1) gives an intensity of 1.5.
    /// </summary>
    [Fact]
    public void TheLightTakesItsColourAndIntensityFromItsTools()
    {
        var light = Find("Light").GetComponent<Light>();
        Run("frames 1\nmove CtrLightColor CtrLightColor_B\nmove LinkIntensity 0 2 1\nframes 1");
        Near(0, light.color.b);
        Near(1, light.color.r);
        Near(1.5f, light.intensity);
    }

    [Fact]
    public void ResetCtrlPosPutsTheToolsBackAndLetsGoOfMarkers()
    {
        Run("frames 1\ngrab L Cam\npress L A\npress L B\nframes 2\nrelease L A\nrelease L B\ngrab L KEY");
        var start = Find("Hide").transform.position;
        Run("grab R Hide\nmove R 3 3 3\nturn R 0 90 0\ndrop R\nmove Light 5 5 5\nturn Light 10 10 10\nframes 1");
        Find("Player").transform.position = new Vector3(1, 0, 0);
        // L A, L B and R A show the reset prompt, and R B then performs the reset.
        Run("press L A\npress L B\npress R A\nframes 1");
        Assert.True(Find("ResetText").activeSelf);
        Run("press R B\nframes 1");
        // Hide returns to its start plus the player's (1, 0, 0) move, with zero rotation. Light
        // returns to (1, 2.5, 1) and keeps its turned rotation. The held KEY is released.
        Near(start + new Vector3(1, 0, 0), Find("Hide").transform.position);
        Near(Vector3.zero, Find("Hide").transform.eulerAngles);
        Near(new Vector3(1, 2.5f, 1), Find("Light").transform.position);
        Near(new Vector3(10, 10, 10), Find("Light").transform.eulerAngles, 0.01f);
        Assert.Null(Find("KEY").transform.parent);
        Assert.False(Find("ResetText").activeSelf);
    }
}
