/*
 * Builds glTF binary files in memory for the tests. Glb packs a JSON document and an optional
 * binary chunk into the container. Prop and Humanoid assemble the JSON. Humanoid adds nodes
 * through its local Add, which also links children and records humanoid bones. It adds one morph
 * target and one blend shape group per entry of Presets, and when given a thumbnail stores it as
 * the only buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>Small GLB and VRM files made in code: a few nodes, or a humanoid with a meta, blend shapes and a first-person bone.</summary>
public static class Models
{
    /// <summary>
    /// The layout is the "glTF" magic, version 2 and total length, followed by chunks. Each chunk
    /// is its length, a four-letter type, and data padded to a multiple of 4 bytes.
    /// </summary>
    public static byte[] Glb(JObject json, byte[] bin = null)
    {
        // The pad is (4 - length % 4) % 4 bytes. For example, 13 bytes get 3 and reach 16, while
        // 16 bytes get (4 - 0) % 4 = 0. JSON is padded with spaces and BIN with zeros.
        byte[] Pad(byte[] data, byte fill) => data.Concat(Enumerable.Repeat(fill, (4 - data.Length % 4) % 4)).ToArray();
        byte[] text = Pad(Encoding.UTF8.GetBytes(json.ToString()), 0x20);
        var chunks = new List<byte[]> { BitConverter.GetBytes(text.Length), Encoding.ASCII.GetBytes("JSON"), text };
        if (bin != null)
        {
            bin = Pad(bin, 0);
            chunks.AddRange(new[] { BitConverter.GetBytes(bin.Length), Encoding.ASCII.GetBytes("BIN\0"), bin });
        }
        byte[] body = chunks.SelectMany(c => c).ToArray();
        // The length field counts the 12-byte header as well as the chunks.
        return Encoding.ASCII.GetBytes("glTF").Concat(BitConverter.GetBytes(2)).Concat(BitConverter.GetBytes(12 + body.Length)).Concat(body).ToArray();
    }

    /// <summary>A stage or prop: a root node with a mesh child, and an animation when asked.</summary>
    public static byte[] Prop(string name, bool animated = false)
    {
        // The root node sits at (1, 2, 3). Its mesh child is turned by the quaternion (0,
        // 0.7071068, 0, 0.7071068), which is 90° about Y.
        var json = JObject.FromObject(new
        {
            asset = new { version = "2.0" },
            scene = 0,
            scenes = new[] { new { nodes = new[] { 0 } } },
            nodes = new object[]
            {
                new { name, translation = new[] { 1f, 2f, 3f }, children = new[] { 1 } },
                new { name = name + "Mesh", mesh = 0, rotation = new[] { 0f, 0.7071068f, 0f, 0.7071068f } },
            },
            meshes = new[] { new { primitives = new[] { new { attributes = new { POSITION = 0 } } } } },
        });
        if (animated)
        {
            // An animation with no channels or samplers, enough for the loader to attach one.
            json["animations"] = JArray.FromObject(new[] { new { channels = new object[0], samplers = new object[0] } });
        }
        return Glb(json);
    }

    static readonly string[] Fingers = { "Thumb", "Index", "Middle", "Ring", "Little" };
    static readonly string[] Joints = { "Proximal", "Intermediate", "Distal" };
    /// <summary>
    /// The order is the index of each morph target and of each blend shape group bind, and the
    /// tests read weights by that index.
    /// </summary>
    public static readonly string[] Presets = { "joy", "angry", "fun", "sorrow", "blink", "blink_r", "a", "i", "u", "e", "o" };

    /// <summary>
    /// A humanoid VRM: hips, spine, chest (unless left out), head with eyes, arms with hands and fingers, legs with
    /// feet; a body mesh with a morph target per blend shape preset; a meta with a thumbnail when one is given.
    /// </summary>
    public static byte[] Humanoid(string title, bool chest = true, byte[] thumbnail = null, string allowed = "Everyone",
        string violent = "Allow", string sexual = "Disallow", string commercial = "Allow")
    {
        var nodes = new JArray();
        var bones = new JArray();
        // Appends a node and, if parent is 0 or more, adds it to that parent's children, creating
        // the array on first use. It records the humanoid bone when bone is non-null and returns
        // the new node's index.
        int Add(string name, string bone, float x, float y, float z, int parent)
        {
            nodes.Add(new JObject { ["name"] = name, ["translation"] = new JArray(x, y, z) });
            int index = nodes.Count - 1;
            if (parent >= 0)
            {
                var p = (JObject)nodes[parent];
                p["children"] = p["children"] ?? new JArray();
                ((JArray)p["children"]).Add(index);
            }
            if (bone != null)
            {
                bones.Add(new JObject { ["bone"] = bone, ["node"] = index });
            }
            return index;
        }
        int hips = Add("Hips", "hips", 0, 1, 0, -1);
        int spine = Add("Spine", "spine", 0, 0.1f, 0, hips);
        // With chest false, Head and both upper arms hang from Spine, and no chest bone is listed.
        int upper = chest ? Add("Chest", "chest", 0, 0.2f, 0, spine) : spine;
        int head = Add("Head", "head", 0, 0.3f, 0, upper);
        Add("LeftEye", "leftEye", 0.03f, 0.05f, -0.05f, head);
        Add("RightEye", "rightEye", -0.03f, 0.05f, -0.05f, head);
        // sign mirrors the x offsets for the right side.
        foreach (var (side, sign) in new[] { ("Left", 1f), ("Right", -1f) })
        {
            string lower = side.ToLowerInvariant();
            int arm = Add(side + "UpperArm", lower + "UpperArm", 0.15f * sign, 0.25f, 0, upper);
            int elbow = Add(side + "LowerArm", lower + "LowerArm", 0.25f * sign, 0, 0, arm);
            int hand = Add(side + "Hand", lower + "Hand", 0.25f * sign, 0, 0, elbow);
            // Each finger is a chain of three joints, each a child of the previous one, 0.03
            // further along x.
            foreach (string finger in Fingers)
            {
                int parent = hand;
                foreach (string joint in Joints)
                {
                    parent = Add(side + finger + joint, lower + finger + joint, 0.03f * sign, 0, 0, parent);
                }
            }
            int leg = Add(side + "UpperLeg", lower + "UpperLeg", 0.1f * sign, -0.05f, 0, hips);
            int knee = Add(side + "LowerLeg", lower + "LowerLeg", 0, -0.45f, 0, leg);
            Add(side + "Foot", lower + "Foot", 0, -0.45f, 0, knee);
        }
        // Body is added last, so nodes.Count - 1 below refers to it, and the scene lists Hips and
        // Body as its roots.
        nodes.Add(new JObject { ["name"] = "Body", ["mesh"] = 0, ["skin"] = 0 });
        var meta = new JObject
        {
            ["title"] = title, ["author"] = "Author of " + title, ["allowedUserName"] = allowed,
            ["violentUssageName"] = violent, ["sexualUssageName"] = sexual, ["commercialUssageName"] = commercial,
            ["otherLicenseUrl"] = "https://example.com/" + title,
        };
        var json = new JObject
        {
            ["asset"] = new JObject { ["version"] = "2.0" },
            ["scene"] = 0,
            ["scenes"] = new JArray(new JObject { ["nodes"] = new JArray(hips, nodes.Count - 1) }),
            ["nodes"] = nodes,
            ["meshes"] = new JArray(new JObject { ["primitives"] = new JArray(new JObject { ["targets"] = new JArray(Presets.Select(p => new JObject())) }) }),
            ["skins"] = new JArray(new JObject { ["joints"] = new JArray(hips) }),
            ["extensions"] = new JObject
            {
                ["VRM"] = new JObject
                {
                    ["meta"] = meta,
                    ["humanoid"] = new JObject { ["humanBones"] = bones },
                    ["blendShapeMaster"] = new JObject
                    {
                        ["blendShapeGroups"] = new JArray(Presets.Select((p, i) => new JObject
                        {
                            ["name"] = p, ["presetName"] = p,
                            ["binds"] = new JArray(new JObject { ["mesh"] = 0, ["index"] = i, ["weight"] = 100 }),
                        })),
                    },
                    ["firstPerson"] = new JObject { ["firstPersonBone"] = head, ["firstPersonBoneOffset"] = new JObject { ["x"] = 0, ["y"] = 0.06f, ["z"] = -0.03f } },
                },
            },
        };
        // Without a thumbnail the meta has no texture, and no image or buffer is written.
        if (thumbnail == null)
        {
            return Glb(json);
        }
        // The meta points at texture 0, which points at image 0, whose buffer view covers the
        // whole thumbnail in buffer 0.
        meta["texture"] = 0;
        json["textures"] = new JArray(new JObject { ["source"] = 0 });
        json["images"] = new JArray(new JObject { ["name"] = "thumbnail", ["bufferView"] = 0, ["mimeType"] = "image/png" });
        json["bufferViews"] = new JArray(new JObject { ["buffer"] = 0, ["byteOffset"] = 0, ["byteLength"] = thumbnail.Length });
        json["buffers"] = new JArray(new JObject { ["byteLength"] = thumbnail.Length });
        return Glb(json, thumbnail);
    }
}
