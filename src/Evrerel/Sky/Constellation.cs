using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    /// <summary>
    /// Constellations
    /// </summary>
    public class Constellation : StaticObject, IInfoObject
    {


        /// <summary>
        /// Distance used to compute the fov at which the constellation disappears
        /// </summary>
        public static float MagicDistance = 40;

        /// <summary>
        /// Name of the constellation in Latin
        /// </summary>
        public string latinName { get; set; }

        /// <summary>
        /// Number of its stars
        /// </summary>
        public int numberOfStars { get; set; }

        /// <summary>
        /// Stretchobility of its model
        /// </summary>
        public float scale { get; set; }

        /// <summary>
        /// Preferred direction from Earth on this constellation (some default angle)
        /// </summary>
        public float imageRa { get; set; }
        public float imageDec { get; set; }

        /// <summary>
        /// Angle in which at should be rotated
        /// </summary>
        public float angle { get; set; }

        /// <summary>
        /// Model of the constellation
        /// </summary>
        public string model { get; set; }

        /// <summary>
        /// Preffered direction to look at the constellation
        /// </summary>
        [Ignore]
        public Vector3D imageDirection { get { return SkyUtils.RaDecToWorld(imageRa, imageDec); } }

        /// <summary>
        /// Brightness of the constellation, calced when rendering
        /// </summary>
        [Ignore]
        public float brightness { get; set; }

        #region StaticObject functions

        /// <summary>
        /// Type
        /// </summary>
        public override SkyObjectType type
        {
            get
            {
                return SkyObjectType.Constellation;
            }
        }

        [Ignore]
        public override float magnitude
        {
            get
            {
                // Constellations report a fixed magnitude of 10, and assignments are ignored.
                return 10;
            }
            set
            {
            }
        }

        /// <summary>
        /// Radius in scene
        /// </summary>
        public double RadiusInScene
        {
            get
            {
                // Matches the radius of the model the constellation game object draws, so
                // targetFov follows the model's size.
                return scale * ConstellationGameObject.MagicScaleMultiplyier;
            }
        }

        /// <summary>
        /// Predefined fov in which constellation disappears
        /// </summary>
        public override double targetFov
        {
            get
            {
                // Widens the fade-out fov by the screen aspect ratio so wide screens keep the
                // constellation longer; 1920x1080 gives 1.5 * 1920 / 1080 ≈ 2.67.
                double maxUniversalFov = 1.5 * (double)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height);
                // Full angle subtended by the scaled radius seen from MagicDistance, converted
                // from radians to degrees; a RadiusInScene of 10 on that screen gives 2 *
                // atan2(26.7, 40) ≈ 67.5 degrees.
                return 2 * Math.Atan2(maxUniversalFov * RadiusInScene, MagicDistance) * 57.29577951308232;
            }
        }


        #endregion

        #region IInfoObject

        public string[] GetFactsIdentifiers()
        {
            return new string[] { tag };
        }

        public string GetFiguresKind()
        {
            return "constellation";
        }

        public string GetInfographicsKind()
        {
            // Constellations have no infographics.
            return null;
        }

        public string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            if (key == "RA")
                return FormatUtils.HourToString(ra);
            if (key == "DEC")
                return FormatUtils.DegreeToString(dec, true);
            if (key == "VISUAL_MAGNITUDE")
                return magnitude.ToString();
            if (key == "AZM")
                return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
            if (key == "ALT")
                return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
            if (key == "CONSTELLATION_LATIN_NAME")
                return Localization.Localize(latinName);
            if (key == "CONSTELLATION_STAR_COUNT")
                return numberOfStars.ToString();

            // Unknown keys yield null rather than an empty value.
            return null;
        }

        public string galleryTag { get { return tag; } }

        public bool Allowed3D { get { return true; } }

        public bool AtlasAvailability { get { return false; } }

        public List<string> Missions { get { return null; } }
        #endregion

        #region Unity3DSearchable 

        /// <summary>
        /// Comment
        /// </summary>
        public override string Comment
        {
            
            get { 
                if (comment == null)
                {
                    // This local shadows the field; this.tag is the constellation's own tag.
                    string tag = "syn_" + this.tag;
                    string text = Localization.Localize(tag, "name");
                    // An equal result means no synonym was found, so the comment stays null and
                    // the lookup runs again on the next read.
                    comment = tag == text ? null : text;
                }
                return comment;
            }
        }

        /// <summary>
        /// Search terms
        /// </summary>
        public override IList<string> Search
        {
            get
            {
                // The list is built once and cached, so later changes to Title or Comment are not
                // picked up.
                if (search == null)
                {
                    search = new List<string>();
                    search.Add(Title);

                    string c = Comment;
                    if (c != null)
                        search.Add(c);
                }

                return search;
            }
        }

        /// <summary>
        /// Return icon
        /// </summary>
        public override Texture Icon
        {
            get
            {
                // Loads the @2x variant when the pixel scale is 2 or more.
                return Resources.Load<Texture>("Textures/Interface/Search/Constellations/" + tag + (Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty));
            }
        }

        /// <summary>
        /// Name of icon to load
        /// </summary>
        public override string IconName
        {
            get
            {
                return "Constellations/" + tag;
            }
        }

        #endregion

        /// <summary>
        /// Calculates linear brightness for constellations.
        /// </summary>
        /// <param name="currentUniversalFov"></param>
        /// <returns></returns>
        public float ScaleBrightness(double currentUniversalFov)
        {
            // Despite its name, this is the larger of the two bounds, the fov where brightness
            // reaches 1.
            var minFov = targetFov / 1.5;
            var maxfov = targetFov / 3.0;
            double cur = currentUniversalFov;

            // Brightness ramps linearly from 0 at targetFov / 3 up to 1 at targetFov / 1.5 and is
            // clamped outside that range; with targetFov 90, a fov of 30 or less gives 0, 45 gives
            // 0.5 and 60 or more gives 1.
            return Mathf.Clamp01((float)((cur - maxfov) / (minFov - maxfov)));
        }
    }
}
