using System.IO;
using System.Text;
using UnityEngine;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// Writes audio clips as 16-bit PCM WAV files.
    /// </summary>
    public static class AudioRecorder
    {
        /// <summary>
        /// Writes the clip's samples to _path, creating its folder when missing.
        /// </summary>
        public static void Save(string _path, AudioClip _clip)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));

            float[] samples = new float[_clip.samples * _clip.channels];
            _clip.GetData(samples, 0);

            int dataSize = samples.Length * 2;
            using (BinaryWriter writer = new BinaryWriter(File.Create(_path)))
            {
                // RIFF header, then the format chunk and the data chunk
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)_clip.channels);
                writer.Write(_clip.frequency);
                writer.Write(_clip.frequency * _clip.channels * 2);
                writer.Write((short)(_clip.channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);

                foreach (float sample in samples)
                {
                    writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
                }
            }
        }
    }
}
