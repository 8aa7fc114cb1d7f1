// Stand-in for Unity's keyboard input (UnityEngine): the keys that the scene host holds down.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Space = 32,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        /// <summary>
        /// Unity's Input has no setter; here GetKey is true only between SetKey(key, true) and
        /// SetKey(key, false) or Reset.
        /// </summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                held.Add(key);
            }
            else
            {
                held.Remove(key);
            }
        }

        internal static void Reset() => held.Clear();

        public static bool GetKey(KeyCode key) => held.Contains(key);
    }
}

namespace UnityEngine
{
    /// <summary>Stand-in for Unity's PlayerPrefs: kept in memory.</summary>
    public static class PlayerPrefs
    {
        static readonly System.Collections.Generic.Dictionary<string, string> values = new System.Collections.Generic.Dictionary<string, string>();

        public static void SetString(string key, string value) => values[key] = value;

        public static string GetString(string key) => values.TryGetValue(key, out string value) ? value : "";
    }
}
