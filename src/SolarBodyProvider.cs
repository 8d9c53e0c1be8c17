/*
 * Adapts a SolarObject to IBodyProvider. Position, rotation at the current JD and radius come from
 * the object; LOD, pixel size and surface radius come from the viewer; lighting comes from the
 * sun. When the object's orbit at construction time is Stationary, CalculateMatrix offsets the
 * view by a quarter unit upward, rotated and scaled by the transform.
 */
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;

public class SolarBodyProvider : IBodyProvider {
    SolarObject solarObject;
    Vector3 shift;

    public SolarBodyProvider(SolarObject solarObject) {
        this.solarObject = solarObject;

        // check is stationary
        if (solarObject != null && solarObject.baseObject.OrbitByJD(TimeManager.Instance.JD).orbitType == SolarOrbit.OrbitType.Stationary) {
            // Evaluated only once, when the provider is constructed.
            shift = Vector3.up * 0.25f; // to look at model better
        }
    }


#region IBodyProvider methods
    public virtual int LODNumber() {
        return SkyCoreBase.Viewer.LODNumber(solarObject);
    }

    public void CalculateMatrix(ref Matrix4x4 mvp1, Transform transform) {
        // The shift is rotated into world orientation and scaled by the magnitude of the
        // transform's scale. For example, localScale (2,2,2) has a magnitude of about 3.46, which
        // turns 0.25 into roughly 0.87. Non-stationary objects get a zero shift.
        BaseBody.CalculateMatrix(ref mvp1, solarObject, transform, (Vector3D)(transform.rotation * shift * transform.localScale.magnitude), true);
    }

    public Vector3D Position {
        get { return solarObject.position; }
    }

    public QuaternionD Rotation {
        get { return solarObject.baseObject.GetLocalRotation(TimeManager.Instance.JD); }
    }

    public Vector3D LightPosition {
        get { return Objects.sun.position; }
    }

    public Vector3D LightDirection {
        get {
            Vector3D dir = LightPosition - Position;
            // Unit vector pointing from the body toward the sun.
            return dir.normalized;
        }
    }

    public float PixelSize {
        get { return SkyCoreBase.Viewer.PixelSize(solarObject); }
    }

    public double SurfaceRadius {
        get { return SkyCoreBase.Viewer.SurfaceRadius(solarObject); }
    }

    public double Radius {
        get { return solarObject.baseObject.Radius; }
    }

    public float CurrentRadiusScale {
        get { return solarObject.currentRadiusScale; }
    }

    /// <summary>
    /// This provider always reports true.
    /// </summary>
    public bool UseFakeDistance {
        get { return true; }
    }

#endregion
}
