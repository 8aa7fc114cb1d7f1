/*
 * At startup, turns every .png in the PNG folder next to the data folder into a floating,
 * grabbable square quad. Each quad is paired by SetController with a sphere handle whose LinkScale
 * targets it. ReadPng reads the image size from the file header before decoding.
 */
using UnityEngine;
using System.IO;
using UniGLTF;

public class LoaderPng : MonoBehaviour
{
    [SerializeField] Material MatImg;

    [SerializeField] Material Mat;
    [SerializeField] Material MatAct;

    void Start()
    {
        var path = Application.dataPath + "\\..\\PNG\\";
        var dir = System.IO.Directory.GetFiles(path, "*.png");
        foreach (var s in dir)
        {
            Texture2D tex = ReadPng(s);
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.transform.position = new Vector3(0, 0.5f, 0);
            // Turned 90° about x to lie flat; every quad uses this same spot and is 0.1 square
            // whatever the image's aspect.
            go.transform.eulerAngles = new Vector3(90, 0, 0);
            go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            go.GetComponent<Renderer>().material = MatImg;
            go.GetComponent<Renderer>().material.SetTexture("_MainTex", tex);
            Destroy(go.GetComponent<MeshCollider>());
            go.AddComponent<BoxCollider>();
            go.GetComponent<BoxCollider>().isTrigger = true;
            var throwable = go.AddComponent<Valve.VR.InteractionSystem.Throwable>();
            throwable.releaseVelocityStyle = Valve.VR.InteractionSystem.ReleaseStyle.NoChange;
            go.GetComponent<Rigidbody>().useGravity = false;

            SetController(go);
        }
    }

    private void SetController(GameObject go)
    {
        var cont = GameObject.CreatePrimitive(PrimitiveType.Sphere);

        cont.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        // The handle starts 0.1 units below the quads.
        cont.transform.position = new Vector3(0, 0.4f, 0);
        cont.layer = LayerMask.NameToLayer("Marker");
        var throwable = cont.AddComponent<Valve.VR.InteractionSystem.Throwable>();
        throwable.releaseVelocityStyle = Valve.VR.InteractionSystem.ReleaseStyle.NoChange;
        cont.GetComponent<Rigidbody>().useGravity = false;
        cont.GetComponent<SphereCollider>().isTrigger = true;
        LinkScale link = cont.AddComponent<LinkScale>();
        link.Target = go.transform;
        link.Mat = Mat;
        link.MatAct = MatAct;

        // The clone keeps the template's components and position; the template is destroyed at the
        // end of the frame.
        var clone = Instantiate(cont);
        Destroy(cont);
    }

    private Texture2D ReadPng(string path)
    {
        var b = ReadPngFile(path);
        // Width and height are the big-endian 32-bit values at bytes 16–23, in the PNG IHDR chunk
        // after the 8-byte signature and the chunk's length and type. E.g. bytes 00 00 07 80 give
        // ((0·256+0)·256+7)·256+128 = 1920.
        int pos = 16;
        int width = 0;
        for (int i = 0; i < 4; ++i)
        {
            width = width * 256 + b[pos++];
        }
        int height = 0;
        for (int i = 0; i < 4; ++i)
        {
            height = height * 256 + b[pos++];
        }
        var tex = new Texture2D(width, height);
        // LoadImage then replaces the texture's contents and size with the decoded image.
        tex.LoadImage(b);
        return tex;
    }

    //バイト配列を返す
    private byte[] ReadPngFile(string path)
    {
        FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader bin = new BinaryReader(fileStream);
        byte[] values = bin.ReadBytes((int)bin.BaseStream.Length);
        bin.Close();
        return values;
    }

    private Texture ReadTexture(string path, int width, int height)
    {
        var b = ReadPngFile(path);

        // 幅、高さを決めてインスタンスを生成
        var tex = new Texture2D(width, height);

        // バイト配列からテクスチャを生成
        tex.LoadImage(b);

        return tex;

    }
}
