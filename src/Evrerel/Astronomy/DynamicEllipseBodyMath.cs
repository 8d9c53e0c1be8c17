/*
 * Computes a body's position on a Kepler orbit whose eccentricity, pericentre, inclination, plane
 * rotation, epoch mean anomaly and offset can each come from a callback instead of the fixed
 * EllipticalOrbit. Period scales the orbit's fixed period by the ratio of semi-major axes,
 * MeanAnomaly turns time into an angle on the orbit, and GetPosition places, rotates and scales
 * the point. Calling CalculateDynamicPeriods first makes MeanAnomaly integrate a changing period
 * rather than multiply elapsed time by the current one.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy {
    /// <summary>
    /// A Kepler ellipse whose elements change with time through optional callbacks: eccentricity,
    /// inclination (degrees), pericentre (km), mean anomaly at epoch (degrees), plane rotation,
    /// and an added offset (world units). The period follows the semi-major axis by Kepler's
    /// third law. With Epoches set, the mean anomaly counts from the start of the epoch interval
    /// holding the date.
    /// </summary>
    public class DynamicEllipseBodyMath : BaseBodyMath {
        public delegate double GetEccentricityDelegate(double jd);
        public delegate double GetInclinationDelegate(double jd);

        EllipticalOrbit orbit;
        ReferenceFrame frame;
        double a0;
        public List<double> Epoches;
        public GetEccentricityDelegate GetEccentricity;
        public GetInclinationDelegate GetInclination;
        public Func<double, double> GetPericenter;
        public Func<double, double> GetMeanAnomalyInEpoch;
        public Func<double, QuaternionD> GetPlaneRotation;
        public Func<double, Vector3D> GetCorrection;

        // Mean anomaly (degrees) accumulated over a time grid by CalculateDynamicPeriods.
        double[] phaseTable;
        double tableJD0, tableStep;

        public DynamicEllipseBodyMath(EllipticalOrbit orbit, ReferenceFrame ldFrame) {
            this.orbit = orbit;
            this.frame = ldFrame ?? BodyMath.EclipticFrame;
            // a0 is the semi-major axis of the fixed orbit; Period compares later axes against it.
            a0 = orbit.pericenterDistance / Math.Abs(1 - orbit.eccentricity);
        }

        double Eccentricity(double jd) {
            return GetEccentricity != null ? GetEccentricity(jd) : orbit.eccentricity;
        }

        double Pericenter(double jd) {
            return GetPericenter != null ? GetPericenter(jd) : orbit.pericenterDistance;
        }

        double Period(double jd) {
            // Kepler's third law: doubling the semi-major axis multiplies the period by 2^1.5,
            // about 2.83.
            double a = Pericenter(jd) / Math.Abs(1 - Eccentricity(jd));
            return orbit.period * Math.Pow(a / a0, 1.5);
        }

        public int EpochIndex(double jd) {
            if (Epoches == null || Epoches.Count == 0)
                return -1;
            // Linear scan that assumes Epoches is ascending. With {10, 20, 30}, jd 25 gives 1 and
            // jd 35 gives 2, while jd 5 gives 0, so dates before the first epoch still count from
            // it.
            int i = 0;
            while (i + 1 < Epoches.Count && jd >= Epoches[i + 1])
                i++;
            return i;
        }

        /// <summary>
        /// Integrates the mean motion over [jd0, jd1] so that a varying period moves the body
        /// on without jumps.
        /// </summary>
        public void CalculateDynamicPeriods(double jd0, double jd1) {
            int n = 2000;
            tableJD0 = jd0;
            tableStep = (jd1 - jd0) / n;
            phaseTable = new double[n + 1];
            // Midpoint rule: each of the 2000 steps adds the degrees covered at the period in the
            // middle of that step. So phaseTable[i] is the angle gained from jd0 to jd0 + i *
            // tableStep, with phaseTable[0] = 0. A second call replaces the table.
            for (int i = 1; i <= n; i++) {
                double t = jd0 + (i - 0.5) * tableStep;
                phaseTable[i] = phaseTable[i - 1] + 360.0 * tableStep / Period(t);
            }
        }

        double MeanAnomaly(double jd) {
            double m0 = GetMeanAnomalyInEpoch != null ? GetMeanAnomalyInEpoch(jd) : orbit.meanAnomalyAtEpoch;
            int index = EpochIndex(jd);
            double epoch = index >= 0 ? Epoches[index] : orbit.epoch;
            // Before the table starts, or when there is no table, the current period is applied to
            // the whole time since epoch.
            if (phaseTable != null && jd >= tableJD0) {
                double last = tableJD0 + tableStep * (phaseTable.Length - 1);
                // start is the angle at tableJD0, found with the period at tableJD0.
                double start = m0 + 360.0 * (tableJD0 - epoch) / Period(tableJD0);
                if (jd <= last) {
                    double x = (jd - tableJD0) / tableStep;
                    // Linear interpolation between grid points; the clamp keeps k + 1 in range
                    // when jd equals last. Example: x = 3.25 lands a quarter of the way from entry
                    // 3 to entry 4.
                    int k = Math.Min((int)x, phaseTable.Length - 2);
                    return start + phaseTable[k] + (phaseTable[k + 1] - phaseTable[k]) * (x - k);
                }
                // Past the end of the table, the last accumulated angle is extended with the
                // current period.
                return start + phaseTable[phaseTable.Length - 1] + 360.0 * (jd - last) / Period(jd);
            }
            return m0 + 360.0 * (jd - epoch) / Period(jd);
        }

        public override Vector3D GetPosition(double jd) {
            double e = Eccentricity(jd);
            double x, y;
            CelestiaOrbit.InPlane(Pericenter(jd), e, MeanAnomaly(jd) * MathEx.deg2rad, out x, out y);
            QuaternionD plane;
            // A full rotation callback takes precedence over an inclination callback; the
            // inclination callback keeps the orbit's fixed node and pericentre argument.
            if (GetPlaneRotation != null)
                plane = GetPlaneRotation(jd);
            else if (GetInclination != null)
                plane = CelestiaOrbit.PlaneRotation(GetInclination(jd), orbit.ascendingNode, orbit.argOfPericenter);
            else
                plane = orbit.orbitPlaneRotation;
            // In-plane coordinates map to (-x, 0, -y), are rotated into the orbit plane and then
            // by the frame at jd, and are scaled by AstroConstants.kAU. The correction is added
            // after scaling, so it is in world units.
            Vector3D p = frame.Orientation(jd) * (plane * new Vector3D(-x, 0, -y)) * AstroConstants.kAU;
            if (GetCorrection != null)
                p += GetCorrection(jd);
            return p;
        }

        public override double OrbitPeriod(double jd) {
            return Period(jd);
        }

        public override double OrbitSize(double jd) {
            double e = Eccentricity(jd);
            double q = Pericenter(jd);
            // For ellipses this is the apocentre distance q(1+e)/(1-e); for example q = 1 and e =
            // 0.5 give 3. Open orbits get ten times the pericentre instead.
            return (e < 1 ? q * (1 + e) / (1 - e) : q * 10) * AstroConstants.kAU;
        }
    }
}
