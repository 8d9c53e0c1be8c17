using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    /// <summary>
    /// Cubic Hermite leg, relative to parent, from a start state at jd0 to an end state at jd1;
    /// states taken from bodies are read when the leg is first evaluated.
    /// </summary>
    public class TwoPointSplineBodyMath : BaseBodyMath {
        protected IBodyMath parent, fromBody, toBody;
        protected Vector3D p0, v0, p1, v1;
        protected double jd0, jd1;
        bool ready;

        public TwoPointSplineBodyMath(IBodyMath parent, IBodyMath fromBody, IBodyMath toBody, double jd0, double jd1) {
            this.parent = parent;
            this.fromBody = fromBody;
            this.toBody = toBody;
            Span(jd0, jd1);
        }

        public TwoPointSplineBodyMath(IBodyMath parent, IBodyMath fromBody, Vector3D p1, Vector3D v1, double jd0, double jd1) {
            this.parent = parent;
            this.fromBody = fromBody;
            this.p1 = p1;
            this.v1 = v1;
            Span(jd0, jd1);
        }

        public TwoPointSplineBodyMath(IBodyMath parent, Vector3D p0, Vector3D v0, Vector3D p1, Vector3D v1, double jd0, double jd1) {
            this.parent = parent;
            this.p0 = p0;
            this.v0 = v0;
            this.p1 = p1;
            this.v1 = v1;
            Span(jd0, jd1);
        }

        protected TwoPointSplineBodyMath(IBodyMath parent, double jd0, double jd1) {
            this.parent = parent;
            Span(jd0, jd1);
        }

        void Span(double jd0, double jd1) {
            this.jd0 = jd0;
            this.jd1 = jd1;
            MinValidDate = jd0;
            MaxValidDate = jd1;
        }

        public static void SetStartXS(IBodyMath parent, IBodyMath body, double jd, out Vector3D position, out Vector3D velocity) {
            State(parent, body, jd, true, out position, out velocity);
        }

        public static void SetFinishXS(IBodyMath parent, IBodyMath body, double jd, out Vector3D position, out Vector3D velocity) {
            State(parent, body, jd, false, out position, out velocity);
        }

        protected virtual void Prepare() {
            if (fromBody != null)
                SetFinishXS(parent, fromBody, jd0, out p0, out v0);
            if (toBody != null)
                SetStartXS(parent, toBody, jd1, out p1, out v1);
        }

        protected void EnsureReady() {
            if (!ready) {
                ready = true;
                Prepare();
            }
        }

        public override Vector3D GetPosition(double jd) {
            EnsureReady();
            double T = jd1 - jd0;
            double s = T > 0 ? MathEx.clamp01((jd - jd0) / T) : 1;
            return Hermite(p0, v0, p1, v1, T, s);
        }

        public override double OrbitPeriod(double jd) {
            return Math.Abs(jd1 - jd0);
        }
    }

    /// <summary>
    /// Cubic Bezier leg between two bodies; the handles reach the given fractions of the leg
    /// along each end velocity.
    /// </summary>
    public class BezierBodyMath : TwoPointSplineBodyMath {
        double h0, h1;

        public BezierBodyMath(IBodyMath parent, IBodyMath fromBody, IBodyMath toBody, double jd0, double jd1, double h0, double h1)
            : base(parent, fromBody, toBody, jd0, jd1) {
            this.h0 = h0;
            this.h1 = h1;
        }

        public override Vector3D GetPosition(double jd) {
            EnsureReady();
            double T = jd1 - jd0;
            double s = T > 0 ? MathEx.clamp01((jd - jd0) / T) : 1;
            Vector3D c0 = p0 + v0 * (T * h0);
            Vector3D c1 = p1 - v1 * (T * h1);
            double r = 1 - s;
            return p0 * (r * r * r) + c0 * (3 * r * r * s) + c1 * (3 * r * s * s) + p1 * (s * s * s);
        }
    }

    /// <summary>
    /// Transfer arc between the Earth and the Moon (or a halo orbit): a Hermite leg whose end
    /// tangents are scaled by lit (1 = the bodies' own velocities).
    /// </summary>
    public class ApolloTwoPointBodyMath : TwoPointSplineBodyMath {
        double lit;

        public ApolloTwoPointBodyMath(IBodyMath parent, IBodyMath fromBody, IBodyMath toBody, double jd0, double jd1, double lit = 1)
            : base(parent, fromBody, toBody, jd0, jd1) {
            this.lit = lit;
        }

        public ApolloTwoPointBodyMath(IBodyMath parent, IBodyMath fromBody, Vector3D p1, Vector3D v1, double jd0, double jd1, double lit)
            : base(parent, fromBody, p1, v1, jd0, jd1) {
            this.lit = lit;
        }

        /// <summary>
        /// From a given state to toBody, arriving at insertionJD. The drift limits are kept for
        /// the callers; the arc always meets toBody exactly at insertionJD.
        /// </summary>
        public ApolloTwoPointBodyMath(IBodyMath parent, Vector3D p0, Vector3D v0, IBodyMath toBody, double jd0,
            double insertionJD, double maxAzimuthDrift, double maxTimeDrift)
            : base(parent, jd0, insertionJD) {
            this.p0 = p0;
            this.v0 = v0;
            this.toBody = toBody;
            this.lit = 1;
        }

        protected override void Prepare() {
            base.Prepare();
            v0 = v0 * lit;
            v1 = v1 * lit;
        }
    }
}
