using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
    /// <summary>
    /// Heliocentric comet orbit from the pericentre distance (AU), eccentricity (elliptic,
    /// parabolic or hyperbolic), angles (degrees), time of pericentre (JD) and mean motion
    /// (degrees/day; when 0 it follows from the Sun's gravity). Positions are in km.
    /// </summary>
    public class CometOrbit : CelestiaOrbit {
        // Gaussian gravitational constant, radians per day for 1 AU.
        const double K = 0.01720209895;

        public CometOrbit(double pericenterDistance, double eccentricity, double inclination,
            double ascendingNode, double argOfPericenter, double timeOfPericenter, double meanMotion) {
            this.pericenterDistance = pericenterDistance * AstroConstants.KmPerAu;
            this.eccentricity = eccentricity;
            this.epoch = timeOfPericenter;
            this.meanAnomalyAtEpoch = 0;
            double n = meanMotion * MathEx.deg2rad;
            if (eccentricity == 1)
                n = K / Math.Sqrt(2 * pericenterDistance * pericenterDistance * pericenterDistance);
            else if (n <= 0) {
                double a = pericenterDistance / Math.Abs(1 - eccentricity);
                n = K / Math.Sqrt(a * a * a);
            }
            period = 2 * Math.PI / n;
            orbitPlaneRotation = PlaneRotation(inclination, ascendingNode, argOfPericenter);
        }
    }
}
