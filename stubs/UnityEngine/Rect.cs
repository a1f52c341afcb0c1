// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Rectangle from a corner (x, y) and a size.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        private float m_XMin;
        private float m_YMin;
        private float m_Width;
        private float m_Height;

        public Rect(float _x, float _y, float _width, float _height)
        {
            m_XMin = _x;
            m_YMin = _y;
            m_Width = _width;
            m_Height = _height;
        }

        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }

        public Vector2 size
        {
            get => new Vector2(m_Width, m_Height);
            set
            {
                m_Width = value.x;
                m_Height = value.y;
            }
        }

        /// <summary>
        /// Fields are compared with == here, so a rectangle holding NaN is not equal to itself,
        /// unlike Unity, whose Equals compares each field with float.Equals.
        /// </summary>
        public bool Equals(Rect _other) => m_XMin == _other.m_XMin && m_YMin == _other.m_YMin && m_Width == _other.m_Width && m_Height == _other.m_Height;
        public override bool Equals(object _other) => _other is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
