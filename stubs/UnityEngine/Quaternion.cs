// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Rotation quaternion with Unity's conventions: Euler angles in degrees applied Z, then X, then Y.
    /// </summary>
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float _x, float _y, float _z, float _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float _angle, Vector3 _axis)
        {
            Vector3 axis = _axis.normalized;
            if (axis.sqrMagnitude == 0f)
            {
                return identity;
            }
            double half = _angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion Euler(float _x, float _y, float _z)
        {
            return AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 _euler)
        {
            return Euler(_euler.x, _euler.y, _euler.z);
        }

        // Angles in [0, 360), read back in the order Euler() builds them.
        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = Normalize(this);
                float m12 = 2f * (q.y * q.z - q.w * q.x);
                float sinX = Mathf.Clamp(-m12, -1f, 1f);
                float ax = (float)Math.Asin(sinX);
                float ay, az;
                if (Math.Abs(sinX) < 0.99999f)
                {
                    ay = (float)Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
                    az = (float)Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
                }
                else
                {
                    // Gimbal lock: all the turn about the vertical goes to y.
                    ay = (float)Math.Atan2(-2f * (q.x * q.z - q.w * q.y), 1f - 2f * (q.y * q.y + q.z * q.z));
                    az = 0f;
                }
                return new Vector3(Wrap(ax * Mathf.Rad2Deg), Wrap(ay * Mathf.Rad2Deg), Wrap(az * Mathf.Rad2Deg));
            }
            set
            {
                this = Euler(value);
            }
        }

        // Rotation whose z axis looks along _forward and whose y axis is as close to _upwards as can be.
        public static Quaternion LookRotation(Vector3 _forward, Vector3 _upwards)
        {
            Vector3 f = _forward.normalized;
            // A zero forward returns identity silently here, unlike Unity, which also logs that
            // the look rotation viewing vector is zero.
            if (f.sqrMagnitude == 0f)
            {
                return identity;
            }
            Vector3 r = Vector3.Cross(_upwards, f).normalized;
            if (r.sqrMagnitude == 0f)
            {
                // Up parallel to forward: any perpendicular right axis will do.
                r = Vector3.Cross(Math.Abs(f.x) < 0.9f ? Vector3.right : Vector3.up, f).normalized;
            }
            Vector3 u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        public static Quaternion Inverse(Quaternion _q)
        {
            float n = Dot(_q, _q);
            if (n == 0f)
            {
                return identity;
            }
            return new Quaternion(-_q.x / n, -_q.y / n, -_q.z / n, _q.w / n);
        }

        public static float Dot(Quaternion _a, Quaternion _b)
        {
            return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z + _a.w * _b.w;
        }

        // Normalized lerp along the shorter way; t is clamped to [0, 1].
        public static Quaternion Lerp(Quaternion _a, Quaternion _b, float _t)
        {
            _t = Mathf.Clamp01(_t);
            float sign = Dot(_a, _b) < 0f ? -1f : 1f;
            Quaternion q = new Quaternion(
                _a.x + (sign * _b.x - _a.x) * _t,
                _a.y + (sign * _b.y - _a.y) * _t,
                _a.z + (sign * _b.z - _a.z) * _t,
                _a.w + (sign * _b.w - _a.w) * _t);
            return Normalize(q);
        }

        public static Quaternion operator *(Quaternion _a, Quaternion _b)
        {
            return new Quaternion(
                _a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
                _a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
                _a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
                _a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
        }

        // Rotates the vector.
        public static Vector3 operator *(Quaternion _q, Vector3 _v)
        {
            Vector3 u = new Vector3(_q.x, _q.y, _q.z);
            Vector3 t = 2f * Vector3.Cross(u, _v);
            return _v + _q.w * t + Vector3.Cross(u, t);
        }

        public bool Equals(Quaternion _other) => x.Equals(_other.x) && y.Equals(_other.y) && z.Equals(_other.z) && w.Equals(_other.w);
        public override bool Equals(object _other) => _other is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }

        private static Quaternion Normalize(Quaternion _q)
        {
            float n = (float)Math.Sqrt(Dot(_q, _q));
            return n < Mathf.Epsilon ? identity : new Quaternion(_q.x / n, _q.y / n, _q.z / n, _q.w / n);
        }

        private static float Wrap(float _angle)
        {
            _angle %= 360f;
            if (_angle < 0f)
            {
                _angle += 360f;
            }
            return _angle >= 360f ? 0f : _angle;
        }

        // Quaternion of the rotation matrix whose columns are the given axes.
        private static Quaternion FromBasis(Vector3 _r, Vector3 _u, Vector3 _f)
        {
            float m00 = _r.x, m01 = _u.x, m02 = _f.x;
            float m10 = _r.y, m11 = _u.y, m12 = _f.y;
            float m20 = _r.z, m21 = _u.z, m22 = _f.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }
    }
}
