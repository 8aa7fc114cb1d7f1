// Stand-in for UniVRM's glTF importer (UniGLTF): reads a GLB file's JSON and BIN chunks and builds its default scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DepthFirstScheduler
{
    public struct Unit
    {
    }
}

namespace UniGLTF
{
    public class ImporterContext
    {
        protected JObject Json;
        protected byte[] Bin;
        protected readonly Dictionary<int, Transform> Nodes = new Dictionary<int, Transform>();
        protected readonly Dictionary<int, List<Renderer>> MeshRenderers = new Dictionary<int, List<Renderer>>();

        public GameObject Root { get; private set; }

        public void ParseGlb(byte[] bytes)
        {
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "glTF")
            {
                throw new FormatException("not a GLB file: no glTF header");
            }
            uint version = BitConverter.ToUInt32(bytes, 4);
            if (version != 2)
            {
                throw new FormatException("GLB version " + version + " is not 2");
            }
            int length = (int)BitConverter.ToUInt32(bytes, 8);
            if (length > bytes.Length)
            {
                throw new FormatException("GLB length " + length + " is past the end of the file");
            }
            for (int pos = 12; pos + 8 <= length;)
            {
                int chunkLength = (int)BitConverter.ToUInt32(bytes, pos);
                string type = Encoding.ASCII.GetString(bytes, pos + 4, 4);
                if (pos + 8 + chunkLength > length)
                {
                    throw new FormatException("GLB chunk " + type + " is past the end of the file");
                }
                if (type == "JSON")
                {
                    Json = JObject.Parse(Encoding.UTF8.GetString(bytes, pos + 8, chunkLength));
                }
                else if (type == "BIN\0")
                {
                    Bin = bytes.Skip(pos + 8).Take(chunkLength).ToArray();
                }
                pos += 8 + chunkLength;
            }
            if (Json == null)
            {
                throw new FormatException("GLB has no JSON chunk");
            }
        }

        /// <summary>Builds the scene at the start of the next frame, then calls back; an error goes to onError, or to the log.</summary>
        public void LoadAsync(Action<DepthFirstScheduler.Unit> onLoaded, Action<Exception> onError = null)
        {
            // UniGLTF spreads the load over its scheduler's steps; this stub does the whole build
            // in one callback on the next frame.
            Engine.NextFrame(() =>
            {
                try
                {
                    Load();
                }
                catch (Exception e) when (onError != null)
                {
                    onError(e);
                    return;
                }
                onLoaded(default(DepthFirstScheduler.Unit));
            });
        }

        void Load()
        {
            Root = new GameObject(RootName);
            int scene = (int?)Json["scene"] ?? 0;
            foreach (JToken node in Json["scenes"]?[scene]?["nodes"] ?? new JArray())
            {
                CreateNode((int)node, Root.transform);
            }
            if (Json["animations"] is JArray animations && animations.Count > 0)
            {
                // This stub adds an Animation with no clips, where UniGLTF builds clips from the
                // file's animations.
                Root.AddComponent<Animation>();
            }
            OnLoaded();
        }

        protected virtual string RootName => "GLB";

        protected virtual void OnLoaded()
        {
        }

        void CreateNode(int index, Transform parent)
        {
            var node = (JObject)Json["nodes"][index];
            var go = new GameObject((string)node["name"] ?? "node" + index);
            Transform t = go.transform;
            t.SetParent(parent, false);
            Nodes[index] = t;
            if (node["matrix"] is JArray m)
            {
                float[] v = m.Select(x => (float)x).ToArray();
                var sx = new Vector3(v[0], v[1], v[2]).magnitude;
                var sy = new Vector3(v[4], v[5], v[6]).magnitude;
                var sz = new Vector3(v[8], v[9], v[10]).magnitude;
                t.localPosition = ToUnity(new Vector3(v[12], v[13], v[14]));
                t.localRotation = ToUnity(Quaternion.FromMatrix(v[0] / sx, v[4] / sy, v[8] / sz, v[1] / sx, v[5] / sy, v[9] / sz, v[2] / sx, v[6] / sy, v[10] / sz));
                t.localScale = new Vector3(sx, sy, sz);
            }
            else
            {
                t.localPosition = ToUnity(Vec(node["translation"], Vector3.zero));
                var r = node["rotation"] as JArray;
                t.localRotation = r == null ? Quaternion.identity : ToUnity(new Quaternion((float)r[0], (float)r[1], (float)r[2], (float)r[3]));
                t.localScale = Vec(node["scale"], Vector3.one);
            }
            if (node["mesh"] != null)
            {
                int mesh = (int)node["mesh"];
                bool morphs = Json["meshes"]?[mesh]?["primitives"]?.Any(p => p["targets"] != null) ?? false;
                // UniGLTF builds each mesh, with its materials and textures, from the buffers;
                // this stub adds only an empty, disabled renderer per node with a mesh, so nothing
                // is drawn even after ShowMeshes.
                Renderer renderer = node["skin"] != null || morphs ? (Renderer)go.AddComponent<SkinnedMeshRenderer>() : go.AddComponent<MeshRenderer>();
                renderer.enabled = false;
                if (!MeshRenderers.TryGetValue(mesh, out var list))
                {
                    MeshRenderers[mesh] = list = new List<Renderer>();
                }
                list.Add(renderer);
            }
            foreach (JToken child in node["children"] ?? new JArray())
            {
                CreateNode((int)child, t);
            }
        }

        protected static Vector3 Vec(JToken token, Vector3 fallback) =>
            token is JArray a ? new Vector3((float)a[0], (float)a[1], (float)a[2]) :
            token is JObject o ? new Vector3((float)o["x"], (float)o["y"], (float)o["z"]) : fallback;

        // glTF is right-handed, Unity left-handed: the Z axis is turned around.
        protected static Vector3 ToUnity(Vector3 v) => new Vector3(v.x, v.y, -v.z);

        static Quaternion ToUnity(Quaternion q) => new Quaternion(-q.x, -q.y, q.z, q.w);

        /// <summary>The bytes of a buffer view of the BIN chunk.</summary>
        protected byte[] BufferView(int index)
        {
            JToken view = Json["bufferViews"][index];
            return Bin.Skip((int?)view["byteOffset"] ?? 0).Take((int)view["byteLength"]).ToArray();
        }

        public void ShowMeshes()
        {
            foreach (Renderer renderer in MeshRenderers.Values.SelectMany(r => r))
            {
                renderer.enabled = true;
            }
        }
    }
}
