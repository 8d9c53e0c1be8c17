/*
 * Holds a 3D vector in doubles and supplies arithmetic, dot and cross products, angles and
 * distances over it. Every operator returns a new value and leaves its operands untouched.
 * Converting to Vector3 rounds each component to float, while converting from Vector3 or Vector2
 * widens exactly.
 */
using System;
using UnityEngine;

namespace Evrerel.MathLib {
    /// <summary>
    /// Double-precision 3-vector with the engine's Vector3 API. Converts implicitly to and from
    /// Vector3 (and from Vector2, z = 0), so mixed operators are declared where both directions
    /// would otherwise be ambiguous.
    /// </summary>
    public struct Vector3D {
        public double x;
        public double y;
        public double z;

        public Vector3D(double x, double y, double z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3D zero { get { return new Vector3D(0, 0, 0); } }
        public static Vector3D one { get { return new Vector3D(1, 1, 1); } }
        public static Vector3D up { get { return new Vector3D(0, 1, 0); } }
        public static Vector3D down { get { return new Vector3D(0, -1, 0); } }
        public static Vector3D left { get { return new Vector3D(-1, 0, 0); } }
        public static Vector3D right { get { return new Vector3D(1, 0, 0); } }
        public static Vector3D forward { get { return new Vector3D(0, 0, 1); } }
        public static Vector3D back { get { return new Vector3D(0, 0, -1); } }

        public double sqrMagnitude { get { return x * x + y * y + z * z; } }
        public double magnitude { get { return Math.Sqrt(x * x + y * y + z * z); } }

        public Vector3D normalized {
            get {
                double m = magnitude;
                // Vectors shorter than 1e-300 normalize to zero instead of dividing by a vanishing
                // length; (3, 4, 0) gives (0.6, 0.8, 0).
                if (m > 1e-300)
                    return new Vector3D(x / m, y / m, z / m);
                return zero;
            }
        }

        public static double Dot(Vector3D a, Vector3D b) {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3D Cross(Vector3D a, Vector3D b) {
            return new Vector3D(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static double Distance(Vector3D a, Vector3D b) {
            return (a - b).magnitude;
        }

        /// <summary>
        /// Same result as Distance above, computed inline from references without copying the
        /// structs or building a difference vector.
        /// </summary>
        public static double Distance(ref Vector3D a, ref Vector3D b) {
            double dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static double SqrDistance(Vector3D a, Vector3D b) {
            return (a - b).sqrMagnitude;
        }

        /// <summary>
        /// Angle between the two vectors in radians (not degrees as in the engine's Vector3.Angle).
        /// </summary>
        public static double Angle(Vector3D from, Vector3D to) {
            // atan2 of |a x b| and a.b stays accurate for very small and nearly opposite angles.
            return Math.Atan2(Cross(from, to).magnitude, Dot(from, to));
        }

        /// <summary>
        /// Distance from point p to the segment a-b.
        /// </summary>
        public static double DistanceToSegment(Vector3D p, Vector3D a, Vector3D b) {
            Vector3D ab = b - a;
            double len2 = ab.sqrMagnitude;
            // Projects p onto the line through a and b as a fraction t of ab, then clamps t to [0,
            // 1] to stay on the segment; a zero-length segment uses t = 0, the distance to a.
            double t = len2 > 0 ? Dot(p - a, ab) / len2 : 0;
            // Example: a = (0,0,0), b = (10,0,0), p = (15,3,0) gives t = 1.5, clamped to 1, so the
            // distance to (10,0,0) is sqrt(34), about 5.83.
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return Distance(p, a + ab * t);
        }

        public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.x - b.x, a.y - b.y, a.z - b.z); }
        /// <summary>
        /// Widens b's float components to double before subtracting, so the result keeps double
        /// precision.
        /// </summary>
        public static Vector3D operator -(Vector3D a, Vector3 b) { return new Vector3D(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3D operator -(Vector3D a) { return new Vector3D(-a.x, -a.y, -a.z); }
        public static Vector3D operator *(Vector3D a, double d) { return new Vector3D(a.x * d, a.y * d, a.z * d); }
        public static Vector3D operator *(double d, Vector3D a) { return new Vector3D(a.x * d, a.y * d, a.z * d); }
        /// <summary>
        /// Dividing by zero follows double rules and gives infinities or NaN, not an exception.
        /// </summary>
        public static Vector3D operator /(Vector3D a, double d) { return new Vector3D(a.x / d, a.y / d, a.z / d); }

        /// <summary>
        /// Exact comparison: values that differ only by rounding are unequal, and a vector with a
        /// NaN component is unequal to itself.
        /// </summary>
        public static bool operator ==(Vector3D a, Vector3D b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3D a, Vector3D b) { return !(a == b); }

        public override bool Equals(object other) { return other is Vector3D && this == (Vector3D)other; }
        /// <summary>
        /// Shifts the y and z hashes before combining them, so vectors with swapped components
        /// usually hash differently.
        /// </summary>
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }

        /// <summary>
        /// Implicit, so the narrowing to float happens without a cast; large values or fine
        /// differences between them can be lost.
        /// </summary>
        public static implicit operator Vector3(Vector3D v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }
        public static implicit operator Vector3D(Vector3 v) { return new Vector3D(v.x, v.y, v.z); }
        public static implicit operator Vector3D(Vector2 v) { return new Vector3D(v.x, v.y, 0); }
    }
}
