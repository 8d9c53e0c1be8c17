using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    /// <summary>
    /// Near-circular arc about the parent from p0 (velocity v0) at jd0 to p1 (velocity v1) at
    /// jd1: the direction turns in the plane of the motion (whole extra turns included when the
    /// start speed asks for them), the radius follows a Hermite curve or GetRadius.
    /// </summary>
    public class TwoPointCircleBodyMath : BaseBodyMath {
        public delegate double GetRadiusDelegate(double jd);

        Vector3D p0, p1, v0, v1;
        double jd0, jd1;
        Vector3D axis;
        double angle;
        public GetRadiusDelegate GetRadius;

        public TwoPointCircleBodyMath(Vector3D p0, Vector3D p1, Vector3D v0, Vector3D v1, double jd0, double jd1) {
            this.p0 = p0;
            this.p1 = p1;
            this.v0 = v0;
            this.v1 = v1;
            this.jd0 = jd0;
            this.jd1 = jd1;
            MinValidDate = jd0;
            MaxValidDate = jd1;
            axis = Vector3D.Cross(p0, v0).normalized;
            // Angle from p0 to p1 measured in the sense of the motion.
            Vector3D a = p0.normalized;
            Vector3D b = (p1 - axis * Vector3D.Dot(p1, axis)).normalized;
            Vector3D c = Vector3D.Cross(axis, a);
            double baseAngle = Math.Atan2(Vector3D.Dot(b, c), Vector3D.Dot(b, a));
            if (baseAngle < 0)
                baseAngle += 2 * Math.PI;
            double r0 = p0.magnitude, r1 = p1.magnitude;
            double rate = (v0.magnitude / r0 + v1.magnitude / r1) / 2;
            double turns = Math.Round((rate * (jd1 - jd0) - baseAngle) / (2 * Math.PI));
            angle = baseAngle + 2 * Math.PI * Math.Max(0, turns);
        }

        public override Vector3D GetPosition(double jd) {
            double T = jd1 - jd0;
            double s = MathEx.clamp01((jd - jd0) / T);
            double r0 = p0.magnitude, r1 = p1.magnitude;
            double r;
            if (GetRadius != null)
                r = GetRadius(jd);
            else {
                double dr0 = Vector3D.Dot(v0, p0) / r0, dr1 = Vector3D.Dot(v1, p1) / r1;
                double s2 = s * s, s3 = s2 * s;
                r = r0 * (2 * s3 - 3 * s2 + 1) + dr0 * T * (s3 - 2 * s2 + s) + r1 * (-2 * s3 + 3 * s2) + dr1 * T * (s3 - s2);
            }
            Vector3D dir = QuaternionD.AngleAxis(angle * s, axis) * p0.normalized;
            // Tilts the plane over to the end point's height above it.
            Vector3D lift = axis * (Vector3D.Dot(p1.normalized, axis) * SmoothStep(s));
            return (dir + lift).normalized * r;
        }

        public override double OrbitPeriod(double jd) {
            return 2 * Math.PI * (jd1 - jd0) / Math.Max(angle, 1e-9);
        }
    }

    /// <summary>
    /// Arc of a conic through two points: pA at jdA and pB at jdB (either order), in the plane of
    /// the two points, turned by orbitFrame; the radius eases between the two distances.
    /// </summary>
    public class TwoPointEllipseBodyMath : BaseBodyMath {
        Vector3D p0, p1;
        double jd0, jd1;
        public QuaternionD orbitFrame = QuaternionD.identity;

        public TwoPointEllipseBodyMath(Vector3D pA, Vector3D pB, double jdA, double jdB) {
            if (jdA <= jdB) {
                p0 = pA; p1 = pB; jd0 = jdA; jd1 = jdB;
            } else {
                p0 = pB; p1 = pA; jd0 = jdB; jd1 = jdA;
            }
            MinValidDate = jd0;
            MaxValidDate = jd1;
        }

        public override Vector3D GetPosition(double jd) {
            double s = MathEx.clamp01((jd - jd0) / (jd1 - jd0));
            Vector3D a = p0.normalized, b = p1.normalized;
            Vector3D axis = Vector3D.Cross(a, b);
            if (axis.magnitude < 1e-12)
                axis = Vector3D.Cross(a, Vector3D.up);
            double angle = Math.Acos(MathEx.clamp(Vector3D.Dot(a, b), -1, 1));
            double r = p0.magnitude + (p1.magnitude - p0.magnitude) * SmoothStep(s);
            Vector3D dir = QuaternionD.AngleAxis(angle * s, axis) * a;
            return orbitFrame * (dir * r);
        }

        public override double OrbitPeriod(double jd) {
            return 2 * (jd1 - jd0);
        }
    }
}
