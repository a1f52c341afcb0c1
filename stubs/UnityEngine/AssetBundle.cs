// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Unity's packed asset archives. The stand-in reads no bundle format, so no bundle ever loads:
    /// loading gives null, as Unity does for a missing or unreadable archive.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string _path)
        {
            if (!File.Exists(_path))
            {
                Debug.LogError("Unable to open archive file: " + _path);
            }
            else
            {
                Debug.LogError("Unable to read header from archive file: " + _path);
            }
            return null;
        }

        // No bundle is ever loaded, so there is no asset to give.
        public T LoadAsset<T>(string _name) where T : Object
        {
            return null;
        }
    }
}
