using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
    /// <summary>
    /// A planet or moon on mean Kepler elements with linear rates: a (km), e, inclination,
    /// ascending node, argument of pericentre, mean anomaly at epoch (degrees), their rates per
    /// day, in a fixed frame (ecliptic, or the plane of a pole for moons).
    /// </summary>
    public class MeanElementsBodyMath : BodyMath {
        double a, e, i, node, peri, m0, epoch;
        double da, de, di, dnode, dperi, n;
        QuaternionD frame;
        public Func<double, Vector3D> Correction;
        double minDate, maxDate;

        public MeanElementsBodyMath(double a, double e, double i, double node, double peri, double m0, double n,
            double epoch, QuaternionD frame, RotationModel rotation, double dnode = 0, double dperi = 0,
            double da = 0, double de = 0, double di = 0, double minDate = double.NegativeInfinity, double maxDate = double.PositiveInfinity)
            : base(null, rotation, EclipticFrame) {
            this.a = a; this.e = e; this.i = i; this.node = node; this.peri = peri; this.m0 = m0; this.n = n;
            this.epoch = epoch; this.frame = frame;
            this.dnode = dnode; this.dperi = dperi; this.da = da; this.de = de; this.di = di;
            this.minDate = minDate; this.maxDate = maxDate;
        }

        /// <summary>
        /// Planet from the JPL approximate elements (Standish): a (AU), e, I, mean longitude L,
        /// longitude of perihelion, ascending node (degrees), each with its rate per Julian century,
        /// J2000 ecliptic, valid 1800-2050.
        /// </summary>
        public static MeanElementsBodyMath Planet(double[] el, double[] rate, RotationModel rotation) {
            const double c = 36525.0;
            double au = AstroConstants.KmPerAu;
            return new MeanElementsBodyMath(el[0] * au, el[1], el[2], el[5], el[4] - el[5], el[3] - el[4],
                (rate[3] - rate[4]) / c, AstroConstants.J2000, QuaternionD.identity, rotation,
                rate[5] / c, (rate[4] - rate[5]) / c, rate[0] * au / c, rate[1] / c, rate[2] / c,
                2378496.5, 2469807.5);
        }

        public override double MinValidDate {
            get { return minDate; }
        }

        public override double MaxValidDate {
            get { return maxDate; }
        }

        public override bool Validate(double jd) {
            return jd >= minDate && jd <= maxDate;
        }

        /// <summary>
        /// For a moon locked to its planet: sets the mean anomaly at epoch so that the prime
        /// meridian of the rotation model (IAU: longitude 0 faces the planet) faces the planet at
        /// the epoch.
        /// </summary>
        public void PhaseFromRotation() {
            double best = 0, bestAngle = double.MaxValue;
            double start = m0;
            for (double step = 1; step > 1e-4; step /= 10) {
                double from = best - 10 * step;
                for (int k = 0; k <= (step == 1 ? 360 : 20); k++) {
                    double d = (step == 1 ? k : from + k * step);
                    m0 = start + d;
                    Vector3D lon0 = BodyRotation(this, epoch) * MathEx.LonLatDegToDecart(0, 0);
                    double angle = Vector3D.Angle(lon0, -KeplerPositionKm(epoch));
                    if (angle < bestAngle) {
                        bestAngle = angle;
                        best = d;
                    }
                }
            }
            m0 = start + best;
        }

        /// <summary>
        /// Position on the mean orbit in km, ecliptic world frame.
        /// </summary>
        public Vector3D KeplerPositionKm(double jd) {
            double t = jd - epoch;
            double ee = e + de * t;
            double aa = a + da * t;
            double x, y;
            CelestiaOrbit.InPlane(aa * (1 - ee), ee, (m0 + n * t) * MathEx.deg2rad, out x, out y);
            QuaternionD plane = CelestiaOrbit.PlaneRotation(i + di * t, node + dnode * t, peri + dperi * t);
            return frame * (plane * new Vector3D(-x, 0, -y));
        }

        public override Vector3D GetPosition(double jd) {
            Vector3D p = KeplerPositionKm(jd) * AstroConstants.kAU;
            if (Correction != null)
                p += Correction(jd);
            return p;
        }

        public override double OrbitPeriod(double jd) {
            return 360.0 / n;
        }

        public override double OrbitSize(double jd) {
            return a * (1 + e) * AstroConstants.kAU;
        }
    }
}
