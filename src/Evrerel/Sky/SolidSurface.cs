/*
 * Base class for mesh-rendered bodies loaded through a LOD loader; when loading completes it
 * refreshes the matrix and then the material. A material refresh applies the keywords, the
 * local-space light direction, the main color with opacity and external alpha, and a shadow
 * intensity derived from the body's apparent pixel size. The render queue follows the order from
 * the body's transparent sort event.
 */
using UnityEngine;
using Evrerel.IO;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class SolidSurface : BaseLoadingSurface
    {
        public int RenderQueueOffset;
        protected float _shadow = 0.2f;

        public float Shadow
        {
            get { return _shadow; }
        }

        protected LodResourceLoaderObject lodLoader
        {
            // The as cast yields null when the loader is of another type.
            get { return loader as LodResourceLoaderObject; }
        }

        protected override void LoadingComplete(int lod)
        {
            UpdateTransformation();
            UpdateMaterial();
        }

        void OnEnable()
        {
            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }
        }
        void OnDisable()
        {
            if (baseBody != null)
            {
                baseBody.eventTransparentSort -= OnTransparentSorted;
            }
        }

        protected virtual void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            Material material = meshRenderer.sharedMaterial;
            // Orders sit ten slots apart above 2000. For example, an offset of 0 at order 3 gives
            // 2030.
            int order = 2000 + RenderQueueOffset + (info.order * 10);

            material.renderQueue = order;
        }

        protected override void UpdateMaterial()
        {
            Helper.SetKeywords(meshRenderer.sharedMaterial, keywordsOn, keywordsOff);
            UpdateLightDir(baseBody.bodyObject.LightDirection);
            Color color = mainColor;
            color.a *= opacity;
            // External alpha is skipped while the object has a landing mission for either the
            // current or the previous sky object.
            if (!solarObject.HasLandingMission(InfoState.skyObject) && !solarObject.HasLandingMission(InfoState.prevSkyObject))
            {
                color.a *= solarObject.ExternalAlpha;
            }
            UpdateColors(color);
            UpdateShadowIntensity(solarObject.baseObject, SkyCoreBase.Viewer.Position);
        }

        protected virtual void UpdateColors(Color color)
        {
            meshRenderer.material.SetColor("_Color", color);
        }

        protected virtual void UpdateShadowIntensity(BaseSolarObject obj, Vector3D observer)
        {
			double uniTan = SkyCoreBase.Viewer.UniversalTan;
            double pixelSize = SkyUtils.PixelSizeByRadius(InfoState.InfoScreenGap, uniTan, obj.Radius,
                Vector3D.Distance(observer, obj.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter)));
            double intensityScale = MagicMissionDistance;
            // The shadow is 0.2 at a pixel size of 1 or less and 0.5 at MagicMissionDistance or
            // more, linear in between. The shader receives (shadow, 1 - shadow), for example (0.2,
            // 0.8).
            _shadow = (float)(0.2 + 0.3 * MathEx.clamp((pixelSize - 1.0) / (intensityScale - 1.0), 0.0, 1.0));
            UpdateShadowIntensity(_shadow);
        }

        protected virtual void UpdateShadowIntensity(float shadow)
        {
            meshRenderer.material.SetVector("_ShadowIntensity", new Vector2(shadow, 1 - shadow));
        }

        protected virtual void UpdateLightDir(Vector3D light)
        {
            // The light direction is converted into this transform's local space before it goes to
            // the shader.
            meshRenderer.material.SetVector("_LightDir", transform.InverseTransformDirection(light));
        }
    }
}
