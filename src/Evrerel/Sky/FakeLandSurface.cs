/*
 * Shows a landscape prefab for a body on a stationary orbit and fades it in as the flight toward
 * that body nears its end. ConfigureLoader points the prefab loader at a folder named after the
 * parent planet. UpdateMaterial then sets the light direction, the fade alpha and the shadow
 * intensity each update. A static FlyShiftFunction, when set, replaces the flight-progress rule
 * for every instance.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class FakeLandSurface : PrefabSurface
    {
        public delegate float FlyShiftDelegate(SkyObject obj);

        public static FlyShiftDelegate FlyShiftFunction;

        /// <summary>
        /// Flight progress below which the surface stays fully transparent.
        /// </summary>
        float StartShift = 0.98f;

        protected override void ConfigureLoader()
        {
            prefabLoader.LoadingComplete = LoadingComplete;

            var basePath = PathManager.FakelandSurfacePathPrefix(solarObject);

            var sourceType = PathManager.UseStreamingAssets ? ResourceSourceType.Asset : ResourceSourceType.OuterAssetBundle;

            // Path and source type are set only when a stationary orbit exists: base path /
            // current sourcePath / parent name with '/' replaced by '_'.
            var stationaryOrbit = solarObject.baseObject.orbits.FirstOrDefault(x => x.orbitType == SolarOrbit.OrbitType.Stationary);

            if (stationaryOrbit != null)
            {
                var parentPlanet = stationaryOrbit.parent;
                if (parentPlanet.Name.StartsWith("67"))
                {
                    // lowered fake land shift
                    StartShift = 0.7f;
                }
                prefabLoader.sourcePath = Path.Combine(basePath, Path.Combine(prefabLoader.sourcePath, parentPlanet.Name.Replace("/", "_")));
                prefabLoader.sourceType = sourceType;
            }
        }

        /// <summary>
        /// Progress toward this object: FlyProgress when it is the target, 1 - FlyProgress when it
        /// is being left, otherwise 0.
        /// </summary>
        float FlyShift
        {
            get
            {
                if (FlyShiftFunction != null)
                {
                    return FlyShiftFunction(solarObject);
                }
                else if (solarObject == InfoState.skyObject)
                {
                    return InfoState.FlyProgress;
                }
                else if (solarObject == InfoState.prevSkyObject)
                {
                    return 1.0f - InfoState.FlyProgress;
                }

                return 0;
            }
        }


        protected override void UpdateMaterial()
        {
            var v = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
            Utils.UpdateMaterialRecursively(transform, m => { m.SetVector("_LightDir", v); });

            var c = mainColor;

            var shift = FlyShift;

            // Example: StartShift 0.98 and shift 0.99 give alpha 0.5; any shift at or below 0.98
            // gives 0.
            var alpha = Mathf.Clamp01((shift - StartShift) / (1.0f - StartShift));

            c.a *= opacity * alpha;
            UpdateColors(c);


            // For a non-stationary current orbit every material gets a fixed intensity of 0.5;
            // otherwise it is computed from the parent body and viewer position.
            if (!(solarObject.baseObject.OrbitByJD(TimeManager.Instance.JD).bodyMath is StationaryBodyMath))
            {
                Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, (Material m) =>
                {
                    m.SetVector("_ShadowIntensity", Vector2.one * 0.5f);
                });
            }
            else
                UpdateShadowIntensity(solarObject.baseObject.Parent(TimeManager.Instance.JD), SkyCoreBase.Viewer.Position);
        }
    }
}
