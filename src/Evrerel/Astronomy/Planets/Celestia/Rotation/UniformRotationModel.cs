/*
 * Models a body that spins at a constant rate about a fixed equator. Inclination and ascending
 * node alone set the equator's tilt, so both equator methods ignore jd. ComputeSpin turns about +y
 * by the full angle elapsed since epoch, plus the meridian offset.
 */
using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia.Rotation {
    /// <summary>
    /// Celestia's uniform rotation: period (days), meridian offset at epoch (degrees), epoch (JD),
    /// and the equator's inclination and ascending node on the ecliptic (degrees).
    /// </summary>
    public class UniformRotationModel : RotationModel {
        double period, offset, epoch, inclination, ascendingNode;

        public UniformRotationModel(double period, double offset, double epoch, double inclination = 0, double ascendingNode = 0) {
            this.period = period;
            this.offset = offset;
            this.epoch = epoch;
            this.inclination = inclination;
            this.ascendingNode = ascendingNode;
        }

        public override double Period {
            get { return period; }
        }

        public override QuaternionD ComputeEquatorOrientation(double jd) {
            return QuaternionD.AngleAxis(-inclination * MathEx.deg2rad, Vector3D.right)
                * QuaternionD.AngleAxis(-ascendingNode * MathEx.deg2rad, Vector3D.up);
        }

        public override QuaternionD ComputeSpin(double jd) {
            double rotations = (jd - epoch) / period;
            // Keeps only the fraction of a turn. For example, 2.5 days at period 1 gives 0.5, or π
            // radians, and -0.25 gives 0.75.
            rotations -= Math.Floor(rotations);
            return QuaternionD.AngleAxis(-(rotations * 2 * Math.PI + offset * MathEx.deg2rad), Vector3D.up);
        }

        public override QuaternionD EquatorFrame(double jd) {
            // Applies the inclination about x first, then the node turn about y.
            return QuaternionD.AngleAxis(-ascendingNode * MathEx.deg2rad, Vector3D.up)
                * QuaternionD.AngleAxis(inclination * MathEx.deg2rad, Vector3D.right);
        }
    }
}
