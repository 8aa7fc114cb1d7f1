/*
 * Checks the scene's Twitter panel: signing in with a PIN printed to the console, starting already
 * signed in from a saved file, posting a camera photo through a key, refusing a key without a
 * photo, and the encryption helper itself. Saved credentials are a comma-separated line encrypted
 * with AESCryption and written to the file "Twitter" in the content folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using Xunit;

public class TwitterTests : SceneTest
{
    /// <summary>
    /// Reads the panel's status text. Its first value holds until a valid PIN is entered, and then
    /// it changes.
    /// </summary>
    static string State => Find("SendTwitterState").GetComponent<Text>().text;

    [Fact]
    public void SignInWithThePinSavesTheCredentialsEncrypted()
    {
        Run("frames 1");
        Assert.Equal("Twitter(未認可)", State);
        // The first PIN typed leaves the state unchanged and creates no file. The PIN that counts
        // is read from the console output below.
        Run("click SendTwitter OnClickAuthorization\nframes 1\ntype PIN 0000000\nclick SendTwitter OnClickOK\nframes 1");
        Assert.Equal("Twitter(未認可)", State);
        Assert.False(File.Exists("Twitter"));
        string pin = Regex.Match(Output.ToString(), @"PIN (\d+)").Groups[1].Value;
        Run("type PIN " + pin + "\nclick SendTwitter OnClickOK\nframes 1");
        Assert.Equal("Twitter(認可済)", State);
        string[] saved = AESCryption.Decrypt(File.ReadAllText("Twitter")).Split(',');
        // The trailing comma yields a fifth, empty field, just as "token,secret,42,someone,"
        // splits into five parts.
        Assert.Equal(5, saved.Length);
        // The token begins with the user id and a dash, and the name is "user" followed by that
        // id.
        Assert.StartsWith(saved[2] + "-", saved[0]);
        Assert.Equal("user" + saved[2], saved[3]);
        // The token and the secret are also kept in PlayerPrefs, each encrypted on its own.
        Assert.Equal(saved[0], AESCryption.Decrypt(UnityEngine.PlayerPrefs.GetString("TwitterUserToken")));
        Assert.Equal(saved[1], AESCryption.Decrypt(UnityEngine.PlayerPrefs.GetString("TwitterUserTokenSecret")));
    }

    [Fact]
    public void StartedWithTheSavedFileItIsSignedInAtOnce()
    {
        File.WriteAllText("Twitter", AESCryption.Encrypt("token,secret,42,someone,"));
        Run("frames 1");
        Assert.Equal("Twitter(認可済)", State);
    }

    [Fact]
    public void PostSendsThePhotoOfATouchedKeyAndRemovesIt()
    {
        // Without saved credentials, nothing is posted and the key stays.
        Run("grab L Cam\npress L A\npress L B\nframes 2\ndrop L\nrelease L A\nrelease L B\nframes 1\ntype Tweet hello world\ngrab R SendTwitter\nmove SendTwitter KEY\npress R A\npress R B\nframes 3");
        Assert.NotNull(Find("KEY"));
        Assert.DoesNotContain("posted", Output.ToString());

        File.WriteAllText("Twitter", AESCryption.Encrypt("token,secret,42,someone,"));
        // Rebuilding the scene after writing the file makes the new scene start signed in, as the
        // previous test shows.
        Host.Scene = Scene.Build();
        Run("grab L Cam\npress L A\npress L B\nframes 2\ndrop L\nrelease L A\nrelease L B\nframes 1\ntype Tweet hello world\ngrab R SendTwitter\nmove SendTwitter KEY\npress R A\npress R B\nframes 3");
        // Single expects the photo step to have left exactly one file in Photo.
        string photo = Path.GetFileName(Directory.GetFiles(Path.Combine(Content, "Photo")).Single());
        // The expected text is a regular expression, so the brackets are escaped and the output
        // must contain a CRLF line break.
        Assert.Matches("Twitter: posted by @someone: hello world\r\n#VRMお人形遊び https://shop.example/items/1099618 \\[media " + photo + ", \\d+ bytes\\]", Output.ToString());
        // After posting, both the key and the plane are removed.
        Assert.DoesNotContain(Host.Ordered(), o => o.name == "KEY" || o.name == "Plane");
    }

    [Fact]
    public void AKeyWithoutAPhotoIsNotPosted()
    {
        File.WriteAllText("Twitter", AESCryption.Encrypt("token,secret,42,someone,"));
        File.WriteAllBytes(Path.Combine(Content, "GLB", "chair.glb"), Models.Prop("Chair"));
        // The key here comes from a chair model loaded from GLB, not from a camera photo.
        Run("grab L LoadItem\nframes 1\nmove R Item\nframes 2\npress L A\npress L B\nframes 3\ndrop L\nrelease L A\nrelease L B\nframes 1");
        Run("grab R SendTwitter\nmove SendTwitter KEY\npress R A\npress R B\nframes 3");
        Assert.NotNull(Find("KEY"));
        Assert.DoesNotContain("posted", Output.ToString());
    }

    [Fact]
    public void AESCryptionGivesTheTextBackAndRefusesWhatIsNotBase64()
    {
        Assert.Equal("a,b,c,", AESCryption.Decrypt(AESCryption.Encrypt("a,b,c,")));
        Assert.Equal("a\nb\r\nc", AESCryption.Decrypt(AESCryption.Encrypt("a\nb\r\nc")));
        // Input that is not base64 must fail with FormatException instead of returning text.
        Assert.Throws<FormatException>(() => AESCryption.Decrypt("not base64!"));
    }
}
