// Stand-in for UnityEngine.Quaternion: real maths, only the members the game uses.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A rotation as a unit quaternion (public x, y, z, w). Euler angles follow Unity: degrees,
    /// applied about z first, then x, then y (rotation = Y * X * Z).
    /// </summary>
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        // Two rotations count as equal under == when their dot product is this close to 1.
        private const float EqualDotTolerance = 1e-6f;
        // Beyond this |sin(pitch)| the x angle is taken as exactly +-90 degrees (gimbal lock).
        private const double GimbalLimit = 0.999999;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity
        {
            get { return new Quaternion(0f, 0f, 0f, 1f); }
        }

        /// <summary>The rotation as Euler angles in degrees, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get { return ToEulerDegrees(this); }
        }

        /// <summary>Rotation by the given degrees about z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion qx = AboutAxis(x, 1.0, 0.0, 0.0);
            Quaternion qy = AboutAxis(y, 0.0, 1.0, 0.0);
            Quaternion qz = AboutAxis(z, 0.0, 0.0, 1.0);
            return qy * qx * qz;
        }

        /// <summary>Rotation by euler.z about z, then euler.x about x, then euler.y about y.</summary>
        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        /// <summary>The opposite rotation, so that Inverse(q) * q is the identity.</summary>
        public static Quaternion Inverse(Quaternion q)
        {
            float norm = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (norm <= 0f)
            {
                return identity;
            }

            return new Quaternion(-q.x / norm, -q.y / norm, -q.z / norm, q.w / norm);
        }

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        /// <summary>The rotation that applies rhs first and lhs after it.</summary>
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y - lhs.x * rhs.z + lhs.y * rhs.w + lhs.z * rhs.x,
                lhs.w * rhs.z + lhs.x * rhs.y - lhs.y * rhs.x + lhs.z * rhs.w,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        /// <summary>Rotates the point by this rotation.</summary>
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // v' = v + 2w (u x v) + 2 u x (u x v), with u the vector part.
            double ux = rotation.x, uy = rotation.y, uz = rotation.z, w = rotation.w;
            double vx = point.x, vy = point.y, vz = point.z;
            double tx = 2.0 * (uy * vz - uz * vy);
            double ty = 2.0 * (uz * vx - ux * vz);
            double tz = 2.0 * (ux * vy - uy * vx);
            return new Vector3(
                (float)(vx + w * tx + (uy * tz - uz * ty)),
                (float)(vy + w * ty + (uz * tx - ux * tz)),
                (float)(vz + w * tz + (ux * ty - uy * tx)));
        }

        public static bool operator ==(Quaternion lhs, Quaternion rhs)
        {
            return Dot(lhs, rhs) > 1f - EqualDotTolerance;
        }

        public static bool operator !=(Quaternion lhs, Quaternion rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>Exact component equality.</summary>
        public bool Equals(Quaternion other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z, w);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
        }

        private static Quaternion AboutAxis(float degrees, double ax, double ay, double az)
        {
            double half = degrees * (Math.PI / 180.0) * 0.5;
            double s = Math.Sin(half);
            return new Quaternion((float)(ax * s), (float)(ay * s), (float)(az * s), (float)Math.Cos(half));
        }

        private static Vector3 ToEulerDegrees(Quaternion q)
        {
            double x = q.x, y = q.y, z = q.z, w = q.w;
            double norm = x * x + y * y + z * z + w * w;
            if (norm <= 0.0)
            {
                return Vector3.zero;
            }

            double s = 2.0 / norm;
            // Entries of the rotation matrix R = Ry * Rx * Rz that the angles are read from.
            double m00 = 1.0 - s * (y * y + z * z);
            double m02 = s * (x * z + w * y);
            double m10 = s * (x * y + w * z);
            double m11 = 1.0 - s * (x * x + z * z);
            double m12 = s * (y * z - w * x);
            double m20 = s * (x * z - w * y);
            double m22 = 1.0 - s * (x * x + y * y);

            double sinPitch = Math.Clamp(-m12, -1.0, 1.0);
            double pitch = Math.Asin(sinPitch);
            double yaw;
            double roll;
            if (Math.Abs(sinPitch) < GimbalLimit)
            {
                yaw = Math.Atan2(m02, m22);
                roll = Math.Atan2(m10, m11);
            }
            else
            {
                // Looking straight up or down, y and z turn about the same axis: put it all in y.
                yaw = Math.Atan2(-m20, m00);
                roll = 0.0;
            }

            return new Vector3(ToDegrees360(pitch), ToDegrees360(yaw), ToDegrees360(roll));
        }

        private static float ToDegrees360(double radians)
        {
            float degrees = (float)(radians * (180.0 / Math.PI)) % 360f;
            if (degrees < 0f)
            {
                degrees += 360f;
            }

            // A tiny negative angle rounds up to exactly 360 in float arithmetic; a -0 prints as
            // "-0.0", so both become 0.
            return degrees >= 360f || degrees == 0f ? 0f : degrees;
        }
    }
}
