// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// 3D vector with Unity's fields, operators and formatting (left-handed, y up, z forward).
    /// </summary>
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public const float kEpsilon = 1e-5f;

        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized
        {
            get
            {
                Vector3 v = this;
                v.Normalize();
                return v;
            }
        }

        // Too short a vector becomes zero, as Unity.
        public void Normalize()
        {
            float mag = magnitude;
            if (mag > kEpsilon)
            {
                x /= mag;
                y /= mag;
                z /= mag;
            }
            else
            {
                x = y = z = 0f;
            }
        }

        public static float Dot(Vector3 _a, Vector3 _b)
        {
            return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z;
        }

        public static Vector3 Cross(Vector3 _a, Vector3 _b)
        {
            return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x);
        }

        public static float Distance(Vector3 _a, Vector3 _b)
        {
            return (_a - _b).magnitude;
        }

        // Unsigned angle in degrees.
        private static float Angle(Vector3 _from, Vector3 _to)
        {
            // Vector3.Angle is public in Unity but private in this stub, so only SignedAngle can
            // use it.
            float denominator = (float)Math.Sqrt(_from.sqrMagnitude * _to.sqrMagnitude);
            if (denominator < 1e-15f)
            {
                return 0f;
            }
            float dot = Mathf.Clamp(Dot(_from, _to) / denominator, -1f, 1f);
            return (float)Math.Acos(dot) * Mathf.Rad2Deg;
        }

        // Angle in degrees from _from to _to, negative when the turn goes against _axis.
        public static float SignedAngle(Vector3 _from, Vector3 _to, Vector3 _axis)
        {
            float angle = Angle(_from, _to);
            return Dot(_axis, Cross(_from, _to)) < 0f ? -angle : angle;
        }

        public static Vector3 Scale(Vector3 _a, Vector3 _b)
        {
            return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z);
        }

        public static Vector3 operator +(Vector3 _a, Vector3 _b) => new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
        public static Vector3 operator -(Vector3 _a, Vector3 _b) => new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
        public static Vector3 operator -(Vector3 _a) => new Vector3(-_a.x, -_a.y, -_a.z);
        public static Vector3 operator *(Vector3 _a, float _d) => new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);
        public static Vector3 operator *(float _d, Vector3 _a) => new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);
        public static Vector3 operator /(Vector3 _a, float _d) => new Vector3(_a.x / _d, _a.y / _d, _a.z / _d);

        /// <summary>
        /// Unity also defines == and != as approximate equality within kEpsilon, while this stub
        /// offers only this exact Equals.
        /// </summary>
        public bool Equals(Vector3 _other) => x.Equals(_other.x) && y.Equals(_other.y) && z.Equals(_other.z);
        public override bool Equals(object _other) => _other is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }
}
