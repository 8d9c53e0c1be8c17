/*
 * Base class for a satellite's visual surfaces: it parents each surface under the satellite's
 * object and re-runs UpdateTransformation on every Update. Subclasses set rotation and scale first
 * and then call this base. In high-quality projection mode, the base builds a projection matrix
 * for the object and pushes it to all of its materials.
 */
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky
{
    public class SatelliteSurface : MonoBehaviour
    {
        public MeshRenderer meshRenderer;

        protected SatelliteSolarObject satelliteObject;
        protected bool _isVisible;
        protected float _size;
        protected Matrix4x4 mvp1 = Matrix4x4.identity;

        public void Init(SatelliteSolarObject satelliteObject, Transform parent)
        {
            this.satelliteObject = satelliteObject;
            transform.parent = parent;
        }

        public virtual bool IsReady { get; protected set; }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set 
            { 
                _isVisible = value;
            }
        }

        public float Size
        {
            get { return _size; }
            set 
            { 
                _size = value;
            }
        }

        protected virtual void Update()
        {
            SurfaceUpdate();
        }

        public virtual void UpdateColor(Color color)
        {
            // Reading meshRenderer.material gives this renderer its own material instance rather
            // than changing a shared one.
            meshRenderer.material.SetColor("_Color", color);
        }

        void SurfaceUpdate()
        {
            UpdateTransformation();
        }

        public virtual void UpdateTransformation()
        {
            if (SkyCoreBase.ProjectionHighQuality)
            {
                // The offset between the world and satellite positions is added to the viewer
                // position, and the near and far planes are fitted to five times the surface
                // radius before the resulting matrix is set as mvp1.
                Vector3D center = (Vector3D)transform.position - satelliteObject.position;
                double nearPlane = 0;
                double farPlane = 0;
                OrbitTrajectoryObject.GetLocalNearFar(transform.position, SkyCoreBase.Viewer, satelliteObject.SurfaceRadius * 5, ref nearPlane, ref farPlane);
                SkyCoreBase.UpdateMatrix(ref mvp1, SkyCoreBase.Viewer.Position + center, transform.localToWorldMatrix, nearPlane, farPlane);
                transform.UpdateMaterialRecursively((x) => x.SetMatrix("mvp1", mvp1));
            }
        }
    }
}
