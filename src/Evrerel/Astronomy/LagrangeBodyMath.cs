using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    /// <summary>
    /// A point on the primary-secondary line at a Lagrange point (collinear L1/L2/L3), relative to
    /// the primary, plus an optional deviation (world units).
    /// </summary>
    public class LagrangeBodyMath : BaseBodyMath {
        public delegate Vector3D GetDeviationDelegate(double jd);

        /// <summary>
        /// Earth (with the Moon) to Sun mass ratio.
        /// </summary>
        public const double EarthToSunMassRatio = 3.0032888285434113e-06;

        IBodyMath primary, secondary;
        double coef;
        public GetDeviationDelegate GetDeviation;

        public LagrangeBodyMath(IBodyMath primary, IBodyMath secondary, double massRatio, double point, double scale) {
            this.primary = primary;
            this.secondary = secondary;
            coef = 1 + (PosCoef(massRatio, (int)point) - 1) * scale;
        }

        /// <summary>
        /// Distance of the point from the primary as a fraction of the primary-secondary
        /// distance (Hill approximation): L1 below 1, L2 above 1, L3 on the far side (negative).
        /// </summary>
        public static double PosCoef(double massRatio, int point) {
            double h = Math.Pow(massRatio / 3, 1.0 / 3.0);
            switch (point) {
                case 1: return 1 - h;
                case 2: return 1 + h;
                case 3: return -(1 + 5 * massRatio / 12);
            }
            return 1;
        }

        public override Vector3D GetPosition(double jd) {
            Vector3D p = RelativePosition(primary, secondary, jd) * coef;
            if (GetDeviation != null)
                p += GetDeviation(jd);
            return p;
        }

        public override double OrbitPeriod(double jd) {
            return secondary.OrbitPeriod(jd);
        }
    }

    /// <summary>
    /// Halo loop about a Sun-Earth Lagrange point, relative to the Earth: the centre lies on the
    /// Sun-Earth line at centreCoef of the Sun-Earth distance from the Sun; the loop of the given
    /// radius (world units) and period (days) is perpendicular to that line.
    /// </summary>
    public class HaloBodyMath : BaseBodyMath {
        IBodyMath earth;
        double startJD, centreCoef, radius, period, phase;
        public Func<double, double> GetCenter;
        public Func<double, double> GetRadius;

        public HaloBodyMath(IBodyMath earth, double startJD, double centreCoef, double radius, double period, double phase = 0) {
            this.earth = earth;
            this.startJD = startJD;
            this.centreCoef = centreCoef;
            this.radius = radius;
            this.period = period;
            this.phase = phase;
        }

        public override Vector3D GetPosition(double jd) {
            Vector3D sunToEarth = earth.GetPosition(jd);
            double c = GetCenter != null ? GetCenter(jd) : centreCoef;
            double r = GetRadius != null ? GetRadius(jd) : radius;
            Vector3D centre = sunToEarth * (c - 1);
            Vector3D along = sunToEarth.normalized;
            Vector3D side = Vector3D.Cross(Vector3D.up, along).normalized;
            Vector3D up = Vector3D.Cross(along, side).normalized;
            double a = 2 * Math.PI * (jd - startJD) / period + phase;
            return centre + (up * Math.Cos(a) + side * Math.Sin(a)) * r;
        }

        public override double OrbitPeriod(double jd) {
            return Math.Abs(period);
        }

        public override double OrbitSize(double jd) {
            return GetPosition(jd).magnitude;
        }
    }

    /// <summary>
    /// Blends one leg into another over [jd0, jd1]: the path of the second leg, turned and
    /// scaled at jd0 to start where the first leg ends, the turn easing out by jd1.
    /// </summary>
    public class MergeEllipseBodyMath : BaseBodyMath {
        IBodyMath parent, from, to;
        double jd0, jd1;
        bool ready;
        QuaternionD turn;
        double scale;

        public MergeEllipseBodyMath(IBodyMath parent, IBodyMath from, IBodyMath to, double jd0, double jd1) {
            this.parent = parent;
            this.from = from;
            this.to = to;
            this.jd0 = jd0;
            this.jd1 = jd1;
            MinValidDate = jd0;
            MaxValidDate = jd1;
        }

        public override Vector3D GetPosition(double jd) {
            if (!ready) {
                ready = true;
                Vector3D a = RelativePosition(parent, from, jd0);
                Vector3D b = RelativePosition(parent, to, jd0);
                turn = QuaternionD.FromToRotation(b, a);
                scale = b.magnitude > 0 ? a.magnitude / b.magnitude : 1;
            }
            double s = SmoothStep((jd - jd0) / (jd1 - jd0));
            Vector3D p = RelativePosition(parent, to, jd);
            return QuaternionD.Slerp(turn, QuaternionD.identity, s) * p * (scale * (1 - s) + s);
        }

        public override double OrbitPeriod(double jd) {
            return to.OrbitPeriod(jd);
        }
    }
}
