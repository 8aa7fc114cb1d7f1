/*
 * Tests for switching the model source between Local and the hub, the code-based sign-in, and
 * loading from the hub. Hub files are written under Content/VRoidHub and listed through the
 * LoadVRM_Local tool once Load.text names the hub. The state label's text and colour report
 * whether sign-in succeeded.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HubTests : SceneTest
{
    /// <summary>
    /// Holding A and B for three frames flips the source to the hub. Releasing B and pressing it
    /// again flips it back to Local, while the label still reads unauthorised in grey.
    /// </summary>
    [Fact]
    public void SelectLoadFlipsTheSourceOnceAHoldAndSignsInWithACode()
    {
        var state = Find("SelectLoadState").GetComponent<Text>();
        Run("frames 1\ngrab L SelectLoad\npress L A\npress L B\nframes 3");
        Assert.Equal("VRoidHub", Host.Scene.Load.text);
        Run("release L B\nframes 1\npress L B\nframes 1");
        Assert.Equal("Local", Host.Scene.Load.text);
        Assert.Equal("VRoidHub(未認可)", state.text);
        Assert.Equal(new Color(0.7f, 0.7f, 0.7f), state.color);

        // Pressing OK with no code typed must leave the state unauthorised.
        Run("click SelectLoad OnClickAuthorization\nclick SelectLoad OnClickOK\nframes 1");
        Assert.Equal("VRoidHub(未認可)", state.text);
        // Any typed code is accepted. The label turns bluish and the BrowserAuthorize object is
        // removed.
        Run("type Code 1234 abcd\nclick SelectLoad OnClickOK\nframes 1");
        Assert.Equal("VRoidHub(認可済)", state.text);
        Assert.Equal(new Color(0.7f, 0.7f, 1f), state.color);
        Assert.DoesNotContain(Host.Ordered(), o => o.name == "BrowserAuthorize");
    }

    [Fact]
    public void LoadVRMFromTheHubListsHeartedModelsAndFillsTheHubLicencePanel()
    {
        Directory.CreateDirectory(Path.Combine(Content, "VRoidHub"));
        File.WriteAllBytes(Path.Combine(Content, "VRoidHub", "m1.vrm"), Models.Humanoid("Carol", violent: "Disallow"));
        Host.Scene.Load.text = "VRoidHub";
        // Signs in first, because a signed-out list stays empty, as the last test shows.
        Run("frames 1\nclick SelectLoad OnClickAuthorization\ntype Code x\nclick SelectLoad OnClickOK\ngrab L LoadVRM_Local\nframes 2");
        // Hub entries read author, slash, title.
        Assert.Equal("Author of Carol / Carol", Find("Cube").GetComponentInChildren<TextMesh>().text);
        var status = Find("LoadVRM_LocalText").GetComponent<TextMesh>();
        Run("move R Cube\nframes 2\npress L A\npress L B\nframes 2");
        // The label shows load progress as a percentage, 50% and then 100%, one frame apart,
        // before the panel opens.
        Assert.Equal("50%", status.text);
        Run("frames 1");
        Assert.Equal("100%", status.text);
        Run("frames 1");
        Assert.True(Find("License_Local").activeSelf);
        Assert.True(Find("VRoid").activeSelf);
        string text = Find("VRoidText").GetComponent<TextMesh>().text;
        // The hub licence text separates lines with \r\n.
        Assert.Contains("アバター : Everyone\r\n暴力表現 : Disallow\r\n", text);
        Assert.Contains("クレジット表記 : Author of Carol", text);
        Assert.Equal("Carolの人格に関する許諾範囲", Find("TitleText").GetComponent<TextMesh>().text);
    }

    /// <summary>
    /// Without a code the listing fails. The logged message is the only sign of it, and no entries
    /// appear.
    /// </summary>
    [Fact]
    public void SignedOutTheHubListStaysEmptyAndTheErrorIsLogged()
    {
        Directory.CreateDirectory(Path.Combine(Content, "VRoidHub"));
        File.WriteAllBytes(Path.Combine(Content, "VRoidHub", "m1.vrm"), Models.Humanoid("Carol"));
        Host.Scene.Load.text = "VRoidHub";
        Run("frames 1\ngrab L LoadVRM_Local\nframes 3");
        Assert.Contains("通信エラーなどのエラーが発生した時の処理", Output.ToString());
        Assert.DoesNotContain(Host.Ordered(), o => o.name == "Cube");
    }
}
