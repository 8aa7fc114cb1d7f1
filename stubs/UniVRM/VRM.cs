// Stand-in for UniVRM's VRM importer and runtime components (VRM): the meta, the humanoid, blend shapes, first person and look-at.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace VRM
{
    public enum AllowedUser
    {
        OnlyAuthor,
        ExplicitlyLicensedPerson,
        Everyone,
    }

    public enum UssageLicense
    {
        Disallow,
        Allow,
    }

    public enum BlendShapePreset
    {
        Unknown, Neutral, A, I, U, E, O, Blink, Joy, Angry, Sorrow, Fun, LookUp, LookDown, LookLeft, LookRight, Blink_L, Blink_R,
    }

    /// <summary>
    /// UniVRM's meta object is a ScriptableObject with more fields, such as version and contact
    /// information; this stub derives straight from UnityEngine.Object.
    /// </summary>
    public class VRMMetaObject : UnityEngine.Object
    {
        public string Title;
        public string Author;
        public Texture2D Thumbnail;
        public AllowedUser AllowedUser;
        public UssageLicense ViolentUssage;
        public UssageLicense SexualUssage;
        public UssageLicense CommercialUssage;
        public string OtherLicenseUrl;
        public string LicenseName;
    }

    public class VRMMeta : MonoBehaviour
    {
        public VRMMetaObject Meta;
    }

    public class VRMImporterContext : UniGLTF.ImporterContext
    {
        public VRMMetaObject Meta { get; private set; }

        JToken Vrm => Json["extensions"]?["VRM"] ?? throw new FormatException("not a VRM file: no VRM extension");

        protected override string RootName => "VRM";

        static T Parse<T>(JToken token, T fallback) where T : struct =>
            Enum.TryParse((string)token ?? "", true, out T value) ? value : fallback;

        public VRMMetaObject ReadMeta(bool createThumbnail = false)
        {
            JToken meta = Vrm["meta"] ?? new JObject();
            var result = new VRMMetaObject
            {
                Title = (string)meta["title"],
                Author = (string)meta["author"],
                AllowedUser = Parse(meta["allowedUserName"], AllowedUser.OnlyAuthor),
                ViolentUssage = Parse(meta["violentUssageName"], UssageLicense.Disallow),
                SexualUssage = Parse(meta["sexualUssageName"], UssageLicense.Disallow),
                CommercialUssage = Parse(meta["commercialUssageName"], UssageLicense.Disallow),
                OtherLicenseUrl = (string)meta["otherLicenseUrl"],
                LicenseName = (string)meta["licenseName"],
            };
            result.name = result.Title;
            int texture = (int?)meta["texture"] ?? -1;
            if (createThumbnail && texture >= 0)
            {
                int image = (int)Json["textures"][texture]["source"];
                result.Thumbnail = new Texture2D(2, 2) { name = (string)Json["images"][image]["name"] ?? "thumbnail" };
                result.Thumbnail.LoadImage(BufferView((int)Json["images"][image]["bufferView"]));
            }
            return result;
        }

        protected override void OnLoaded()
        {
            Meta = ReadMeta(true);
            Root.AddComponent<VRMMeta>().Meta = Meta;

            var animator = Root.AddComponent<Animator>();
            foreach (JToken bone in Vrm["humanoid"]?["humanBones"] ?? new JArray())
            {
                if (Enum.TryParse((string)bone["bone"], true, out HumanBodyBones id) && Nodes.TryGetValue((int)bone["node"], out Transform t))
                {
                    animator.bones[id] = t;
                }
            }

            var proxy = Root.AddComponent<VRMBlendShapeProxy>();
            foreach (JToken group in Vrm["blendShapeMaster"]?["blendShapeGroups"] ?? new JArray())
            {
                var binds = new List<VRMBlendShapeProxy.Bind>();
                foreach (JToken bind in group["binds"] ?? new JArray())
                {
                    if (MeshRenderers.TryGetValue((int)bind["mesh"], out var renderers))
                    {
                        binds.AddRange(renderers.OfType<SkinnedMeshRenderer>().Select(r => new VRMBlendShapeProxy.Bind
                        {
                            Renderer = r,
                            Index = (int)bind["index"],
                            Weight = (float?)bind["weight"] ?? 100,
                        }));
                    }
                }
                // Groups are keyed here by preset alone, so custom groups, read as Unknown, share
                // one key and the last one read is kept; UniVRM tells custom groups apart by name.
                proxy.Groups[Parse(group["presetName"], BlendShapePreset.Unknown)] = binds;
            }

            JToken firstPerson = Vrm["firstPerson"];
            var fp = Root.AddComponent<VRMFirstPerson>();
            int fpBone = (int?)firstPerson?["firstPersonBone"] ?? -1;
            fp.FirstPersonBone = Nodes.TryGetValue(fpBone, out Transform head) ? head : animator.GetBoneTransform(HumanBodyBones.Head);
            fp.FirstPersonOffset = ToUnity(Vec(firstPerson?["firstPersonBoneOffset"], Vector3.zero));

            Root.AddComponent<VRMLookAtHead>();
        }
    }

    public class VRMBlendShapeProxy : MonoBehaviour
    {
        internal class Bind
        {
            public SkinnedMeshRenderer Renderer;
            public int Index;
            public float Weight;
        }

        internal Dictionary<BlendShapePreset, List<Bind>> Groups = new Dictionary<BlendShapePreset, List<Bind>>();

        /// <summary>Sets the group's binds on their meshes: each bind's weight times the value.</summary>
        public void SetValue(BlendShapePreset key, float value)
        {
            if (Groups.TryGetValue(key, out var binds))
            {
                foreach (Bind bind in binds)
                {
                    bind.Renderer.SetBlendShapeWeight(bind.Index, bind.Weight * value);
                }
            }
        }
    }

    public class VRMFirstPerson : MonoBehaviour
    {
        public Transform FirstPersonBone;
        public Vector3 FirstPersonOffset;
    }

    public class VRMLookAtHead : MonoBehaviour
    {
        public Transform Target;

        /// <summary>
        /// UniVRM's look-at head works out yaw and pitch and leaves turning the eyes to a separate
        /// applier with limits; this stub turns each eye bone straight at the target with no limit.
        /// </summary>
        void LateUpdate()
        {
            var animator = GetComponent<Animator>();
            if (Target == null || animator == null)
            {
                return;
            }
            foreach (HumanBodyBones id in new[] { HumanBodyBones.LeftEye, HumanBodyBones.RightEye })
            {
                Transform eye = animator.GetBoneTransform(id);
                if (eye != null)
                {
                    eye.rotation = Quaternion.LookRotation(Target.position - eye.position);
                }
            }
        }
    }
}
