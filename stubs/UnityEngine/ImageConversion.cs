// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Image file decoding and encoding for Texture2D, through StbImageSharp and StbImageWriteSharp.
    /// </summary>
    public static class ImageConversion
    {
        // Decodes a PNG, JPG or GIF (first frame) and resizes the texture to it. On bad data the
        // texture becomes an 8x8 red image, as Unity's question-mark texture, and false is returned.
        public static bool LoadImage(this Texture2D _tex, byte[] _data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(_data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                _tex.SetTopDownData(image.Width, image.Height, image.Data);
                return true;
            }
            catch (System.Exception)
            {
                byte[] red = new byte[8 * 8 * 4];
                for (int i = 0; i < red.Length; i += 4)
                {
                    red[i] = 255;
                    red[i + 3] = 255;
                }
                _tex.SetTopDownData(8, 8, red);
                return false;
            }
        }

        public static byte[] EncodeToPNG(this Texture2D _tex)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(_tex.GetTopDownData(), _tex.width, _tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        // Quality 75, Unity's default.
        public static byte[] EncodeToJPG(this Texture2D _tex)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(_tex.GetTopDownData(), _tex.width, _tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
                return stream.ToArray();
            }
        }
    }
}
