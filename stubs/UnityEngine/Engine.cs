// Stand-in for Unity's player loop (UnityEngine): lifecycle messages, frames, destroys, coroutines, trigger messages, Time, Application, Debug and LayerMask.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the scene host drives: an empty scene, one frame at a time.</summary>
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Action> nextFrame = new List<Action>();
        static HashSet<KeyValuePair<Collider, Collider>> contacts = new HashSet<KeyValuePair<Collider, Collider>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        public static bool QuitRequested { get; internal set; }

        public static IEnumerable<GameObject> Objects => objects.ToList();

        public static void Reset()
        {
            objects.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            nextFrame.Clear();
            contacts.Clear();
            QuitRequested = false;
            Time.time = 0;
            Time.frameCount = 0;
            RenderTexture.active = null;
            Input.Reset();
        }

        internal static void Register(GameObject go) => objects.Add(go);

        /// <summary>Work that finishes at the start of the next frame, as a loader's asynchronous steps do.</summary>
        internal static void NextFrame(Action action) => nextFrame.Add(action);

        public static void Frame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            List<Action> due = nextFrame.ToList();
            nextFrame.Clear();
            foreach (Action action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            foreach (Component c in Live())
            {
                if (!c.started && Running(c))
                {
                    c.started = true;
                    Send(c, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, right after Start, where Unity runs it
            // zero or more times depending on elapsed time.
            Phase("FixedUpdate");
            Triggers();
            Phase("Update");
            foreach (Coroutine co in coroutines.ToList())
            {
                // A coroutine pauses while its owner is disabled or inactive and resumes later.
                // Unity keeps running it when only the behaviour is disabled and stops it when the
                // GameObject is deactivated.
                if (co.owner.isActiveAndEnabled)
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(co => co.done || co.owner == null);
            Phase("LateUpdate");
            foreach (var pair in pendingDestroys.Where(p => p.Value <= Time.time + 1e-4f).ToList())
            {
                pendingDestroys.Remove(pair);
                DestroyNow(pair.Key);
            }
        }

        static List<Component> Live() => objects.SelectMany(o => o.components).ToList();

        static bool Running(Component c) => !c.destroyed && c.awoken && (c is Behaviour b ? b.isActiveAndEnabled : c.gameObject.activeInHierarchy);

        static void Phase(string message)
        {
            foreach (Component c in Live())
            {
                if (c.started && Running(c))
                {
                    Send(c, message);
                }
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            if (!methods.TryGetValue(type, out var table))
            {
                methods[type] = table = new Dictionary<string, MethodInfo>();
            }
            if (!table.TryGetValue(name, out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                }
                table[name] = m;
            }
            return m;
        }

        internal static void Send(Component c, string message, object arg = null)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.isActiveAndEnabled)
            {
                Send(c, "OnEnable");
            }
        }

        internal static void EnabledChanged(Behaviour b, bool was)
        {
            if (!b.gameObject.activeInHierarchy || was == b.isActiveAndEnabled)
            {
                return;
            }
            if (!b.awoken)
            {
                Wake(b);
            }
            else
            {
                Send(b, b.enabledValue ? "OnEnable" : "OnDisable");
            }
        }

        static IEnumerable<GameObject> Tree(GameObject go) =>
            new[] { go }.Concat(go.transform.children.SelectMany(t => Tree(t.gameObject)));

        internal static void ChangeActive(GameObject go, Action change)
        {
            var tree = Tree(go).Select(o => new KeyValuePair<GameObject, bool>(o, o.activeInHierarchy)).ToList();
            change();
            foreach (var pair in tree)
            {
                bool now = pair.Key.activeInHierarchy;
                if (now == pair.Value)
                {
                    continue;
                }
                foreach (Component c in pair.Key.components.ToList())
                {
                    if (now)
                    {
                        Wake(c);
                    }
                    else if (c.awoken && c is Behaviour b && b.enabledValue)
                    {
                        Send(c, "OnDisable");
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float due) => pendingDestroys.Add(new KeyValuePair<Object, float>(obj, due));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.Skip(1).ToList())
                {
                    DestroyNow(c);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    return;
                }
                if (c.awoken)
                {
                    if (c is Behaviour b && b.isActiveAndEnabled)
                    {
                        Send(c, "OnDisable");
                    }
                    Send(c, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            copy.name = original.name + "(Clone)";
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            ChangeActive(copy, () => copy.activeSelfValue = original.activeSelf);
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, activeSelfValue = false };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.activeSelfValue = child.gameObject.activeSelf;
                cc.transform.parentTransform = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            bool engineType = src.GetType().Assembly == typeof(Engine).Assembly;
            for (Type t = src.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false);
                    if (engineType ? !f.IsNotSerialized : serialized)
                    {
                        f.SetValue(dst, Remap(f.GetValue(src), map));
                    }
                }
            }
            if (src is Behaviour b)
            {
                ((Behaviour)dst).enabledValue = b.enabledValue;
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && !ReferenceEquals(o, null) && map.TryGetValue(o, out Object mapped))
            {
                return mapped;
            }
            // Generic dictionaries are copied with remapped values, though Unity's serializer
            // skips dictionary fields, so a clone here keeps entries a Unity clone would lose.
            if (value is IDictionary dict && value.GetType().IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry entry in dict)
                {
                    copy[entry.Key] = Remap(entry.Value, map);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done)
            {
                coroutines.Add(co);
            }
            return co;
        }

        static void Step(Coroutine co)
        {
            try
            {
                while (co.stack.Count > 0)
                {
                    IEnumerator top = co.stack.Peek();
                    if (!top.MoveNext())
                    {
                        co.stack.Pop();
                    }
                    else if (top.Current is IEnumerator nested)
                    {
                        co.stack.Push(nested);
                    }
                    else
                    {
                        // Only IEnumerator values nest; any other yielded value resumes on the
                        // next frame, where Unity would hold special yield values until their
                        // condition is met.
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            co.done = true;
        }

        static void Triggers()
        {
            var colliders = Live().OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // Overlap is tested on world axis-aligned bounds, so rotated or round
                    // colliders can touch here where Unity's exact shapes would not.
                    if ((a.isTrigger || b.isTrigger) && (ra != null || rb != null) && ra != rb && a.bounds.Intersects(b.bounds))
                    {
                        now.Add(new KeyValuePair<Collider, Collider>(a, b));
                    }
                }
            }
            foreach (var pair in now)
            {
                TriggerMessage(pair, contacts.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach (var pair in contacts.Where(p => !now.Contains(p) && p.Key && p.Value).ToList())
            {
                TriggerMessage(pair, "OnTriggerExit");
            }
            contacts = now;
        }

        static void TriggerMessage(KeyValuePair<Collider, Collider> pair, string message)
        {
            foreach (Component c in pair.Key.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Send(c, message, pair.Value);
            }
            foreach (Component c in pair.Value.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                Send(c, message, pair.Key);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 1/90 second, so time advances the same amount each frame however long Frame
        /// takes; Unity measures the real frame time.
        /// </summary>
        public static float deltaTime => 1f / 90f;
        public static float fixedDeltaTime => deltaTime;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// The Data folder under the working directory, not the player or project data folder Unity
        /// gives.
        /// </summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Data");

        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
        public static void LogException(Exception e) => Console.WriteLine(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
    }

    public struct LayerMask
    {
        static string[] names;

        // The layer names come from the project's ProjectSettings/TagManager.asset, copied beside this assembly.
        static string[] Names()
        {
            if (names == null)
            {
                string dir = Path.GetDirectoryName(new Uri(typeof(LayerMask).Assembly.CodeBase).LocalPath);
                string[] lines = File.ReadAllLines(Path.Combine(dir, "ProjectSettings", "TagManager.asset"));
                int start = Array.FindIndex(lines, l => l.Trim() == "layers:") + 1;
                names = lines.Skip(start).TakeWhile(l => l.StartsWith("  - ")).Select(l => l.Substring(4).Trim()).ToArray();
            }
            return names;
        }

        public static int NameToLayer(string layerName) => Array.IndexOf(Names(), layerName);
    }
}
