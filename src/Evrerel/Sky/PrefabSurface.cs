/*
 * Renders a body from a loaded prefab hierarchy instead of a single mesh. Every material value
 * that SolidSurface would set on its renderer is pushed instead to each material under the
 * prefab's root, through Utils.UpdateMaterialRecursively. Loading is delegated to prefabLoader.
 * When the loader reports completion, the prefab takes this object's layer and receives its
 * matrix, light, color, shadow and keyword values.
 */
using System.IO;
using UnityEngine;

namespace Evrerel.Sky
{
    public class PrefabSurface : SolidSurface
    {
        public PrefabResourceLoaderObject prefabLoader;

        protected override void ConfigureLoader()
        {
            // The loader's folder is extended with the object's tag, so each tagged body loads
            // from its own subfolder of the configured path.
            prefabLoader.sourcePath = Path.Combine(prefabLoader.sourcePath, solarObject.tag);

            prefabLoader.LoadingComplete += LoadingComplete;
        }


        protected override void Update()
        {
            base.Update();
        }

        public override void LoadResources()
        {
            prefabLoader.LoadResources();
        }

        public override void UnloadResources()
        {
            Debug.Log("Prefab UnloadResources");
            prefabLoader.UnloadResources();
        }

        protected override void LoadingComplete(int lod)
        {
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            UpdateTransformation();
            UpdateMaterial();
        }

        protected override void UpdateTransformation()
        {
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => { x.SetMatrix("mvp1", mvp1); });
        }

        protected override void UpdateMaterial()
        {
            // The light direction is converted into this transform's local space before it reaches
            // the shaders.
            Vector3 invertLight = transform.InverseTransformDirection(baseBody.bodyObject.LightDirection);

            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => { x.SetVector("_LightDir", invertLight); });
            Color color = mainColor;
            color.a *= opacity;
            if (!solarObject.HasLandingMission(InfoState.skyObject) && !solarObject.HasLandingMission(InfoState.prevSkyObject))
            {
                color.a *= solarObject.ExternalAlpha;
            }
            UpdateColors(color);
            UpdateShadowIntensity(solarObject.baseObject, SkyCoreBase.Viewer.Position);

            // Keywords are applied from this surface's own transform downward, whereas the other
            // values start at the loaded prefab's root.
            Utils.UpdateMaterialRecursively(transform, x => { Helper.SetKeywords(x, keywordsOn, keywordsOff); });
        }

        protected override void UpdateShadowIntensity(BaseSolarObject obj, Evrerel.MathLib.Vector3D observer)
        {
            double uniTan = SkyCoreBase.Viewer.UniversalTan;
            double pixelSize = SkyUtils.PixelSizeByRadius(InfoState.InfoScreenGap, uniTan, obj.Radius,
                Evrerel.MathLib.Vector3D.Distance(observer, obj.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter)));
            double intensityScale = MagicMissionDistance;
            // Uses the same scaling as SolidSurface: 0.2 when the pixel size is 1 or less, rising
            // linearly to 0.5 when it reaches MagicMissionDistance. The result is written to the
            // prefab's materials rather than to a mesh renderer.
            _shadow = (float)(0.2 + 0.3 * Evrerel.MathLib.MathEx.clamp((pixelSize - 1.0) / (intensityScale - 1.0), 0.0, 1.0));

            Vector2 shadowIntensity = new Vector2(_shadow, 1 - _shadow);
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => { x.SetVector("_ShadowIntensity", shadowIntensity); });
        }

        protected override void UpdateColors(Color color)
        {
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => { x.SetColor("_Color", color); });
        }

        public override void UpdateFadeColor(Color color)
        {
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x => { x.SetColor("_FadeColor", color); });
        }

        public override bool IsReady { get { return prefabLoader.IsReady; } }
    }
}
