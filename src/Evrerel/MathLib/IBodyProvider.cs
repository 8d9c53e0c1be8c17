using UnityEngine;

namespace Evrerel.MathLib {
    /// <summary>
    /// What a body renderer needs from its body: pose and light in world units (Earth radii),
    /// sizes, level of detail and its projection matrix.
    /// </summary>
    public interface IBodyProvider {
        Vector3D Position { get; }
        QuaternionD Rotation { get; }
        Vector3D LightPosition { get; }
        Vector3D LightDirection { get; }
        float PixelSize { get; }
        double SurfaceRadius { get; }
        double Radius { get; }
        float CurrentRadiusScale { get; }
        bool UseFakeDistance { get; }
        int LODNumber();
        void CalculateMatrix(ref Matrix4x4 mvp1, Transform transform);
    }
}
