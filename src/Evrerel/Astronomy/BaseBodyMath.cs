using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    public abstract class BaseBodyMath : IBodyMath {
        double minValidDate = double.NegativeInfinity;
        double maxValidDate = double.PositiveInfinity;

        public virtual double MinValidDate {
            get { return minValidDate; }
            set { minValidDate = value; }
        }

        public virtual double MaxValidDate {
            get { return maxValidDate; }
            set { maxValidDate = value; }
        }

        public OrbitCache Cache { get; set; }

        public abstract Vector3D GetPosition(double jd);

        public virtual double RotationPeriod {
            get { return double.PositiveInfinity; }
        }

        public virtual bool HasRotation() {
            return false;
        }

        public virtual QuaternionD GetEquatorOrientation(double jd) {
            return QuaternionD.identity;
        }

        public virtual QuaternionD GetSpin(double jd) {
            return QuaternionD.identity;
        }

        public virtual double Curvature {
            get { return 1.0; }
        }

        public virtual bool Validate(double jd) {
            return jd >= MinValidDate && jd <= MaxValidDate;
        }

        /// <summary>
        /// Trajectory legs have no period: the length of the leg stands in for it.
        /// </summary>
        public virtual double OrbitPeriod(double jd) {
            double span = MaxValidDate - MinValidDate;
            return double.IsInfinity(span) || double.IsNaN(span) ? 365.25 : span;
        }

        public virtual double OrbitSize(double jd) {
            return GetPosition(jd).magnitude;
        }

        /// <summary>
        /// Position of body relative to parent: through both caches when they exist (the two may
        /// have different parents), else the body's own parent-relative position.
        /// </summary>
        public static Vector3D RelativePosition(IBodyMath parent, IBodyMath body, double jd) {
            if (parent != null && body.Cache != null && parent.Cache != null)
                return body.Cache.GetRealPositionFromCache(jd) - parent.Cache.GetRealPositionFromCache(jd);
            return body.GetPosition(jd);
        }

        /// <summary>
        /// Position and velocity (world units per day) of body relative to parent at jd; the
        /// velocity is a one-sided difference, forwards or backwards, so that it stays inside
        /// the body's time span.
        /// </summary>
        public static void State(IBodyMath parent, IBodyMath body, double jd, bool forward, out Vector3D pos, out Vector3D vel) {
            const double h = 1.0 / 1440;
            pos = RelativePosition(parent, body, jd);
            Vector3D other = RelativePosition(parent, body, forward ? jd + h : jd - h);
            vel = forward ? (other - pos) / h : (pos - other) / h;
        }

        /// <summary>
        /// Cubic Hermite curve from p0 (velocity v0) to p1 (velocity v1) over duration days, at
        /// s in 0..1.
        /// </summary>
        public static Vector3D Hermite(Vector3D p0, Vector3D v0, Vector3D p1, Vector3D v1, double duration, double s) {
            double s2 = s * s, s3 = s2 * s;
            return p0 * (2 * s3 - 3 * s2 + 1) + v0 * ((s3 - 2 * s2 + s) * duration)
                + p1 * (-2 * s3 + 3 * s2) + v1 * ((s3 - s2) * duration);
        }

        public static double SmoothStep(double s) {
            s = s < 0 ? 0 : (s > 1 ? 1 : s);
            return s * s * (3 - 2 * s);
        }

        /// <summary>
        /// Body-fixed to world rotation of a body (identity without a rotation model).
        /// </summary>
        public static QuaternionD BodyRotation(IBodyMath body, double jd) {
            if (body == null || !body.HasRotation())
                return QuaternionD.identity;
            return QuaternionD.Rh2Lh2(QuaternionD.Conjugate(body.GetSpin(jd) * body.GetEquatorOrientation(jd)));
        }
    }
}
