// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Float maths as Unity's Mathf.
    /// </summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public const float Epsilon = float.Epsilon;

        public static float Abs(float _f)
        {
            return Math.Abs(_f);
        }

        public static int CeilToInt(float _f)
        {
            return (int)Math.Ceiling(_f);
        }

        // Unity rounds halves to even, as Math.Round.
        public static int RoundToInt(float _f)
        {
            return (int)Math.Round(_f);
        }

        public static float Clamp(float _value, float _min, float _max)
        {
            return _value < _min ? _min : (_value > _max ? _max : _value);
        }

        public static float Clamp01(float _value)
        {
            return Clamp(_value, 0f, 1f);
        }

        // t is clamped to [0, 1].
        public static float Lerp(float _a, float _b, float _t)
        {
            return _a + (_b - _a) * Clamp01(_t);
        }
    }
}
