/*
 * At startup, loads every .glb file in the GLB folder next to the data folder with UniGLTF and
 * puts each model under this object.
 */
using UnityEngine;
using System.IO;
using UniGLTF;

public class LoaderGLB : MonoBehaviour
{
    private void Start()
    {
        var path = Application.dataPath + "\\..\\GLB\\";
        var dir = System.IO.Directory.GetFiles(path, "*.glb");
        foreach (var s in dir)
        {
            ImportVRMAsync(s);
        }
    }

    private void ImportVRMAsync(string path)
    {
        var data = System.IO.File.ReadAllBytes(path);
        var context = new ImporterContext();
        context.ParseGlb(data);

        context.LoadAsync(_ => OnLoaded(context));
    }

    private void OnLoaded(ImporterContext context)
    {
        var go = context.Root;
        // With false the model keeps its local transform, so it sits relative to this object.
        go.transform.SetParent(this.transform, false);

        context.ShowMeshes();
    }
}
