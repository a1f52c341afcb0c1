// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// The game clock that Host.RunFrame advances.
    /// </summary>
    public static class Time
    {
        public static float time
        {
            get { return (float)Engine.time; }
        }

        public static float deltaTime
        {
            get { return Engine.deltaTime; }
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return Host.ScreenWidth; }
        }

        public static int height
        {
            get { return Host.ScreenHeight; }
        }
    }

    /// <summary>
    /// The input state the host sets (Host.KeysDown, Host.MouseButtons*, Host.Axes ...).
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Host.MousePosition; }
        }

        public static int touchCount
        {
            get { return Host.TouchCount; }
        }

        public static bool GetKeyDown(KeyCode _key)
        {
            return Host.KeysDown.Contains(_key);
        }

        public static bool GetMouseButton(int _button)
        {
            return Host.MouseButtonsHeld[_button];
        }

        public static bool GetMouseButtonDown(int _button)
        {
            return Host.MouseButtonsDown[_button];
        }

        public static bool GetMouseButtonUp(int _button)
        {
            return Host.MouseButtonsUp[_button];
        }

        public static float GetAxis(string _axisName)
        {
            return Host.Axes.TryGetValue(_axisName, out float value) ? value : 0f;
        }
    }

    // Unity's key codes (the ones the app reads).
    public enum KeyCode
    {
        Tab = 9,
        Escape = 27,
        KeypadEnter = 271
    }

    /// <summary>
    /// No physics is simulated: a ray hits nothing.
    /// </summary>
    public static class Physics
    {
        public static bool Raycast(Ray _ray, out RaycastHit _hitInfo)
        {
            _hitInfo = default;
            return false;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 _origin, Vector3 _direction)
        {
            origin = _origin;
            direction = _direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public struct RaycastHit
    {
    }

    /// <summary>
    /// Paths and version from the settings (UNITY_PERSISTENT_DATA_PATH, UNITY_STREAMING_ASSETS_PATH,
    /// UNITY_APP_VERSION); OpenURL and Quit are recorded in Host.
    /// </summary>
    public static class Application
    {
        public static string version
        {
            get { return Setting("UNITY_APP_VERSION") ?? "4.2.8"; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Setting("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "app-persistent-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Setting("UNITY_STREAMING_ASSETS_PATH") ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        /// <summary>
        /// The program's folder (a player's data folder).
        /// </summary>
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static void OpenURL(string _url)
        {
            Host.OpenedUrls.Add(_url);
        }

        public static void Quit()
        {
            Host.QuitRequested = true;
        }

        private static string Setting(string _name)
        {
            string value = Environment.GetEnvironmentVariable(_name);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    /// <summary>
    /// Writes each message to stdout and to Host.Logs / Host.Errors.
    /// </summary>
    public static class Debug
    {
        public static void Log(object _message)
        {
            Write(Host.Logs, _message);
        }

        public static void LogWarning(object _message)
        {
            Write(Host.Logs, _message);
        }

        public static void LogError(object _message)
        {
            Write(Host.Errors, _message);
        }

        public static void LogException(Exception _exception)
        {
            Host.Errors.Add(_exception.GetType().Name + ": " + _exception.Message);
            Console.WriteLine(_exception);
        }

        private static void Write(System.Collections.Generic.List<string> _record, object _message)
        {
            string text = _message == null ? "Null" : _message.ToString();
            _record.Add(text);
            Console.WriteLine(text);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A stable id of this machine and user (hex of a hash of their names).
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Nothing is loaded, so nothing is unloaded; the operation is done at once.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string _menuName)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes are built by the host: LoadScene records the name (Host.LoadedScenes) and, at the end of
    /// the frame, destroys every root object not kept by DontDestroyOnLoad.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(string _sceneName)
        {
            Host.LoadedScenes.Add(_sceneName);
            Engine.RequestSceneLoad();
        }
    }
}
