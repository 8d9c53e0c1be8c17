/*
 * Loads a satellite's 3D model from an asset bundle on demand and keeps it oriented along its
 * flight direction, lit and tinted. Init must run before Load, because it points the loader at the
 * model path. LoadingComplete then sets the layer, pose and material, and Update refreshes the
 * lighting and color each frame once the loader is ready.
 */
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Object = UnityEngine.Object;
using System;
using System.IO;

namespace Evrerel.Sky
{
    public class SatelliteModelSurface : SatelliteSurface
    {
        public PrefabResourceLoaderObject prefabLoader;

        private SatelliteObject satelliteDBObject;

        private Color color;

        /// <summary>
        /// This hides the base Init. The bundle path is prefix/existing sourcePath/modelTag, and
        /// the Default model is used when the database entry or its modelTag is missing.
        /// </summary>
        public new void Init(SatelliteSolarObject satelliteObject, Transform parent)
        {
            base.Init(satelliteObject, parent);

            satelliteDBObject = ObjectsDB.GetSatellite(satelliteObject.id);

            prefabLoader.LoadingComplete = LoadingComplete;
            string path = PathManager.SatelliteModelPathPrefix();

            prefabLoader.sourceType =
                PathManager.UseStreamingAssets ? ResourceSourceType.StreamingAssetBundle : ResourceSourceType.ResourceAssetBundle;

            bool useDefaultModel = satelliteDBObject == null || string.IsNullOrEmpty(satelliteDBObject.modelTag);
            prefabLoader.sourcePath = Path.Combine(path, Path.Combine(prefabLoader.sourcePath, !useDefaultModel ? satelliteDBObject.modelTag : "Default"));
        }

        public float PixelSize
        {
            get
            {
                // This is computed on each read: the viewer's field of view for this satellite is
                // halved and converted to radians, its tangent is taken, and the result is
                // combined with SurfaceRadius and distance into an on-screen size in pixels.
                double distance = Vector3D.Distance(satelliteObject.position, SkyCoreBase.Viewer.Position);
                double t = Math.Tan(SkyCoreBase.Viewer.TargetFov(satelliteObject) / 2 * (Math.PI / 180));
                return SkyUtils.PixelSizeByRadius(SkyCoreBase.Viewer.UniversalHeight, t, satelliteObject.SurfaceRadius, distance);
            }
        }

        public override void UpdateTransformation()
        {
            QuaternionD deviceRotation = satelliteDBObject != null ? (QuaternionD)satelliteDBObject.baseRotation : QuaternionD.identity;
            double JD = TimeManager.Instance.JD;
            SolarOrbit orbit = satelliteObject.baseObject.OrbitByJD(JD);
            // Sampling a point one thousandth of an orbital period ahead gives the direction of
            // motion. The model faces that direction with its up axis toward the satellite's
            // position vector, and then the database's base rotation for the model is applied.
            Vector3D position = satelliteObject.GetPosition(JD + orbit.orbit.OrbitPeriod(JD) / 1000d, Vector3D.zero);
            Vector3D direction = position - satelliteObject.realPosition;
            transform.localRotation = QuaternionD.LookRotation(direction.normalized, satelliteObject.position.normalized) * deviceRotation;
            // The model is scaled to SurfaceRadius, the same radius that PixelSize uses.
            transform.localScale = Vector3.one * (float)satelliteObject.SurfaceRadius;
            base.UpdateTransformation();
        }

        protected override void Update()
        {
            base.Update();
            if (prefabLoader.IsReady)
            {
                UpdateMaterial();
            }
        }

        public void Load()
        {
            prefabLoader.LoadResources();
        }

        public void Unload()
        {
            prefabLoader.UnloadResources();
        }

        public void LoadingComplete(int lod)
        {
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            UpdateTransformation();
            UpdateMaterial();
        }

        private void UpdateMaterial()
        {
            // The light points from the satellite toward the coordinate origin and is converted
            // into the model's local space for every material.
            Vector3D lightDir = -satelliteObject.realPosition;
            Vector3 invertLight = transform.InverseTransformDirection(lightDir.normalized);
            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively((Material x) => { x.SetVector("_LightDir", invertLight); });
            UpdateColor(color);
        }

        public override void UpdateColor(Color color)
        {
            // The color is kept so that UpdateMaterial can reapply it after a later load; before
            // loading, it is only stored.
            this.color = color;
            if (prefabLoader.IsReady)
            {
                prefabLoader.lodGameObject.transform.UpdateMaterialRecursively((Material x) => { x.SetColor("_Color", color); });
            }
        }

        public override bool IsReady
        {
            get { return prefabLoader.IsReady;}
        }
    }
}
