// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Not a Unity type: the host's side of the stand-in, what the Unity player would do. It runs
    /// the frames, sets the input and the screen, and records what the app asked of the player.
    /// </summary>
    public static class Host
    {
        public static event Action OnReset;

        /// <summary>
        /// Seconds each frame advances the clock.
        /// </summary>
        public static float DeltaTime { get; set; } = 0.02f;

        // Records.
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static bool QuitRequested { get; set; }
        public static List<string> LoadedScenes { get; } = new List<string>();
        public static List<string> Logs { get; } = new List<string>();
        public static List<string> Errors { get; } = new List<string>();

        // Input; the "down" and "up" ones last one frame.
        public static HashSet<KeyCode> KeysDown { get; } = new HashSet<KeyCode>();
        public static bool[] MouseButtonsHeld { get; } = new bool[3];
        public static bool[] MouseButtonsDown { get; } = new bool[3];
        public static bool[] MouseButtonsUp { get; } = new bool[3];
        public static Vector3 MousePosition { get; set; }
        public static Dictionary<string, float> Axes { get; } = new Dictionary<string, float>();
        public static int TouchCount { get; set; }

        public static int ScreenWidth { get; set; } = 1920;
        public static int ScreenHeight { get; set; } = 1080;

        /// <summary>
        /// What EventSystem.IsPointerOverGameObject() returns.
        /// </summary>
        public static bool PointerOverUI { get; set; }

        /// <summary>
        /// Whether the stand-in microphone is plugged in (Microphone.devices lists it).
        /// </summary>
        public static bool MicrophoneConnected { get; set; } = true;

        /// <summary>
        /// One frame: Start, Update, coroutines, Invoke, LateUpdate, end-of-frame coroutines, then
        /// the objects destroyed this frame go; the one-frame input is cleared.
        /// </summary>
        public static void RunFrame()
        {
            Engine.RunFrame(DeltaTime);
            KeysDown.Clear();
            Array.Clear(MouseButtonsDown);
            Array.Clear(MouseButtonsUp);
        }

        public static void RunFrames(int _count)
        {
            for (int i = 0; i < _count; i++)
            {
                RunFrame();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds (true) or _maxFrames have run (false). While a web
        /// request is in flight it sleeps 1 ms between frames so the real I/O can end.
        /// </summary>
        public static bool RunUntil(Func<bool> _condition, int _maxFrames = 5000)
        {
            for (int i = 0; i < _maxFrames; i++)
            {
                if (_condition())
                {
                    return true;
                }
                if (Engine.OperationPending())
                {
                    Thread.Sleep(1);
                }
                RunFrame();
            }
            return _condition();
        }

        /// <summary>
        /// Destroys every object (DontDestroyOnLoad ones too) without running frames, forgets
        /// coroutines, Invoke calls, input, logs and records, sets the clock to 0 and reloads
        /// PlayerPrefs from disk. Then OnReset lets the other parts clear their statics.
        /// </summary>
        public static void Reset()
        {
            Engine.Reset();
            OpenedUrls.Clear();
            QuitRequested = false;
            LoadedScenes.Clear();
            Logs.Clear();
            Errors.Clear();
            KeysDown.Clear();
            Array.Clear(MouseButtonsHeld);
            Array.Clear(MouseButtonsDown);
            Array.Clear(MouseButtonsUp);
            MousePosition = Vector3.zero;
            Axes.Clear();
            TouchCount = 0;
            DeltaTime = 0.02f;
            ScreenWidth = 1920;
            ScreenHeight = 1080;
            PointerOverUI = false;
            MicrophoneConnected = true;
            Microphone.Reset();
            PlayerPrefs.Load();
            OnReset?.Invoke();
        }
    }
}
