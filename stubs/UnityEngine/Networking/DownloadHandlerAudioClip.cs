// Stand-in for the Unity engine (UnityEngine.Networking): plain, runs the app's code; not the real engine.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string _uri, AudioType _audioType)
        {
            return new UnityWebRequest(_uri, "GET", new DownloadHandlerAudioClip(_uri));
        }
    }

    /// <summary>
    /// Turns the downloaded file into an AudioClip named after the file. Audio decoding is not rebuilt:
    /// a 16-bit PCM WAV gives its samples, any other file an empty clip.
    /// </summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string m_Name;
        private AudioClip m_Clip;

        internal DownloadHandlerAudioClip(string _uri)
        {
            m_Name = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(_uri.Split('?')[0]));
        }

        internal override string Receive(byte[] _body, bool _success)
        {
            base.Receive(_body, _success);
            if (_success)
            {
                m_Clip = ReadWav(_body) ?? AudioClip.Create(m_Name, 0, 1, 44100, false);
            }
            return null;
        }

        // The clip, or null when the request failed.
        public static AudioClip GetContent(UnityWebRequest _www)
        {
            return ((DownloadHandlerAudioClip)_www.downloadHandler).m_Clip;
        }

        // The samples of a RIFF WAVE file in 16-bit PCM, else null.
        private AudioClip ReadWav(byte[] _bytes)
        {
            if (_bytes.Length < 12 || System.Text.Encoding.ASCII.GetString(_bytes, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(_bytes, 8, 4) != "WAVE")
            {
                return null;
            }
            int channels = 0, frequency = 0, bits = 0, format = 0;
            for (int pos = 12; pos + 8 <= _bytes.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(_bytes, pos, 4);
                int size = BitConverter.ToInt32(_bytes, pos + 4);
                int start = pos + 8;
                if (size < 0 || start + size > _bytes.Length)
                {
                    size = _bytes.Length - start;
                }
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToInt16(_bytes, start);
                    channels = BitConverter.ToInt16(_bytes, start + 2);
                    frequency = BitConverter.ToInt32(_bytes, start + 4);
                    bits = BitConverter.ToInt16(_bytes, start + 14);
                }
                else if (id == "data" && format == 1 && bits == 16 && channels > 0 && frequency > 0)
                {
                    float[] data = new float[size / 2 / channels * channels];
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = BitConverter.ToInt16(_bytes, start + i * 2) / 32768f;
                    }
                    AudioClip clip = AudioClip.Create(m_Name, data.Length / channels, channels, frequency, false);
                    clip.SetData(data, 0);
                    return clip;
                }
                pos = start + size + (size & 1);
            }
            return null;
        }
    }
}
