using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
    /// <summary>
    /// Rotation about a fixed pole: pole right ascension and declination (degrees, J2000
    /// equatorial when equatorial is true, else ecliptic longitude and latitude) and period in
    /// days.
    /// </summary>
    public class SimpleRotationModel : PoleRotationModel {
        public SimpleRotationModel(double poleRa, double poleDec, float period, bool equatorial)
            : base(equatorial ? poleRa : EclipticToRa(poleRa, poleDec), equatorial ? poleDec : EclipticToDec(poleRa, poleDec), 0, 360.0 / period) {
        }

        static double EclipticToRa(double lon, double lat) {
            double e = AstroConstants.J2000ObliquityDeg * MathEx.deg2rad, l = lon * MathEx.deg2rad, b = lat * MathEx.deg2rad;
            return Math.Atan2(Math.Sin(l) * Math.Cos(e) - Math.Tan(b) * Math.Sin(e), Math.Cos(l)) / MathEx.deg2rad;
        }

        static double EclipticToDec(double lon, double lat) {
            double e = AstroConstants.J2000ObliquityDeg * MathEx.deg2rad, l = lon * MathEx.deg2rad, b = lat * MathEx.deg2rad;
            return Math.Asin(Math.Sin(b) * Math.Cos(e) + Math.Cos(b) * Math.Sin(e) * Math.Sin(l)) / MathEx.deg2rad;
        }
    }
}
