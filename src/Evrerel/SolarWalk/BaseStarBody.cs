/*
 * Picks a star's surface colors from its spectral class and pushes them onto the star's child
 * surfaces. Init runs the base body setup and then SpectralTypeUpdated. SpectralTypeUpdated maps
 * spectralType through GetColorSettings to one palette, keeps it in colorSettings and writes its
 * parts to the surfaces named Sun2, Corona and Prominences. It skips any of those surfaces that is
 * absent or of another type. Changing spectralType later has no effect until SpectralTypeUpdated
 * is called again.
 */
using System.Collections.Concurrent;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using UnityEngine;
using System;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;

namespace Evrerel.SolarWalk
{
    public class BaseStarBody : SolarBody
    {
        /// <summary>
        /// One palette per spectral class: the three Vector3 values go to the NewStarSurface, and
        /// the two colors go to the corona and prominence surfaces.
        /// </summary>
        private struct ColorSettings
        {
            public Vector3 detailColor, detail2Color, activityColor;
            public Color coronaColor;
            public Color prominenceColor;
        }

        [SerializeField]
        public SkyUtils.SpectralType spectralType = SkyUtils.SpectralType.G;
        private ColorSettings colorSettings;

        public override void Init(SolarObject solarObject, IBodyProvider bodyObject, TransparentSorter sorter = null)
        {
            base.Init(solarObject, bodyObject, sorter);
            // This runs after the base setup on every Init, so a derived class that sets
            // spectralType before calling this gets matching colors; StarBody does exactly that.
            SpectralTypeUpdated();
        }

        /// <summary>
        /// Builds a fresh palette on each call. M and any class not listed fall through to the same
        /// default palette. Prominence colors are a base color divided by 4, or by 3 for the
        /// default, and Color division scales alpha too: for G, (1, 0.45, 0, 1) / 4 gives (0.25,
        /// 0.1125, 0, 0.25).
        /// </summary>
        private ColorSettings GetColorSettings(SkyUtils.SpectralType t)
        {
            switch(t)
            {
                case SkyUtils.SpectralType.O:
                    return new ColorSettings
                    {
                        detailColor = new Vector3(1.0f, 3.0f, 1.0f),
                        detail2Color = new Vector3(0.0f, 0.0f, 14.0f),
                        activityColor = new Vector3(0.4f, 1.0f, 2.0f),
                        coronaColor = new Color(24.0f / 255.0f, 87.0f / 255.0f, 255.0f / 255.0f),
                        prominenceColor = new Color(24.0f / 255.0f, 87.0f / 255.0f, 255.0f / 255.0f) / 4.0f,
                    };
                case SkyUtils.SpectralType.B:
                    return new ColorSettings
                    {
                        detailColor = new Vector3(1.0f, 5.0f, 5.0f),
                        detail2Color = new Vector3(0.0f, 0.0f, 1.0f),
                        activityColor = new Vector3(0.4f, 0.8f, 2.0f),
                        coronaColor = new Color(66.0f / 255.0f, 121.0f / 255.0f, 255.0f / 255.0f),
                        prominenceColor = new Color(66.0f / 255.0f, 121.0f / 255.0f, 255.0f / 255.0f) / 4.0f
                    };
                // In A and F the prominence color is built from its own base color, while O, B, G,
                // K and the default divide the corona color.
                case SkyUtils.SpectralType.A:
                    return new ColorSettings
                    {
                        detailColor = new Vector3(5.0f, 5.0f, 5.0f),
                        detail2Color = new Vector3(0.0f, 0.1f, 0.3f),
                        activityColor = new Vector3(1.1f, 1.8f, 3.0f),
                        coronaColor = new Color(75.0f / 255.0f, 151.0f / 255.0f, 255.0f / 255.0f),
                        prominenceColor = new Color(142.0f / 255.0f, 183.0f / 255.0f, 253.0f / 255.0f) / 4.0f,
                    };

                case SkyUtils.SpectralType.F:
                    return new ColorSettings
                    {
                        detailColor = new Vector3(11.0f, 15.0f, 12.0f),
                        detail2Color = new Vector3(0.2f, 0.02f, 0.0f),
                        activityColor = new Vector3(1.8f, 1.1f, 1.0f),
                        coronaColor = new Color(255.0f / 255.0f, 208.0f / 255.0f, 178.0f / 255.0f),
                        prominenceColor = new Color(255.0f / 255.0f, 255.0f / 255.0f, 205.0f / 255.0f) / 4.0f
                    };

                case SkyUtils.SpectralType.G:
                    return new ColorSettings
                    {
                        detailColor = new Vector3(14.0f, 4.0f, 0.8f),
                        detail2Color = new Vector3(0.05f, 0.05f, 0.0f),
                        activityColor = new Vector3(7.0f, 2.0f, 0.4f),
                        coronaColor = new Color(1.0f, 0.45f, 0.0f),
                        prominenceColor = new Color(1.0f, 0.45f, 0.0f) / 4.0f,
                    };

                case SkyUtils.SpectralType.K:
                    return new ColorSettings
                    {
                        detailColor = new Vector3(16.0f, 4.0f, 0.8f),
                        detail2Color = new Vector3(0.0f, 0.0f, 0.0f),
                        activityColor = new Vector3(7.0f, 2.0f, 0.4f),
                        coronaColor = new Color(1.0f, 0.45f, 0.0f),
                        prominenceColor = new Color(1.0f, 0.45f, 0.0f) / 4.0f,
                    };
                case SkyUtils.SpectralType.M:
                // The default label shares this palette, so an unexpected enum value is colored as
                // an M star instead of failing.
                default:
                    return new ColorSettings
                    {
                        detailColor = new Vector3(1.0f, 3.0f, 0.3f),
                        detail2Color = new Vector3(1.0f, 0.0f, 0.0f),
                        activityColor = new Vector3(0.9f, 0.7f, 0.1f),
                        coronaColor = new Color(1.0f, 0.3f, 0.0f),
                        prominenceColor = new Color(1.0f, 0.3f, 0.0f) / 3.0f
                    };
            }
        }

        /// <summary>
        /// Must be called after spectralType changes, since in this class the field is read only
        /// here.
        /// </summary>
        public void SpectralTypeUpdated()
        {
            colorSettings = GetColorSettings(spectralType);

            // The `as` casts yield null when a surface is missing or has another type, so each of
            // the three surfaces is updated independently.
            var Sun2 = GetSurface("Sun2") as NewStarSurface;
            if (Sun2 != null)
            {
                Sun2.detailColor = colorSettings.detailColor;
                Sun2.detail2Color = colorSettings.detail2Color;
                Sun2.activityColor = colorSettings.activityColor;
                // The Sun2 surface gets an explicit refresh after its colors change, while the
                // corona and prominences only have a field set.
                Sun2.UpdateColors();
            }

            var corona = GetSurface("Corona") as CoronaSurface;
            if (corona != null)
            {
                corona.mainColor = colorSettings.coronaColor;
            }
            var prominences = GetSurface("Prominences") as ProminencesSurface;
            if (prominences != null)
            {
                prominences.mainColor = colorSettings.prominenceColor;
            }
        }

        /// <summary>
        /// Empty override, so a color mode change leaves the spectral palette untouched.
        /// </summary>
        protected override void ColorModeChanged()
        {

        }


    }
}
