/*
 * Configures a star model from a Star and picks its detail level from its on-screen size.
 */
using System.Collections.Concurrent;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using UnityEngine;
using System;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;

namespace Evrerel.SolarWalk
{
    public class StarBody : BaseStarBody
    {
        public SkyObject skyObject;

        public void Init(Star starObject, Transform parent, TransparentSorter sorter)
        {
            this.skyObject = starObject;
            _mainColor = starObject.color;
            transform.parent = parent;
            // Set before base.Init, because the color step there reads spectralType.
            this.spectralType = SkyUtils.SpectralTypeByBV(starObject.bv);
            base.Init(null, null, sorter);
        }

        public virtual float PixelSize
        {
            get
            {
                return SkyCore.skyViewer.PixelSize(skyObject);
            }
        }

        public override void UpdateTransformation()
        {
            transform.localScale = Vector3.one * StarSurface.BaseStarSize;
            transform.localRotation = skyObject.GetLocalRotation(TimeManager.Instance.JD);
        }

        public override int LODNumber()
        {
            // With preloading supported, the size is half the larger screen side, whatever the
            // distance.
            float size = !FeatureAvailability.SupportPreloadSelectedObject ?
                                    (float)(Screen.height * StarSurface.BaseStarSize / SkyCoreBase.Viewer.Tan) :
                                    Mathf.Max(Screen.width, Screen.height) / 2;
            // The LOD is log2 of the power of two closest to twice the size, minus 6, clamped to
            // 0..MAX_LODS. A size of 600 gives 1024, log 10 and LOD 4; a size below 1 gives 0.
            return size < 1 ? 0 : Mathf.Clamp((int)Mathf.Log(Mathf.ClosestPowerOfTwo((int)size * 2), 2) - 6, 0, StarSurface.MAX_LODS);
        }

    }
}
