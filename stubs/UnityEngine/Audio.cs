// Stand-in for the Unity engine (core, audio): plain, runs the app's code; not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The format of an audio file to load; the stand-in reads it from the file itself.
    /// </summary>
    public enum AudioType
    {
        UNKNOWN = 0
    }

    /// <summary>
    /// Sound samples (interleaved floats, -1 to 1) with their channels and frequency.
    /// </summary>
    public sealed class AudioClip : Object
    {
        private float[] m_Data;
        private int m_Samples;
        private int m_Channels;
        private int m_Frequency;

        public int samples
        {
            get { return m_Samples; }
        }

        public int channels
        {
            get { return m_Channels; }
        }

        public int frequency
        {
            get { return m_Frequency; }
        }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public float length
        {
            get { return m_Frequency == 0 ? 0f : (float)m_Samples / m_Frequency; }
        }

        /// <summary>
        /// A silent clip of _lengthSamples samples per channel.
        /// </summary>
        public static AudioClip Create(string _name, int _lengthSamples, int _channels, int _frequency, bool _stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = _name;
            clip.m_Samples = _lengthSamples;
            clip.m_Channels = _channels;
            clip.m_Frequency = _frequency;
            clip.m_Data = new float[_lengthSamples * _channels];
            return clip;
        }

        /// <summary>
        /// Fills _data from sample _offsetSamples on, wrapping at the end as Unity.
        /// </summary>
        public bool GetData(float[] _data, int _offsetSamples)
        {
            if (m_Data.Length == 0)
            {
                return false;
            }
            int start = _offsetSamples * m_Channels;
            for (int i = 0; i < _data.Length; i++)
            {
                _data[i] = m_Data[(start + i) % m_Data.Length];
            }
            return true;
        }

        public bool SetData(float[] _data, int _offsetSamples)
        {
            if (m_Data.Length == 0)
            {
                return false;
            }
            int start = _offsetSamples * m_Channels;
            for (int i = 0; i < _data.Length; i++)
            {
                m_Data[(start + i) % m_Data.Length] = _data[i];
            }
            return true;
        }
    }

    /// <summary>
    /// A stand-in microphone: one device that records silence for the game time it runs.
    /// </summary>
    public static class Microphone
    {
        private const string Device = "Stand-in microphone";

        private static AudioClip s_Clip;
        private static bool s_Loop;
        private static double s_StartTime;
        private static bool s_Recording;

        public static string[] devices
        {
            get { return Host.MicrophoneConnected ? new[] { Device } : new string[0]; }
        }

        /// <summary>
        /// Starts recording into a new clip of _lengthSec seconds (null or "" is the default device).
        /// </summary>
        public static AudioClip Start(string _deviceName, bool _loop, int _lengthSec, int _frequency)
        {
            if (!Host.MicrophoneConnected || (!string.IsNullOrEmpty(_deviceName) && _deviceName != Device))
            {
                Debug.LogError("Microphone: no device named " + _deviceName);
                return null;
            }
            s_Clip = AudioClip.Create("Microphone", _lengthSec * _frequency, 1, _frequency, false);
            s_Loop = _loop;
            s_StartTime = Engine.time;
            s_Recording = true;
            return s_Clip;
        }

        public static void End(string _deviceName)
        {
            s_Recording = false;
        }

        /// <summary>
        /// Whether it records; a recording that does not loop ends when its clip is full.
        /// </summary>
        public static bool IsRecording(string _deviceName)
        {
            if (s_Recording && !s_Loop && Elapsed() >= s_Clip.samples)
            {
                s_Recording = false;
            }
            return s_Recording;
        }

        /// <summary>
        /// The sample the recording has reached in its clip.
        /// </summary>
        public static int GetPosition(string _deviceName)
        {
            if (!IsRecording(_deviceName) || s_Clip.samples == 0)
            {
                return 0;
            }
            long elapsed = Elapsed();
            return (int)(s_Loop ? elapsed % s_Clip.samples : Math.Min(elapsed, s_Clip.samples));
        }

        private static long Elapsed()
        {
            return (long)((Engine.time - s_StartTime) * s_Clip.frequency + 1e-6);
        }

        internal static void Reset()
        {
            s_Clip = null;
            s_Recording = false;
        }
    }
}
