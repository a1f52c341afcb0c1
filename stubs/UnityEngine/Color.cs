// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// RGBA colour with float components in [0, 1].
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public Color(float _r, float _g, float _b)
        {
            r = _r;
            g = _g;
            b = _b;
            a = 1f;
        }

        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Colours compare exactly, component by component, in this stub. Unity's Color == goes
        /// through Vector4 equality, which also treats colours that differ by only a tiny amount as
        /// equal.
        /// </summary>
        public static bool operator ==(Color _a, Color _b) => _a.r == _b.r && _a.g == _b.g && _a.b == _b.b && _a.a == _b.a;
        public static bool operator !=(Color _a, Color _b) => !(_a == _b);

        public bool Equals(Color _other) => this == _other;
        public override bool Equals(object _other) => _other is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    /// <summary>
    /// RGBA colour with byte components; converts to and from Color.
    /// </summary>
    [Serializable]
    public struct Color32 : IEquatable<Color32>
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte _r, byte _g, byte _b, byte _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public static implicit operator Color(Color32 _c)
        {
            return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f);
        }

        // Clamped and rounded to the nearest byte.
        public static implicit operator Color32(Color _c)
        {
            return new Color32(ToByte(_c.r), ToByte(_c.g), ToByte(_c.b), ToByte(_c.a));
        }

        public bool Equals(Color32 _other) => r == _other.r && g == _other.g && b == _other.b && a == _other.a;
        public override bool Equals(object _other) => _other is Color32 c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }

        private static byte ToByte(float _f)
        {
            return (byte)Math.Round(Mathf.Clamp01(_f) * 255f);
        }
    }
}
