using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
    /// <summary>
    /// Celestia-style rotation, right-handed, in the Celestia axes (ecliptic X, ecliptic pole,
    /// -ecliptic Y): the equator orientation turns ecliptic vectors into the body's equator
    /// frame (pole +y), the spin turns about +y; body orientation = spin * equator.
    /// </summary>
    public abstract class RotationModel {
        public abstract double Period { get; }
        public abstract QuaternionD ComputeEquatorOrientation(double jd);
        public abstract QuaternionD ComputeSpin(double jd);

        /// <summary>
        /// The body's equator as a frame in world coordinates (see ReferenceFrame).
        /// </summary>
        public abstract QuaternionD EquatorFrame(double jd);
    }

    /// <summary>
    /// Rotation from the J2000 right ascension and declination of the north pole (degrees) and
    /// the prime meridian angle W = W0 + rate * (jd - J2000) (IAU style).
    /// </summary>
    public class PoleRotationModel : RotationModel {
        double ra, dec, raRate, decRate, w0, rate;

        public PoleRotationModel(double ra, double dec, double w0, double rate, double raRate = 0, double decRate = 0) {
            this.ra = ra;
            this.dec = dec;
            this.w0 = w0;
            this.rate = rate;
            this.raRate = raRate;
            this.decRate = decRate;
        }

        public override double Period {
            get { return 360.0 / Math.Abs(rate); }
        }

        void Pole(double jd, out double a, out double d) {
            double T = (jd - AstroConstants.J2000) / 36525.0;
            a = ra + raRate * T;
            d = dec + decRate * T;
        }

        public override QuaternionD ComputeEquatorOrientation(double jd) {
            double a, d;
            Pole(jd, out a, out d);
            // Body to ecliptic: Rx(-obliquity) * Ry(ra + 90) * Rx(90 - dec); the equator
            // orientation is its inverse.
            QuaternionD toWorld = QuaternionD.AngleAxis(-AstroConstants.J2000ObliquityDeg * MathEx.deg2rad, Vector3D.right)
                * QuaternionD.AngleAxis((a + 90) * MathEx.deg2rad, Vector3D.up)
                * QuaternionD.AngleAxis((90 - d) * MathEx.deg2rad, Vector3D.right);
            return QuaternionD.Conjugate(toWorld);
        }

        public override QuaternionD ComputeSpin(double jd) {
            double w = w0 + rate * (jd - AstroConstants.J2000);
            w = w - 360.0 * Math.Floor(w / 360.0);
            return QuaternionD.AngleAxis(-w * MathEx.deg2rad, Vector3D.up);
        }

        public override QuaternionD EquatorFrame(double jd) {
            double a, d;
            Pole(jd, out a, out d);
            return ReferenceFrame.PoleOrientation(a, d);
        }
    }
}
