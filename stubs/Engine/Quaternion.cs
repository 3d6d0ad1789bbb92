// Stand-in for the engine's Quaternion: a rotation value type (Euler angles in degrees, applied z, then x, then y).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        // The Euler angles this value was last built from, so that reading eulerAngles back gives
        // the same angles (mod 360) instead of an equivalent decomposition with rounding noise.
        // Only trusted while x, y, z, w still hold the values they were built with.
        Vector3 m_Euler;
        bool m_HasEuler;
        float m_Cx, m_Cy, m_Cz, m_Cw;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
            m_Euler = default(Vector3);
            m_HasEuler = false;
            m_Cx = m_Cy = m_Cz = m_Cw = 0f;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Math.PI / 360.0, hy = y * Math.PI / 360.0, hz = z * Math.PI / 360.0;
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            // q = qy * qx * qz
            double qw = cy * cx * cz + sy * sx * sz;
            double qx = cy * sx * cz + sy * cx * sz;
            double qy = sy * cx * cz - cy * sx * sz;
            double qz = cy * cx * sz - sy * sx * cz;
            var q = new Quaternion((float)qx, (float)qy, (float)qz, (float)qw);
            q.Remember(new Vector3(x, y, z));
            return q;
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        void Remember(Vector3 euler)
        {
            m_Euler = euler;
            m_HasEuler = true;
            m_Cx = x;
            m_Cy = y;
            m_Cz = z;
            m_Cw = w;
        }

        bool CacheValid => m_HasEuler && m_Cx == x && m_Cy == y && m_Cz == z && m_Cw == w;

        public Vector3 eulerAngles
        {
            get
            {
                if (CacheValid)
                    return new Vector3(Wrap(m_Euler.x), Wrap(m_Euler.y), Wrap(m_Euler.z));
                return ComputeEuler();
            }
            set
            {
                this = Euler(value.x, value.y, value.z);
            }
        }

        static float Wrap(float angle)
        {
            float a = angle % 360f;
            if (a < 0f)
                a += 360f;
            if (a >= 360f)
                a -= 360f;
            return a;
        }

        Vector3 ComputeEuler()
        {
            double qx = x, qy = y, qz = z, qw = w;
            double n = qx * qx + qy * qy + qz * qz + qw * qw;
            if (n > 0.0)
            {
                double s = 1.0 / Math.Sqrt(n);
                qx *= s;
                qy *= s;
                qz *= s;
                qw *= s;
            }
            // Rotation matrix elements of R = Ry * Rx * Rz.
            double m12 = 2.0 * (qy * qz - qw * qx);
            double ex, ey, ez;
            if (m12 < -0.999999)
            {
                ex = Math.PI / 2.0;
                ez = 0.0;
                ey = Math.Atan2(2.0 * (qx * qy - qw * qz), 1.0 - 2.0 * (qy * qy + qz * qz));
            }
            else if (m12 > 0.999999)
            {
                ex = -Math.PI / 2.0;
                ez = 0.0;
                ey = Math.Atan2(-2.0 * (qx * qy - qw * qz), 1.0 - 2.0 * (qy * qy + qz * qz));
            }
            else
            {
                ex = Math.Asin(-m12);
                ey = Math.Atan2(2.0 * (qx * qz + qw * qy), 1.0 - 2.0 * (qx * qx + qy * qy));
                ez = Math.Atan2(2.0 * (qx * qy + qw * qz), 1.0 - 2.0 * (qx * qx + qz * qz));
            }
            const double toDeg = 180.0 / Math.PI;
            return new Vector3(WrapD(ex * toDeg), WrapD(ey * toDeg), WrapD(ez * toDeg));
        }

        static float WrapD(double angle)
        {
            double a = angle % 360.0;
            if (a < 0.0)
                a += 360.0;
            float f = (float)a;
            return f >= 360f ? 0f : f;
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            // Keep remembered angles when one side is the identity or both turn only about z.
            if (lhs.x == 0f && lhs.y == 0f && lhs.z == 0f && lhs.w == 1f)
                return rhs;
            if (rhs.x == 0f && rhs.y == 0f && rhs.z == 0f && rhs.w == 1f)
                return lhs;
            var q = new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
            if (lhs.CacheValid && rhs.CacheValid && lhs.m_Euler.x == 0f && lhs.m_Euler.y == 0f
                && rhs.m_Euler.x == 0f && rhs.m_Euler.y == 0f)
                return Euler(0f, 0f, lhs.m_Euler.z + rhs.m_Euler.z);
            return q;
        }

        // Rotates the point by the rotation.
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        // Equal when the dot product is within a small tolerance of 1, like the engine.
        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }
    }
}
