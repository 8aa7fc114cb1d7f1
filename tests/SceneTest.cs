/*
 * Gives every test a private scene. The constructor makes a temporary content folder with the
 * subfolders the scene reads from, points the working directory at that folder and the console at
 * the test's writer, and builds the scene into the host. Dispose undoes these steps in reverse.
 * Helpers send commands, find objects, compare values within a tolerance and write test images.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test builds the host's scene afresh in a temporary content folder and drives it with the host's commands.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string Content;
    readonly string previousDirectory = Directory.GetCurrentDirectory();
    readonly TextWriter previousOut = Console.Out;
    /// <summary>
    /// Collects everything written to the console during the test, so tests can search the printed
    /// text.
    /// </summary>
    protected readonly StringWriter Output = new StringWriter();

    protected SceneTest()
    {
        Content = Path.Combine(Path.GetTempPath(), "vrscene-" + Guid.NewGuid().ToString("N"));
        foreach (string dir in new[] { "VRM", "BVH", "GLB", "IMG", "SKY", "PNG", "Photo" })
        {
            Directory.CreateDirectory(Path.Combine(Content, dir));
        }
        // Relative paths used by tests, such as "Twitter" or "frame.png", resolve into this
        // folder.
        Directory.SetCurrentDirectory(Content);
        Console.SetOut(Output);
        Host.Scene = Scene.Build();
    }

    protected static void Run(string commands) => Host.Run(commands);

    protected static void Move(string who, Vector3 p) =>
        Host.Execute(string.Format(System.Globalization.CultureInfo.InvariantCulture, "move {0} {1} {2} {3}", who, p.x, p.y, p.z));

    protected static GameObject Find(string name) => Host.Find(name);

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + " but was " + actual);

    protected static void Near(float expected, float actual, float tolerance = 1e-3f) =>
        Assert.True(Math.Abs(expected - actual) < tolerance, "expected " + expected + " but was " + actual);

    /// <summary>Writes a plain image of one colour into the content folder, as PNG or JPG by its name.</summary>
    protected void WriteImage(string path, int width, int height, byte r, byte g, byte b)
    {
        // Three bytes per pixel in RGB order, so a 64 by 48 image needs 9216 bytes.
        var data = new byte[width * height * 3];
        for (int i = 0; i < data.Length; i += 3)
        {
            data[i] = r;
            data[i + 1] = g;
            data[i + 2] = b;
        }
        using (var stream = File.Create(Path.Combine(Content, path)))
        {
            var writer = new StbImageWriteSharp.ImageWriter();
            // Any name that does not end exactly in ".png", including ".PNG", is written as JPG at
            // quality 90.
            if (path.EndsWith(".png"))
            {
                writer.WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
            }
            else
            {
                writer.WriteJpg(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 90);
            }
        }
    }

    public void Dispose()
    {
        // The working directory is moved back before the folder is deleted, so the delete does not
        // target the current directory.
        Console.SetOut(previousOut);
        Directory.SetCurrentDirectory(previousDirectory);
        Directory.Delete(Content, true);
    }
}
