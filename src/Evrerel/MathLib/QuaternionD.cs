using System;
using UnityEngine;

namespace Evrerel.MathLib {
    /// <summary>
    /// Double-precision rotation quaternion with the engine's Quaternion conventions: w is the
    /// scalar, a * b applies b first, q * v rotates v. Angles are in radians.
    /// </summary>
    public struct QuaternionD {
        public double x;
        public double y;
        public double z;
        public double w;

        public QuaternionD(double x, double y, double z, double w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static QuaternionD identity { get { return new QuaternionD(0, 0, 0, 1); } }

        public QuaternionD normalized {
            get {
                double n = Math.Sqrt(x * x + y * y + z * z + w * w);
                if (n < 1e-300)
                    return identity;
                return new QuaternionD(x / n, y / n, z / n, w / n);
            }
        }

        public static QuaternionD operator *(QuaternionD a, QuaternionD b) {
            return new QuaternionD(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static QuaternionD operator *(QuaternionD a, Quaternion b) {
            return a * (QuaternionD)b;
        }

        /// <summary>
        /// Scales all four components. Rotating a vector by the scaled quaternion scales the
        /// rotated vector by the same factor (1.1 * q * v is q * v lengthened by 10%).
        /// </summary>
        public static QuaternionD operator *(double s, QuaternionD q) {
            return new QuaternionD(q.x * s, q.y * s, q.z * s, q.w * s);
        }

        /// <summary>
        /// Rotates v. A quaternion of norm n (not 1) also scales v by n.
        /// </summary>
        public static Vector3D operator *(QuaternionD q, Vector3D v) {
            // v' = v (w^2 - u.u) + 2 u (u.v) + 2 w (u x v), which is |q|^2 times the rotation.
            double uv = q.x * v.x + q.y * v.y + q.z * v.z;
            double uu = q.x * q.x + q.y * q.y + q.z * q.z;
            double ww = q.w * q.w;
            double s = ww - uu;
            double cx = q.y * v.z - q.z * v.y;
            double cy = q.z * v.x - q.x * v.z;
            double cz = q.x * v.y - q.y * v.x;
            Vector3D r = new Vector3D(
                v.x * s + 2 * q.x * uv + 2 * q.w * cx,
                v.y * s + 2 * q.y * uv + 2 * q.w * cy,
                v.z * s + 2 * q.z * uv + 2 * q.w * cz);
            double n2 = uu + ww;
            if (n2 != 1.0)
                r = r / Math.Sqrt(n2);
            return r;
        }

        /// <summary>
        /// Rotation by angle radians about axis (the engine's AngleAxis takes degrees).
        /// </summary>
        public static QuaternionD AngleAxis(double angle, Vector3D axis) {
            Vector3D n = axis.normalized;
            double s = Math.Sin(angle / 2);
            return new QuaternionD(n.x * s, n.y * s, n.z * s, Math.Cos(angle / 2));
        }

        public static QuaternionD Conjugate(QuaternionD q) {
            return new QuaternionD(-q.x, -q.y, -q.z, q.w);
        }

        public static QuaternionD Inverse(QuaternionD q) {
            double n2 = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return new QuaternionD(-q.x / n2, -q.y / n2, -q.z / n2, q.w / n2);
        }

        static double Dot(QuaternionD a, QuaternionD b) {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        /// <summary>
        /// Angle in radians of the rotation that takes a to b.
        /// </summary>
        public static double Angle(QuaternionD a, QuaternionD b) {
            double d = Math.Abs(Dot(a.normalized, b.normalized));
            return d >= 1 ? 0 : 2 * Math.Acos(d);
        }

        /// <summary>
        /// Axis and angle (radians, 0..pi) of the rotation; the quaternion's sign is chosen so the
        /// angle is not negative and not over pi. Identity gives the up axis and 0.
        /// </summary>
        public void GetAxisAngleAbs(out Vector3D axis, out double angle) {
            QuaternionD q = normalized;
            if (q.w < 0)
                q = new QuaternionD(-q.x, -q.y, -q.z, -q.w);
            double s = Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z);
            angle = 2 * Math.Atan2(s, q.w);
            if (s < 1e-15) {
                axis = Vector3D.up;
                return;
            }
            axis = new Vector3D(q.x / s, q.y / s, q.z / s);
        }

        /// <summary>
        /// Rotation whose z axis is forward and whose y axis is as close to up as possible.
        /// </summary>
        public static QuaternionD LookRotation(Vector3D forward, Vector3D up) {
            Vector3D f = forward.normalized;
            Vector3D r = Vector3D.Cross(up, f);
            if (r.sqrMagnitude < 1e-30)
                return FromToRotation(Vector3D.forward, f);
            r = r.normalized;
            Vector3D u = Vector3D.Cross(f, r);
            return FromBasis(r, u, f);
        }

        /// <summary>
        /// Quaternion of the rotation matrix whose columns are r, u, f.
        /// </summary>
        static QuaternionD FromBasis(Vector3D r, Vector3D u, Vector3D f) {
            double m00 = r.x, m01 = u.x, m02 = f.x;
            double m10 = r.y, m11 = u.y, m12 = f.y;
            double m20 = r.z, m21 = u.z, m22 = f.z;
            double trace = m00 + m11 + m22;
            QuaternionD q;
            if (trace > 0) {
                double s = Math.Sqrt(trace + 1) * 2;
                q = new QuaternionD((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25 * s);
            } else if (m00 > m11 && m00 > m22) {
                double s = Math.Sqrt(1 + m00 - m11 - m22) * 2;
                q = new QuaternionD(0.25 * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            } else if (m11 > m22) {
                double s = Math.Sqrt(1 + m11 - m00 - m22) * 2;
                q = new QuaternionD((m01 + m10) / s, 0.25 * s, (m12 + m21) / s, (m02 - m20) / s);
            } else {
                double s = Math.Sqrt(1 + m22 - m00 - m11) * 2;
                q = new QuaternionD((m02 + m20) / s, (m12 + m21) / s, 0.25 * s, (m10 - m01) / s);
            }
            return q.normalized;
        }

        /// <summary>
        /// Shortest rotation that turns direction from into direction to.
        /// </summary>
        public static QuaternionD FromToRotation(Vector3D from, Vector3D to) {
            Vector3D a = from.normalized;
            Vector3D b = to.normalized;
            double d = Vector3D.Dot(a, b);
            if (d < -1 + 1e-12) {
                // Opposite directions: half a turn about any axis perpendicular to from.
                Vector3D axis = Vector3D.Cross(Vector3D.right, a);
                if (axis.sqrMagnitude < 1e-12)
                    axis = Vector3D.Cross(Vector3D.up, a);
                return AngleAxis(Math.PI, axis);
            }
            Vector3D c = Vector3D.Cross(a, b);
            return new QuaternionD(c.x, c.y, c.z, 1 + d).normalized;
        }

        /// <summary>
        /// Spherical interpolation along the arc from a to b as given (it does not flip b to the
        /// nearer hemisphere; SlerpAbs does).
        /// </summary>
        public static QuaternionD Slerp(QuaternionD a, QuaternionD b, double t) {
            return SlerpArc(a, b, t, Dot(a, b));
        }

        /// <summary>
        /// Spherical interpolation along the shorter arc (b is negated when a.b &lt; 0).
        /// </summary>
        public static QuaternionD SlerpAbs(QuaternionD a, QuaternionD b, double t) {
            double d = Dot(a, b);
            if (d < 0) {
                b = new QuaternionD(-b.x, -b.y, -b.z, -b.w);
                d = -d;
            }
            return SlerpArc(a, b, t, d);
        }

        static QuaternionD SlerpArc(QuaternionD a, QuaternionD b, double t, double d) {
            double ka, kb;
            if (d > 0.9999) {
                ka = 1 - t;
                kb = t;
            } else {
                double theta = Math.Acos(Math.Max(-1, d));
                double sin = Math.Sin(theta);
                if (sin < 1e-9)
                    return t < 0.5 ? a : b;
                ka = Math.Sin((1 - t) * theta) / sin;
                kb = Math.Sin(t * theta) / sin;
            }
            return new QuaternionD(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb).normalized;
        }

        /// <summary>
        /// Converts a body-to-universe rotation given in the right-handed Celestia frame (x to
        /// the vernal equinox, y to the ecliptic north pole, z = x cross y; body frame x to
        /// longitude 0, y to the north pole) into the engine's left-handed frame by mirroring z:
        /// longitude then reads atan2(z, x) in the body's local frame.
        /// </summary>
        public static QuaternionD Rh2Lh(QuaternionD q) {
            return new QuaternionD(-q.x, -q.y, q.z, q.w);
        }

        /// <summary>
        /// Rh2Lh followed by half a turn about y, which puts the result in the scene's world axes
        /// (SkyUtils: vernal equinox along -x, ecliptic north along +y, ecliptic longitude 90
        /// degrees along -z) while the body-local frame stays that of Rh2Lh.
        /// </summary>
        public static QuaternionD Rh2Lh2(QuaternionD q) {
            // (0, 1, 0, 0) * (-x, -y, z, w)
            return new QuaternionD(q.z, q.w, q.x, q.y);
        }

        public override string ToString() { return "(" + x + ", " + y + ", " + z + ", " + w + ")"; }

        public static implicit operator Quaternion(QuaternionD q) { return new Quaternion((float)q.x, (float)q.y, (float)q.z, (float)q.w); }
        public static implicit operator QuaternionD(Quaternion q) { return new QuaternionD(q.x, q.y, q.z, q.w); }
    }
}
