/*
 * Holds angle-conversion and astronomical-time constants (J2000 epoch, days per Julian century), a
 * quaternion conjugate and a test for where two 2D segments cross.
 */
using System;
using UnityEngine;

namespace Evrerel.MathLib {
    public static class GMath {
        public const double Rad2Deg = 180.0 / Math.PI;
    }

    public static class MathUtils {
        public const double rad2grad = 180.0 / Math.PI;
        /// <summary>J2000 epoch (JD 2451545.0, January 1.5 2000).</summary>
        public const double jd0 = 2451545.0;
        /// <summary>Days per Julian century.</summary>
        public const double cy = 36525.0;
    }

    public static class Mathfx {
        public static Quaternion Conjugate(Quaternion q) {
            // For a unit quaternion the conjugate is the inverse rotation.
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        /// <summary>
        /// Intersection point of segments a0-a1 and b0-b1; false when they do not cross or are
        /// parallel.
        /// </summary>
        public static bool LineIntersection(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 point) {
            point = Vector2.zero;
            float dax = a1.x - a0.x, day = a1.y - a0.y;
            float dbx = b1.x - b0.x, dby = b1.y - b0.y;
            // Cross product of the two directions; zero means they are parallel or a segment has
            // zero length, so there is no single crossing point.
            float den = dax * dby - day * dbx;
            if (den == 0)
                return false;
            float ex = b0.x - a0.x, ey = b0.y - a0.y;
            // t and u are the fractions along a and b. For example, a (0,0)-(2,0) and b
            // (1,-1)-(1,1) give den 4, t = u = 0.5 and the point (1,0).
            float t = (ex * dby - ey * dbx) / den;
            float u = (ex * day - ey * dax) / den;
            if (t < 0 || t > 1 || u < 0 || u > 1)
                return false;
            point = new Vector2(a0.x + dax * t, a0.y + day * t);
            return true;
        }
    }
}
