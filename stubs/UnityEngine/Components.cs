// Stand-in for Unity's built-in components (UnityEngine): colliders, rigidbodies, renderers, materials, cameras, lights, audio and text.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 min;
        public Vector3 max;

        public Bounds(Vector3 center, Vector3 size)
        {
            min = center - size / 2;
            max = center + size / 2;
        }

        public bool Intersects(Bounds o) =>
            min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;

        internal static Bounds Around(Transform t, Vector3 center, Vector3 size)
        {
            var b = new Bounds { min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue, float.MinValue) };
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                Vector3 p = t.TransformPoint(center + Vector3.Scale(corner, size));
                b.min = Vector3.Min(b.min, p);
                b.max = Vector3.Max(b.max, p);
            }
            return b;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        public virtual Bounds bounds => Bounds.Around(transform, Vector3.zero, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds => Bounds.Around(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2);
            }
        }
    }

    public class MeshCollider : Collider
    {
        /// <summary>
        /// Size comes from the MeshFilter's primitive type, or a unit cube when there is none, not
        /// from a mesh as in Unity's MeshCollider.
        /// </summary>
        public override Bounds bounds => Bounds.Around(transform, Vector3.zero, GetComponent<MeshFilter>()?.Size ?? Vector3.one);
    }

    public class MeshFilter : Component
    {
        internal PrimitiveType primitive = PrimitiveType.Cube;

        internal Vector3 Size =>
            primitive == PrimitiveType.Plane ? new Vector3(10, 0, 10) :
            primitive == PrimitiveType.Quad ? new Vector3(1, 1, 0) :
            primitive == PrimitiveType.Capsule || primitive == PrimitiveType.Cylinder ? new Vector3(1, 2, 1) : Vector3.one;
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    /// <summary>
    /// Nothing here moves a body: velocity and gravity are stored but never applied, unlike Unity's
    /// physics step.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7;
        public float mass = 1;

        /// <summary>A torque in the body's own axes; its spin is capped at maxAngularVelocity.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            Vector3 change = transform.rotation * torque;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
            {
                change *= Time.fixedDeltaTime;
            }
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                // Force and Impulse torques are divided by mass here, where Unity divides by the
                // body's inertia tensor.
                change /= mass;
            }
            angularVelocity += change;
            if (angularVelocity.magnitude > maxAngularVelocity)
            {
                angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            }
        }
    }

    [RequireComponent(typeof(Rigidbody))]
    public class FixedJoint : Component
    {
        public Rigidbody connectedBody;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material assigned;
        private bool instanced;

        /// <summary>The first read after an assignment gives this renderer its own copy, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!instanced && assigned != null)
                {
                    assigned = new Material(assigned) { name = assigned.name + " (Instance)" };
                    instanced = true;
                }
                return assigned;
            }
            set
            {
                assigned = value;
                instanced = false;
            }
        }

        public Material sharedMaterial
        {
            get => assigned;
            set => material = value;
        }
    }

    public class MeshRenderer : Renderer
    {
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }

    public class Shader : Object
    {
        // Unity's built-in shaders that the scene's materials use.
        static readonly Dictionary<string, Shader> builtIn = new Dictionary<string, Shader>
        {
            ["Standard"] = new Shader { name = "Standard" },
            ["Unlit/Texture"] = new Shader { name = "Unlit/Texture" },
            ["Skybox/Panoramic"] = new Shader { name = "Skybox/Panoramic" },
        };
        static readonly List<string> propertyNames = new List<string>();

        Shader()
        {
        }

        /// <summary>
        /// Only the three names in builtIn are found and any other name gives null, while Unity
        /// also finds other shaders included in the build.
        /// </summary>
        public static Shader Find(string name) => builtIn.TryGetValue(name, out Shader s) ? s : null;

        public static int PropertyToID(string name)
        {
            if (!propertyNames.Contains(name))
            {
                propertyNames.Add(name);
            }
            return propertyNames.IndexOf(name);
        }

        internal static string NameOf(int id) => propertyNames[id];
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        T Get<T>(string key) => properties.TryGetValue(key, out object v) && v is T t ? t : default(T);

        public void SetColor(string key, Color value) => properties[key] = value;
        public Color GetColor(string key) => Get<Color>(key);
        public void SetTexture(string key, Texture value) => properties[key] = value;
        public Texture GetTexture(string key) => Get<Texture>(key);
        /// <summary>
        /// True only for keys set on this material. Unity answers from the shader's properties, and
        /// an unset property there reads as the shader's default rather than zero.
        /// </summary>
        public bool HasProperty(string key) => properties.ContainsKey(key);
        public void SetFloat(string key, float value) => properties[key] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOf(id), value);
        public float GetFloat(string key) => Get<float>(key);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));

        public Vector2 mainTextureOffset
        {
            get => Get<Vector2>("_MainTex_ST_Offset");
            set => properties["_MainTex_ST_Offset"] = value;
        }

        public Vector2 mainTextureScale
        {
            get => properties.TryGetValue("_MainTex_ST_Scale", out object v) ? (Vector2)v : new Vector2(1, 1);
            set => properties["_MainTex_ST_Scale"] = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects)
                {
                    var cam = go.GetComponent<Camera>();
                    if (go.tag == "MainCamera" && cam != null && cam.isActiveAndEnabled)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1;
    }

    public class AudioSource : Behaviour
    {
        public int playCount;

        /// <summary>
        /// Counts calls only; no sound is played.
        /// </summary>
        public void Play() => playCount++;
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }

    public class TextMesh : Component
    {
        public string text = "";
        public TextAnchor anchor;
        public TextAlignment alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public Color color = Color.white;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}
