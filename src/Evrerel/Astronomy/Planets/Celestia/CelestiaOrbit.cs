using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
    /// <summary>
    /// Conic orbit (ellipse, parabola or hyperbola) from the pericentre distance, eccentricity,
    /// plane orientation and mean anomaly. Positions are in the unit of the pericentre distance,
    /// in frame coordinates laid out like the world frame: with the identity plane rotation the
    /// pericentre lies along -x (the ecliptic X axis), the motion starts towards -z and +y is the
    /// pole.
    /// </summary>
    public abstract class CelestiaOrbit {
        public double pericenterDistance;
        public double eccentricity;
        public double meanAnomalyAtEpoch;   // degrees
        public double epoch;                // JD
        public double period;               // days; for e >= 1 the time in which M grows by 360 degrees
        public QuaternionD orbitPlaneRotation = QuaternionD.identity;

        static readonly Vector3D P0 = new Vector3D(-1, 0, 0);
        static readonly Vector3D Q0 = new Vector3D(0, 0, -1);

        public virtual double Period {
            get { return period; }
        }

        /// <summary>
        /// Apocentre distance; for open orbits a few pericentre distances.
        /// </summary>
        public virtual double BoundingRadius {
            get {
                if (eccentricity < 1)
                    return pericenterDistance * (1 + eccentricity) / (1 - eccentricity);
                return pericenterDistance * 10;
            }
        }

        public double MeanAnomaly(double jd) {
            return meanAnomalyAtEpoch * MathEx.deg2rad + 2 * Math.PI / period * (jd - epoch);
        }

        public virtual Vector3D PositionAtTime(double jd) {
            return PositionAtMeanAnomaly(MeanAnomaly(jd));
        }

        public Vector3D PositionAtMeanAnomaly(double M) {
            double x, y;
            InPlane(pericenterDistance, eccentricity, M, out x, out y);
            return orbitPlaneRotation * (P0 * x + Q0 * y);
        }

        /// <summary>
        /// Solves Kepler's equation; x along the pericentre, y along the motion at the pericentre.
        /// For a parabola M is the right side of Barker's equation, tan(v/2) + tan(v/2)^3/3.
        /// </summary>
        public static void InPlane(double q, double e, double M, out double x, out double y) {
            if (e < 1) {
                double a = q / (1 - e);
                M = M - 2 * Math.PI * Math.Floor(M / (2 * Math.PI));
                double E = e < 0.8 ? M : Math.PI;
                for (int i = 0; i < 50; i++) {
                    double d = (E - e * Math.Sin(E) - M) / (1 - e * Math.Cos(E));
                    E -= d;
                    if (Math.Abs(d) < 1e-14) break;
                }
                x = a * (Math.Cos(E) - e);
                y = a * Math.Sqrt(1 - e * e) * Math.Sin(E);
            } else if (e > 1) {
                double a = q / (e - 1);
                double H = Math.Log(2 * Math.Abs(M) / e + 1.8) * Math.Sign(M);
                for (int i = 0; i < 100; i++) {
                    double d = (e * Math.Sinh(H) - H - M) / (e * Math.Cosh(H) - 1);
                    H -= d;
                    if (Math.Abs(d) < 1e-14) break;
                }
                x = a * (e - Math.Cosh(H));
                y = a * Math.Sqrt(e * e - 1) * Math.Sinh(H);
            } else {
                double B = 1.5 * M;
                double w = Math.Pow(B + Math.Sqrt(B * B + 1), 1.0 / 3.0);
                double s = w - 1 / w;
                x = q * (1 - s * s);
                y = 2 * q * s;
            }
        }

        /// <summary>
        /// Plane orientation from inclination, ascending node and argument of pericentre (degrees).
        /// </summary>
        public static QuaternionD PlaneRotation(double inclination, double ascendingNode, double argOfPericenter) {
            return QuaternionD.AngleAxis(-ascendingNode * MathEx.deg2rad, Vector3D.up)
                * QuaternionD.AngleAxis(inclination * MathEx.deg2rad, Vector3D.right)
                * QuaternionD.AngleAxis(-argOfPericenter * MathEx.deg2rad, Vector3D.up);
        }

        /// <summary>
        /// Plane orientation with the pericentre along direction, the plane turned about that
        /// direction by angle (radians): -pi/2 keeps the plane horizontal (normal +y).
        /// </summary>
        public static QuaternionD PlaneRotation(Vector3D direction, double angle) {
            Vector3D dir = direction.normalized;
            Vector3D flat = new Vector3D(dir.x, 0, dir.z);
            QuaternionD q = QuaternionD.identity;
            if (flat.magnitude > 1e-12) {
                // Turns the pericentre within the horizontal plane, then raises it.
                q = QuaternionD.FromToRotation(P0, flat.normalized);
            }
            q = QuaternionD.FromToRotation(q * P0, dir) * q;
            return QuaternionD.AngleAxis(angle + Math.PI / 2, dir) * q;
        }

        public void SetPlaneRotation(Vector3D direction, double angle) {
            orbitPlaneRotation = PlaneRotation(direction, angle);
        }
    }
}
