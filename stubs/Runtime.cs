// Stand-in for the engine's runtime services that the game's scripts call: Application, Time,
// Input, PlayerPrefs, Random, Debug and the SerializeField attribute.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class SerializeFieldAttribute : Attribute
    {
    }

    public static class Application
    {
        public static int targetFrameRate = 60;
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    /// <summary>
    /// Only six keys, numbered 0 to 5, unlike Unity's KeyCode, where Space is 32.
    /// </summary>
    public enum KeyCode
    {
        Space,
        W,
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow
    }

    public static class Input
    {
        static readonly Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>
        {
            { "space", KeyCode.Space }, { "w", KeyCode.W }, { "left", KeyCode.LeftArrow },
            { "right", KeyCode.RightArrow }, { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }
        };
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>
        /// Called by Engine.Frame with the names of the keys held in this frame.
        /// </summary>
        internal static void Hold(string[] keys)
        {
            HashSet<KeyCode> now = new HashSet<KeyCode>(keys.Select(Code));
            pressed = new HashSet<KeyCode>(now.Except(held));
            held = now;
        }

        static KeyCode Code(string name)
        {
            if (!names.TryGetValue(name, out KeyCode key))
            {
                throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
            return key;
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }

        public static bool GetKeyDown(string name)
        {
            return pressed.Contains(Code(name));
        }
    }

    /// <summary>
    /// Kept as "key=value" lines in the file that PLAYERPREFS_FILE names, by default under the
    /// user's local application data folder.
    /// </summary>
    public static class PlayerPrefs
    {
        static string Path
        {
            get
            {
                return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
                    ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "blockgame-playerprefs.txt");
            }
        }

        static Dictionary<string, int> Load()
        {
            return File.Exists(Path)
                ? File.ReadAllLines(Path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
                : new Dictionary<string, int>();
        }

        public static bool HasKey(string key)
        {
            return Load().ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return Load().TryGetValue(key, out int value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(Path, prefs.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }
    }

    /// <summary>
    /// There is no renderer, so nothing is drawn.
    /// </summary>
    public static class Debug
    {
        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }
    }
}
