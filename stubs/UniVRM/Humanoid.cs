// Stand-in for UniVRM's humanoid tools (UniHumanoid): a BVH reader that builds and plays the skeleton, and humanoid pose transfer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace UniHumanoid
{
    public class BvhImporterContext
    {
        class Joint
        {
            public Transform Transform;
            public string[] Channels = new string[0];
        }

        string[] tokens;
        int position;
        readonly List<Joint> joints = new List<Joint>();
        float[][] frames = new float[0][];
        float frameTime = 1 / 30f;

        public GameObject Root { get; private set; }

        // Joint names as BVH files commonly give them, beside the humanoid bones' own names.
        static readonly Dictionary<string, HumanBodyBones> Aliases = new Dictionary<string, HumanBodyBones>(StringComparer.OrdinalIgnoreCase)
        {
            ["Spine1"] = HumanBodyBones.Chest, ["Spine2"] = HumanBodyBones.UpperChest,
            ["LeftArm"] = HumanBodyBones.LeftUpperArm, ["LeftForeArm"] = HumanBodyBones.LeftLowerArm,
            ["RightArm"] = HumanBodyBones.RightUpperArm, ["RightForeArm"] = HumanBodyBones.RightLowerArm,
            ["LeftUpLeg"] = HumanBodyBones.LeftUpperLeg, ["LeftLeg"] = HumanBodyBones.LeftLowerLeg,
            ["RightUpLeg"] = HumanBodyBones.RightUpperLeg, ["RightLeg"] = HumanBodyBones.RightLowerLeg,
            ["LeftToeBase"] = HumanBodyBones.LeftToes, ["RightToeBase"] = HumanBodyBones.RightToes,
        };

        public void Parse(string path)
        {
            tokens = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            position = 0;
        }

        string Next() => position < tokens.Length ? tokens[position++] : throw new FormatException("BVH ends too early");

        float Number() => float.Parse(Next(), CultureInfo.InvariantCulture);

        void Expect(string word)
        {
            string token = Next();
            if (!string.Equals(token, word, StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("BVH: expected " + word + " but found " + token);
            }
        }

        // BVH is right-handed, with lengths in centimetres: the X axis is turned around and lengths become metres.
        const float Metres = 0.01f;

        static Vector3 ToUnity(Vector3 v) => new Vector3(-v.x, v.y, v.z) * Metres;

        public void Load()
        {
            Root = new GameObject("BVH");
            Expect("HIERARCHY");
            Expect("ROOT");
            ReadJoint(Root.transform);
            Expect("MOTION");
            Expect("Frames:");
            int count = (int)Number();
            Expect("Frame");
            Expect("Time:");
            frameTime = Number();
            int width = joints.Sum(j => j.Channels.Length);
            frames = Enumerable.Range(0, count).Select(_ => Enumerable.Range(0, width).Select(__ => Number()).ToArray()).ToArray();

            Root.AddComponent<SkinnedMeshRenderer>();
            var transfer = Root.AddComponent<HumanPoseTransfer>();
            foreach (Joint joint in joints)
            {
                string name = joint.Transform.name;
                if (Aliases.TryGetValue(name, out HumanBodyBones bone) || Enum.TryParse(name, true, out bone))
                {
                    transfer.Bones[bone] = joint.Transform;
                }
            }
            transfer.TakeRest();
            var animation = Root.AddComponent<Animation>();
            animation.Clip = t => Sample(frames.Length == 0 ? -1 : (int)(t / frameTime) % frames.Length);
            Sample(frames.Length == 0 ? -1 : 0);
            animation.Play();
        }

        void ReadJoint(Transform parent)
        {
            var joint = new Joint { Transform = new GameObject(Next()).transform };
            joint.Transform.SetParent(parent, false);
            joints.Add(joint);
            Expect("{");
            for (string token = Next(); token != "}"; token = Next())
            {
                switch (token.ToUpperInvariant())
                {
                    case "OFFSET":
                        joint.Transform.localPosition = ToUnity(new Vector3(Number(), Number(), Number()));
                        break;
                    case "CHANNELS":
                        joint.Channels = Enumerable.Range(0, (int)Number()).Select(_ => Next()).ToArray();
                        break;
                    case "JOINT":
                        ReadJoint(joint.Transform);
                        break;
                    case "END":
                        Expect("Site");
                        Expect("{");
                        Expect("OFFSET");
                        Number();
                        Number();
                        Number();
                        Expect("}");
                        break;
                    default:
                        throw new FormatException("BVH: unexpected " + token);
                }
            }
        }

        /// <summary>Puts one MOTION row on the skeleton.</summary>
        void Sample(int frame)
        {
            if (frame < 0)
            {
                return;
            }
            float[] row = frames[frame];
            int i = 0;
            foreach (Joint joint in joints)
            {
                Vector3 pos = joint.Transform.localPosition;
                Quaternion rot = Quaternion.identity;
                bool moved = false;
                foreach (string channel in joint.Channels)
                {
                    float v = row[i++];
                    switch (channel.ToLowerInvariant())
                    {
                        case "xposition": pos.x = -v * Metres; moved = true; break;
                        case "yposition": pos.y = v * Metres; moved = true; break;
                        case "zposition": pos.z = v * Metres; moved = true; break;
                        case "xrotation": rot *= Quaternion.AngleAxis(v, Vector3.right); break;
                        case "yrotation": rot *= Quaternion.AngleAxis(v, Vector3.up); break;
                        case "zrotation": rot *= Quaternion.AngleAxis(v, Vector3.forward); break;
                    }
                }
                if (moved)
                {
                    joint.Transform.localPosition = pos;
                }
                joint.Transform.localRotation = new Quaternion(rot.x, -rot.y, -rot.z, rot.w);
            }
        }
    }

    public class HumanPoseTransfer : MonoBehaviour
    {
        /// <summary>
        /// UniVRM's source types also include a pose clip; this stub has only None and another
        /// HumanPoseTransfer.
        /// </summary>
        public enum HumanPoseTransferSourceType
        {
            None,
            HumanPoseTransfer,
        }

        public HumanPoseTransfer Source;
        public HumanPoseTransferSourceType SourceType;

        internal Dictionary<HumanBodyBones, Transform> Bones = new Dictionary<HumanBodyBones, Transform>();
        Dictionary<HumanBodyBones, Quaternion> rest;
        Vector3 restHips;

        Quaternion Relative(Transform bone) => Quaternion.Inverse(transform.rotation) * bone.rotation;

        /// <summary>The bones' rotations in the model and the hips' local position as they stand now, taken as the rest pose.</summary>
        internal void TakeRest()
        {
            if (Bones.Count == 0 && GetComponent<Animator>() is Animator animator)
            {
                foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
                {
                    if (bone != HumanBodyBones.LastBone && animator.GetBoneTransform(bone) is Transform t)
                    {
                        Bones[bone] = t;
                    }
                }
            }
            rest = Bones.ToDictionary(p => p.Key, p => Relative(p.Value));
            restHips = Bones.TryGetValue(HumanBodyBones.Hips, out Transform hips) ? hips.localPosition : Vector3.zero;
        }

        void Start()
        {
            if (rest == null)
            {
                TakeRest();
            }
        }

        /// <summary>Each frame, puts the source's pose on this model: each bone turns from its rest as the source's does.</summary>
        void LateUpdate()
        {
            // UniVRM moves the pose through Unity's HumanPoseHandler and each model's Avatar; this
            // stub needs no Avatar and instead copies each bone's turn from its rest pose, and the
            // hips' shift, straight across bone by bone.
            if (SourceType != HumanPoseTransferSourceType.HumanPoseTransfer || Source == null || Source.rest == null)
            {
                return;
            }
            foreach (var pair in Bones)
            {
                if (Source.Bones.TryGetValue(pair.Key, out Transform from) && from != null)
                {
                    pair.Value.rotation = transform.rotation * Source.Relative(from) * Quaternion.Inverse(Source.rest[pair.Key]) * rest[pair.Key];
                }
            }
            if (Bones.TryGetValue(HumanBodyBones.Hips, out Transform hips) && Source.Bones.TryGetValue(HumanBodyBones.Hips, out Transform sourceHips))
            {
                hips.localPosition = restHips + (sourceHips.localPosition - Source.restHips);
            }
        }
    }
}
