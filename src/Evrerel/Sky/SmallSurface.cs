/*
 * Sets the LOD loader's mesh and texture sources for a small body after the base configuration
 * runs. In high-quality projection it also rebuilds the mvp1 matrix from the distance between
 * viewer and body.
 */
using System.IO;
using UnityEngine;

namespace Evrerel.Sky
{
    public class SmallSurface : SolidSurface
    {
        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();
            EllipticalObject el = ObjectsDB.GetElliptical(solarObject.id);

            string texturesPath = PathManager.SmallSurfacePathPrefix();

            // A local bundle is used only for a custom model when streaming assets are off; every
            // other case uses the streaming bundle. Custom models load from the prefix folder
            // joined with TypeIdentifier and tag, and all others from Planets/Default.
            lodLoader.meshType = !PathManager.UseStreamingAssets && solarObject.ObjectModelType == ModelType.Custom ? ResourceSourceType.LocalAssetBundle : ResourceSourceType.StreamingAssetsAssetBundle;
            lodLoader.meshPath = solarObject.ObjectModelType == ModelType.Custom ? Path.Combine(texturesPath, Path.Combine(solarObject.TypeIdentifier, solarObject.tag)) : Path.Combine("Planets", "Default");


            // If the body has its own texture and streaming is off, streaming sources switch to
            // their local counterparts. In every other case, local sources switch to streaming
            // ones, and any other source type stays as configured.
            if (el.hasTexture && !PathManager.UseStreamingAssets)
            {
                switch (lodLoader.texturesType)
                {
                    case ResourceSourceType.StreamingAssetsAssetBundle:
                        lodLoader.texturesType = ResourceSourceType.LocalAssetBundle;
                        break;
                    case ResourceSourceType.StreamingAssetsFile:
                        lodLoader.texturesType = ResourceSourceType.LocalFile;
                        break;
                }
            }


            else
            {
                switch (lodLoader.texturesType)
                {
                    case ResourceSourceType.LocalAssetBundle:
                        lodLoader.texturesType = ResourceSourceType.StreamingAssetsAssetBundle;
                        break;
                    case ResourceSourceType.LocalFile:
                        lodLoader.texturesType = ResourceSourceType.StreamingAssetsFile;
                        break;
                }
            }
            lodLoader.texturesPath = el.hasTexture ? Path.Combine(texturesPath, Path.Combine(solarObject.TypeIdentifier, solarObject.tag)) : Path.Combine("Planets", "Default");


        }




        protected override void UpdateTransformation()
        {
            // Without high-quality projection, mvp1 is left unchanged here.
            if (SkyCoreBase.ProjectionHighQuality)
            {
                var direction = baseBody.bodyObject.Position - transform.position;
                double magnitude = Evrerel.MathLib.Vector3D.Distance(baseBody.bodyObject.Position, SkyCoreBase.Viewer.Position);
                double radius = baseBody.bodyObject.SurfaceRadius;
                // The depth range starts at the body's near surface and spans its diameter. For
                // example, a distance of 10 and a radius of 2 give zMin 8 and zMax 4.
                double zMin = magnitude - radius;
                double zMax = 2.0 * radius;
                SkyCoreBase.UpdateMatrix(ref mvp1, SkyCoreBase.Viewer.Position - direction, transform.localToWorldMatrix, zMin, zMax);
                meshRenderer.material.SetMatrix("mvp1", mvp1);
            }
        }




    }
}
