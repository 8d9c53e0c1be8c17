using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy {
    /// <summary>
    /// A body on a Kepler orbit (elements in km, degrees and days) with an optional rotation model.
    /// The third argument is the body frame; the last is the orbit frame (OrbitBuilder.CreateOrbiting
    /// passes its orbitFrame there), or the parent body, whose orbit is then given on the ecliptic
    /// (as the database's asteroid elements and the hard-coded ecliptic orbits beside them are).
    /// Positions use the orbit frame only.
    /// </summary>
    public class BodyMath : BaseBodyMath {
        public static readonly ReferenceFrame EclipticFrame = new ReferenceFrame(QuaternionD.identity);
        /// <summary>
        /// The Earth's mean equator and equinox of J2000.
        /// </summary>
        public static readonly ReferenceFrame EquatorFrame = new ReferenceFrame(QuaternionD.Conjugate(AstroConstants.J2000EquatorFrameRotD));

        protected CelestiaOrbit orbit;
        protected ReferenceFrame orbitFrame;
        public RotationModel RotationModel;

        public BodyMath(CelestiaOrbit orbit, RotationModel rotationModel, ReferenceFrame bodyFrame, IBodyMath parent)
            : this(orbit, rotationModel, EclipticFrame) {
        }

        public BodyMath(CelestiaOrbit orbit, RotationModel rotationModel, ReferenceFrame bodyFrame, ReferenceFrame orbitFrame)
            : this(orbit, rotationModel, orbitFrame) {
        }

        public BodyMath(CelestiaOrbit orbit, RotationModel rotationModel, IBodyMath parent)
            : this(orbit, rotationModel, EclipticFrame) {
        }

        protected BodyMath(CelestiaOrbit orbit, RotationModel rotationModel, ReferenceFrame orbitFrame) {
            this.orbit = orbit;
            this.RotationModel = rotationModel;
            this.orbitFrame = orbitFrame ?? EclipticFrame;
        }

        public override Vector3D GetPosition(double jd) {
            return orbitFrame.Orientation(jd) * (orbit.PositionAtTime(jd) * AstroConstants.kAU);
        }

        public override double OrbitPeriod(double jd) {
            return orbit.Period;
        }

        public override double OrbitSize(double jd) {
            return orbit.BoundingRadius * AstroConstants.kAU;
        }

        public override double RotationPeriod {
            get { return RotationModel != null ? RotationModel.Period : double.PositiveInfinity; }
        }

        public override bool HasRotation() {
            return RotationModel != null;
        }

        public override QuaternionD GetEquatorOrientation(double jd) {
            return RotationModel != null ? RotationModel.ComputeEquatorOrientation(jd) : QuaternionD.identity;
        }

        public override QuaternionD GetSpin(double jd) {
            return RotationModel != null ? RotationModel.ComputeSpin(jd) : QuaternionD.identity;
        }
    }
}
