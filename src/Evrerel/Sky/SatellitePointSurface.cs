/*
 * Renders a satellite as a sprite that faces the viewer and keeps a fixed apparent size. Each
 * Update rescales the shader for the screen height and rescales the transform for the current
 * distance.
 */
using Evrerel.Astronomy;
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky
{
    public class SatellitePointSurface : SatelliteSurface
    {
        public float PixelSize
        {
            get { return 8f; } //px
        }

        void Start()
        {
            IsReady = true;
        }
        
        protected override void Update()
        {
            base.Update();
            UpdateMaterial();
        }

        void UpdateMaterial() 
        {
            meshRenderer.sharedMaterial.SetFloat("_Scale", PixelSize * Utils.PixelScale(1) / Screen.height);
        }

        public override void UpdateTransformation()
        {
            transform.localRotation = QuaternionD.LookRotation(satelliteObject.GetDirection(SkyCoreBase.Viewer), Vector3D.up);
            UpdateScale();
            base.UpdateTransformation();
        }

        void UpdateScale()
        {
            // This is the world radius that projects to four times the satellite's PixelSize at
            // its distance; for example, it is 32 px while SatelliteGameObject reports the point's
            // 8 px.
            Size = SkyUtils.RadiusByPixelSize(SkyCoreBase.Viewer.Height, SkyCoreBase.Viewer.Tan, Vector3D.Distance(satelliteObject.position, SkyCoreBase.Viewer.Position), satelliteObject.PixelSize * 4);
            transform.localScale = Vector3.one * Size;
        }
    }
}
