using System.Collections.Generic;
using System.IO;
using UnityEngine;
using com.pelvania.common.utils;

namespace com.pelvania.common.localization
{
    /// <summary>
    /// The app's texts by key, read once from StreamingAssets/strings.txt: one "key=text" a line,
    /// "#" lines and blank lines skipped, "\n" in a text is a line break.
    /// </summary>
    public class LanguageHandler : Singleton<LanguageHandler>
    {
        private const string StringsFile = "strings.txt";

        private Dictionary<string, string> strings;

        /// <summary>
        /// The text of _key, or the key itself when the file has no such key.
        /// </summary>
        public string GetString(string _key)
        {
            if (strings == null)
            {
                strings = Load(Path.Combine(Application.streamingAssetsPath, StringsFile));
            }
            return strings.TryGetValue(_key, out string text) ? text : _key;
        }

        private static Dictionary<string, string> Load(string _path)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (!File.Exists(_path))
            {
                Debug.LogError("Strings file not found: " + _path);
                return result;
            }
            foreach (string line in File.ReadAllLines(_path))
            {
                int separator = line.IndexOf('=');
                if (line.StartsWith("#") || separator <= 0)
                    continue;
                result[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
            }
            return result;
        }
    }
}
