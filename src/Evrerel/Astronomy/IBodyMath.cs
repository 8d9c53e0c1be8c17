using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    /// <summary>
    /// Position and rotation of one body or trajectory leg. Positions are relative to the parent,
    /// in Earth radii, in the world frame (ecliptic J2000, +y the ecliptic pole, as SkyUtils maps
    /// it: x = -X, y = Z, z = -Y of the usual ecliptic axes). Rotations are right-handed
    /// (Celestia order: orientation = spin * equator orientation); callers convert them with
    /// QuaternionD.Rh2Lh.
    /// </summary>
    public interface IBodyMath {
        Vector3D GetPosition(double jd);
        double MinValidDate { get; }
        double MaxValidDate { get; }
        double RotationPeriod { get; }
        bool HasRotation();
        QuaternionD GetEquatorOrientation(double jd);
        QuaternionD GetSpin(double jd);
        double Curvature { get; }
        bool Validate(double jd);
        double OrbitPeriod(double jd);
        double OrbitSize(double jd);
        OrbitCache Cache { get; set; }
    }
}
