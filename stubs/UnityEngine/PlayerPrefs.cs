// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Preferences kept in &lt;persistentDataPath&gt;/PlayerPrefs.json, written on every change. A key
    /// holds one kind of value; asking for another kind gives the default, as in Unity.
    /// </summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store s_Store;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Store Prefs
        {
            get
            {
                if (s_Store == null)
                {
                    Load();
                }
                return s_Store;
            }
        }

        public static int GetInt(string _key, int _defaultValue = 0)
        {
            return Prefs.Ints.TryGetValue(_key, out int value) ? value : _defaultValue;
        }

        public static void SetInt(string _key, int _value)
        {
            Remove(_key);
            Prefs.Ints[_key] = _value;
            // Every set writes the file at once here, unlike Unity, which keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        public static float GetFloat(string _key, float _defaultValue = 0f)
        {
            return Prefs.Floats.TryGetValue(_key, out float value) ? value : _defaultValue;
        }

        public static void SetFloat(string _key, float _value)
        {
            Remove(_key);
            Prefs.Floats[_key] = _value;
            Save();
        }

        public static string GetString(string _key, string _defaultValue = "")
        {
            return Prefs.Strings.TryGetValue(_key, out string value) ? value : _defaultValue;
        }

        public static void SetString(string _key, string _value)
        {
            Remove(_key);
            Prefs.Strings[_key] = _value;
            Save();
        }

        private static bool Remove(string _key)
        {
            return Prefs.Ints.Remove(_key) | Prefs.Floats.Remove(_key) | Prefs.Strings.Remove(_key);
        }

        public static void Save()
        {
            // Preferences go to a JSON file under persistentDataPath here, unlike Unity, which
            // keeps them in a platform store such as the registry on Windows or a plist on macOS.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }

        /// <summary>
        /// Reads the file again (Host.Reset); a missing or unreadable file means no preferences.
        /// </summary>
        internal static void Load()
        {
            s_Store = new Store();
            if (File.Exists(FilePath))
            {
                try
                {
                    s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store();
                }
                catch (JsonException)
                {
                    Debug.LogError("PlayerPrefs: unreadable " + FilePath);
                }
            }
        }
    }
}
