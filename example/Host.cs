using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

/// <summary>
/// The scene host: does Unity's part and the user's. Reads the user's actions, one a line, and runs the frames.
/// </summary>
public static class Host
{
    public static Scene Scene;

    public static void Main()
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        Scene = Scene.Build();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    /// <summary>Runs each line of the text as a command.</summary>
    public static void Run(string commands)
    {
        foreach (string line in commands.Split('\n'))
        {
            if (Engine.QuitRequested)
            {
                return;
            }
            Execute(line);
        }
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static SteamVR_Input_Sources Source(string hand) =>
        hand == "L" ? SteamVR_Input_Sources.LeftHand : hand == "R" ? SteamVR_Input_Sources.RightHand : throw new ArgumentException("no hand " + hand);

    static Hand HandOf(string hand) => (hand == "L" ? Scene.HandL : Scene.HandR).GetComponent<Hand>();

    /// <summary>Every object, roots in creation order, each followed by its children.</summary>
    public static List<GameObject> Ordered()
    {
        var list = new List<GameObject>();
        void Walk(Transform t)
        {
            list.Add(t.gameObject);
            foreach (Transform child in t)
            {
                Walk(child);
            }
        }
        foreach (var root in Engine.Objects.Where(o => o.transform.parent == null))
        {
            Walk(root.transform);
        }
        return list;
    }

    /// <summary>NAME, or NAME#k for the k-th object of that name; L, R and head are the hands and the head.</summary>
    public static GameObject Find(string who)
    {
        if (who == "L" || who == "R")
        {
            return HandOf(who).gameObject;
        }
        if (who == "head")
        {
            return Scene.Head;
        }
        string[] parts = who.Split('#');
        int index = parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0;
        var found = Ordered().Where(o => o.name == parts[0]).ToList();
        if (index >= found.Count)
        {
            throw new ArgumentException("no object " + who);
        }
        return found[index];
    }

    public static void Execute(string line)
    {
        int hash = line.IndexOf(" #", StringComparison.Ordinal);
        line = (line.StartsWith("#") ? "" : hash >= 0 ? line.Substring(0, hash) : line).Trim();
        if (line.Length == 0)
        {
            return;
        }
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (w[0])
            {
                case "grab":
                    HandOf(w[1]).AttachObject(Find(w[2]));
                    break;
                case "drop":
                    foreach (var held in Engine.Objects.Select(o => o.GetComponent<Interactable>()).Where(i => i != null && i.attachedToHand == HandOf(w[1])))
                    {
                        HandOf(w[1]).DetachObject(held.gameObject);
                    }
                    break;
                case "press":
                case "release":
                    (w[2] == "A" ? Scene.GrabActionA : Scene.GrabActionB).SetState(Source(w[1]), w[0] == "press");
                    break;
                case "stick":
                    Scene.Joystick.SetAxis(Source(w[1]), new Vector2(F(w[2]), F(w[3])));
                    break;
                case "move":
                    Find(w[1]).transform.position = w.Length == 3 ? Find(w[2]).transform.position : new Vector3(F(w[2]), F(w[3]), F(w[4]));
                    break;
                case "turn":
                    Find(w[1]).transform.eulerAngles = new Vector3(F(w[2]), F(w[3]), F(w[4]));
                    break;
                case "key":
                case "unkey":
                    UnityEngine.Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), w[0] == "key");
                    break;
                case "type":
                    var field = Find(w[1]).GetComponent<UnityEngine.UI.InputField>() ?? throw new ArgumentException(w[1] + " is no input field");
                    field.text = line.Substring(line.IndexOf(w[1], 4, StringComparison.Ordinal) + w[1].Length).Trim();
                    break;
                case "click":
                    Click(Find(w[1]), w[2]);
                    break;
                case "activate":
                    Engine.Objects.First(o => o.name == w[1] && !o.activeSelf).SetActive(true);
                    break;
                case "frames":
                    for (int i = int.Parse(w[1]); i > 0 && !Engine.QuitRequested; i--)
                    {
                        Engine.Frame();
                    }
                    break;
                case "show":
                    Show(w.Length > 1 ? w[1] : null);
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is IndexOutOfRangeException || e is FormatException)
        {
            Console.WriteLine("error: " + line + ": " + e.Message);
        }
    }

    static void Click(GameObject go, string method)
    {
        foreach (var script in go.GetComponents<MonoBehaviour>())
        {
            var m = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            if (m != null)
            {
                try
                {
                    m.Invoke(script, null);
                }
                catch (TargetInvocationException e)
                {
                    UnityEngine.Debug.LogException(e.InnerException);
                }
                return;
            }
        }
        throw new ArgumentException(go.name + " has no public " + method);
    }

    static void Show(string name)
    {
        var all = Ordered();
        foreach (var go in name == null ? all : name.Contains("#") ? new List<GameObject> { Find(name) } : all.Where(o => o.name == name).ToList())
        {
            int depth = 0;
            for (var t = go.transform.parent; t != null; t = t.parent)
            {
                depth++;
            }
            string pad = name == null ? new string(' ', depth * 2) : "";
            var t0 = go.transform;
            Console.WriteLine("{0}{1} active={2} layer={3} parent={4} pos={5} rot={6} scale={7}", pad, go.name, go.activeInHierarchy, go.layer,
                t0.parent == null ? "-" : t0.parent.name, t0.position, t0.eulerAngles, t0.localScale);
            foreach (var c in go.GetComponents<Component>().Where(c => !(c is Transform)))
            {
                Console.WriteLine("{0}  {1}{2}", pad, c.GetType().Name, Describe(c));
            }
        }
    }

    static bool Simple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color);

    static string Describe(Component c)
    {
        var parts = new List<string>();
        if (c is Behaviour b)
        {
            parts.Add("enabled=" + b.enabled);
        }
        for (var t = c.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                {
                    Field(parts, f.Name, f.FieldType, f.GetValue(c));
                }
            }
        }
        if (c is Renderer r && r.sharedMaterial != null)
        {
            parts.Add("material=" + Format(r.sharedMaterial));
        }
        if (c is SkinnedMeshRenderer skin)
        {
            parts.AddRange(skin.weights.Select(w => "blendShape" + w.Key + "=" + Format(w.Value)));
        }
        if (c is Interactable i && i.attachedToHand != null)
        {
            parts.Add("attachedToHand=" + i.attachedToHand.name);
        }
        return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
    }

    /// <summary>A simple value, a material with the properties set on it, or a nested settings object's fields (Unity's serializable classes), with Transforms by name.</summary>
    static void Field(List<string> parts, string name, Type type, object value)
    {
        if (Simple(type))
        {
            parts.Add(name + "=" + Format(value));
        }
        else if (value is Material m)
        {
            parts.Add(name + "=" + Format(m));
        }
        else if (value != null && type.IsClass && type.IsSerializable && type != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type))
        {
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.FieldType == typeof(Transform))
                {
                    var t = (Transform)f.GetValue(value);
                    parts.Add(name + "." + f.Name + "=" + (t == null ? "-" : t.name));
                }
                else
                {
                    Field(parts, name + "." + f.Name, f.FieldType, f.GetValue(value));
                }
            }
        }
    }

    static string Format(object v) =>
        v is float f ? f.ToString("0.###", CultureInfo.InvariantCulture) : v is string s ? "\"" + s + "\"" :
        v is Texture t ? t.width + "x" + t.height :
        v is Material m ? m.name + "(" + string.Join(" ", m.properties.Select(p => p.Key + "=" + Format(p.Value))) + ")" :
        Convert.ToString(v, CultureInfo.InvariantCulture);
}
