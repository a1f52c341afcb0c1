// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of the textures: a size.
    /// </summary>
    public class Texture : Object
    {
        protected Texture()
        {
        }

        public virtual int width => 0;
        public virtual int height => 0;
    }

    /// <summary>
    /// Texture held in memory as RGBA bytes, bottom row first as in Unity.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        private int m_Width;
        private int m_Height;
        private byte[] m_Pixels;

        // A new texture is blank (transparent black).
        public Texture2D(int _width, int _height)
        {
            SetData(_width, _height, new byte[_width * _height * 4]);
        }

        public override int width => m_Width;
        public override int height => m_Height;

        // Block of pixels, row by row from its bottom-left corner.
        public Color[] GetPixels(int _x, int _y, int _blockWidth, int _blockHeight)
        {
            if (_x < 0 || _y < 0 || _blockWidth < 0 || _blockHeight < 0 || _x + _blockWidth > m_Width || _y + _blockHeight > m_Height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds (" + _x + " + " + _blockWidth + " > " + m_Width + ")");
            }
            Color[] colors = new Color[_blockWidth * _blockHeight];
            for (int row = 0; row < _blockHeight; row++)
            {
                for (int col = 0; col < _blockWidth; col++)
                {
                    int i = ((_y + row) * m_Width + _x + col) * 4;
                    colors[row * _blockWidth + col] = new Color32(m_Pixels[i], m_Pixels[i + 1], m_Pixels[i + 2], m_Pixels[i + 3]);
                }
            }
            return colors;
        }

        // Sets every pixel; the array must hold width * height colours.
        public void SetPixels(Color[] _colors)
        {
            if (_colors == null || _colors.Length != m_Width * m_Height)
            {
                throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            }
            for (int p = 0; p < _colors.Length; p++)
            {
                Color32 c = _colors[p];
                m_Pixels[p * 4] = c.r;
                m_Pixels[p * 4 + 1] = c.g;
                m_Pixels[p * 4 + 2] = c.b;
                m_Pixels[p * 4 + 3] = c.a;
            }
        }

        // Uploads to the GPU in Unity; the stand-in has nothing to upload.
        public void Apply()
        {
        }

        // RGBA bytes, top row first (the order of image files).
        internal byte[] GetTopDownData()
        {
            byte[] data = new byte[m_Pixels.Length];
            int stride = m_Width * 4;
            for (int row = 0; row < m_Height; row++)
            {
                Buffer.BlockCopy(m_Pixels, row * stride, data, (m_Height - 1 - row) * stride, stride);
            }
            return data;
        }

        // Takes RGBA bytes given top row first.
        internal void SetTopDownData(int _width, int _height, byte[] _data)
        {
            SetData(_width, _height, _data);
            m_Pixels = GetTopDownData();
        }

        private void SetData(int _width, int _height, byte[] _pixels)
        {
            if (_width <= 0 || _height <= 0)
            {
                throw new ArgumentException("Texture dimensions must be positive: " + _width + "x" + _height);
            }
            m_Width = _width;
            m_Height = _height;
            m_Pixels = _pixels;
        }
    }
}
