using System;
using Evrerel.MathLib;
using Zeptomoby.OrbitTools;

namespace Evrerel.Astronomy {
    /// <summary>
    /// An Earth satellite propagated from its two-line elements. The TLE frame (TEME, the true
    /// equator of date) is taken as the J2000 equator.
    /// </summary>
    public class SatelliteBodyMath : BaseBodyMath {
        Zeptomoby.OrbitTools.Orbit orbit;

        public SatelliteBodyMath(Zeptomoby.OrbitTools.Orbit orbit) {
            this.orbit = orbit;
        }

        Eci Eci(double jd) {
            double utc = jd - AstroDate.DeltaT(jd) / 86400.0;
            return orbit.GetPosition((utc - orbit.EpochJD) * 1440.0);
        }

        public override Vector3D GetPosition(double jd) {
            Eci eci = Eci(jd);
            Vector3D equatorial = new Vector3D(-eci.X, eci.Z, -eci.Y) * AstroConstants.kAU;
            return BodyMath.EquatorFrame.Orientation(jd) * equatorial;
        }

        public CoordGeo GetCoordGeo(double jd) {
            return Eci(jd).ToGeo();
        }

        public override double OrbitPeriod(double jd) {
            return orbit.Period / 1440.0;
        }

        public override double OrbitSize(double jd) {
            return orbit.SemiMajorAxis * (1 + orbit.Eccentricity) * AstroConstants.kAU;
        }
    }
}
