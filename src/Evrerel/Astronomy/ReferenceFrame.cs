using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    /// <summary>
    /// The plane in which orbital elements are given: Orientation turns frame coordinates into
    /// world coordinates (ecliptic J2000, see IBodyMath).
    /// </summary>
    public class ReferenceFrame {
        QuaternionD orientation;

        public ReferenceFrame(QuaternionD orientation) {
            this.orientation = orientation;
        }

        protected ReferenceFrame() {
            orientation = QuaternionD.identity;
        }

        public virtual QuaternionD Orientation(double jd) {
            return orientation;
        }

        /// <summary>
        /// Frame of a plane given by the J2000 right ascension and declination of its pole
        /// (degrees); its x axis points at the plane's ascending node on the Earth's equator.
        /// </summary>
        public static QuaternionD PoleOrientation(double ra, double dec) {
            return QuaternionD.Conjugate(AstroConstants.J2000EquatorFrameRotD)
                * QuaternionD.AngleAxis(-(ra + 90) * MathEx.deg2rad, Vector3D.up)
                * QuaternionD.AngleAxis((90 - dec) * MathEx.deg2rad, Vector3D.right);
        }
    }

    /// <summary>
    /// The mean equator of a body at J2000, from its rotation model; the ecliptic if it has none.
    /// </summary>
    public class BodyMeanEquatorFrame : ReferenceFrame {
        IBodyMath body;

        public BodyMeanEquatorFrame(IBodyMath body) {
            this.body = body;
        }

        public override QuaternionD Orientation(double jd) {
            BodyMath bm = body as BodyMath;
            if (bm != null && bm.RotationModel != null)
                return bm.RotationModel.EquatorFrame(AstroConstants.J2000);
            return QuaternionD.identity;
        }
    }
}
