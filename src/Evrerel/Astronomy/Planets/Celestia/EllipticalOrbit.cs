using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
    /// <summary>
    /// Kepler orbit: pericentre distance (km), eccentricity, inclination, ascending node,
    /// argument of pericentre and mean anomaly at epoch (degrees), period (days), epoch (JD).
    /// </summary>
    public class EllipticalOrbit : CelestiaOrbit {
        public double inclination, ascendingNode, argOfPericenter;

        public EllipticalOrbit(double pericenterDistance, double eccentricity, double inclination,
            double ascendingNode, double argOfPericenter, double meanAnomalyAtEpoch,
            double period, double epoch, bool unused = false) {
            this.pericenterDistance = pericenterDistance;
            this.eccentricity = eccentricity;
            this.meanAnomalyAtEpoch = meanAnomalyAtEpoch;
            this.period = period;
            this.epoch = epoch;
            this.inclination = inclination;
            this.ascendingNode = ascendingNode;
            this.argOfPericenter = argOfPericenter;
            orbitPlaneRotation = PlaneRotation(inclination, ascendingNode, argOfPericenter);
        }

        public EllipticalOrbit(EllipticalOrbit other) {
            pericenterDistance = other.pericenterDistance;
            eccentricity = other.eccentricity;
            meanAnomalyAtEpoch = other.meanAnomalyAtEpoch;
            period = other.period;
            epoch = other.epoch;
            inclination = other.inclination;
            ascendingNode = other.ascendingNode;
            argOfPericenter = other.argOfPericenter;
            orbitPlaneRotation = other.orbitPlaneRotation;
        }
    
        /// <summary>
        /// The conic through a state: position r (km) and velocity v (km/day) in frame
        /// coordinates at jd, about a centre of gravitational parameter gm (km^3/day^2).
        /// </summary>
        public static EllipticalOrbit FromState(Vector3D r, Vector3D v, double gm, double jd) {
            Vector3D h = Vector3D.Cross(r, v);
            double rm = r.magnitude;
            Vector3D evec = Vector3D.Cross(v, h) / gm - r / rm;
            double e = evec.magnitude;
            double energy = v.sqrMagnitude / 2 - gm / rm;
            double q = h.sqrMagnitude / gm / (1 + e);
            Vector3D P = e > 1e-9 ? evec / e : r / rm;
            Vector3D Q = Vector3D.Cross(h, P).normalized;
            // True anomaly, then mean anomaly.
            double nu = Math.Atan2(Vector3D.Dot(r, Q), Vector3D.Dot(r, P));
            double M, period;
            if (e < 1) {
                double a = -gm / (2 * energy);
                double E = 2 * Math.Atan(Math.Sqrt((1 - e) / (1 + e)) * Math.Tan(nu / 2));
                M = E - e * Math.Sin(E);
                period = 2 * Math.PI * Math.Sqrt(a * a * a / gm);
            } else if (e > 1) {
                double a = gm / (2 * energy);
                double H = 2 * MathAtanh(Math.Sqrt((e - 1) / (e + 1)) * Math.Tan(nu / 2));
                M = e * Math.Sinh(H) - H;
                period = 2 * Math.PI * Math.Sqrt(a * a * a / gm);
            } else {
                double s = Math.Tan(nu / 2);
                M = s + s * s * s / 3;
                period = 2 * Math.PI / Math.Sqrt(gm / (2 * q * q * q));
            }
            EllipticalOrbit orbit = new EllipticalOrbit(q, e, 0, 0, 0, M / MathEx.deg2rad, period, jd);
            // The plane rotation takes the canonical pericentre (-x) to P and the canonical start
            // of the motion (-z) to Q; it takes +y to Q x P.
            orbit.orbitPlaneRotation = QuaternionD.LookRotation(-Q, Vector3D.Cross(Q, P));
            return orbit;
        }

        static double MathAtanh(double x) {
            return 0.5 * Math.Log((1 + x) / (1 - x));
        }
    }
}
