/*
 * Star is a SQLite-mapped sky object with indexed HR, HIP and HD catalog numbers, plus display
 * fields that are derived and cached on first use. UpdateDerivedFields fills title and
 * priorityString from a localized name looked up by tag, from the stored name with its
 * constellation, or from a catalog designation. Search and Comment are built from the catalog
 * numbers and cached in their backing fields. Compare orders stars by priorityString, while
 * CompareTo orders them by database id, so the two give different orders.
 */
using System;
using System.Collections.Generic;
using SQLite;
using UnityEngine;

namespace Evrerel.Sky
{

    /// <summary>A star.</summary>
    public class Star : StaticObject, IInfoObject, IComparable<Star>
    {
        public Star() {}

        public float bv { get; set; }

        public string spectralType { get; set; }

        [Indexed]
        public int HR { get; set; }

        [Indexed]
        public int HIP { get; set; }

        [Indexed]
        public int HD { get; set; }

        /// <summary>
        /// Computes priorityString on demand for either star when it is null; this also sets title
        /// as a side effect.
        /// </summary>
        public static int Compare(Star a, Star b)
        {
            if (a.priorityString == null)
            {
                a.UpdateDerivedFields();
            }
            if (b.priorityString == null)
            {
                b.UpdateDerivedFields();
            }
            int result = String.Compare(a.priorityString, b.priorityString);
            return result;
        }

        public int CompareTo(Star other)
        {
            // A null other sorts before this star; otherwise only the database id is compared.
            if (other == null) return 1;
            return id.CompareTo(other.id);
        }

        public override SkyObjectType type
        {
            get { return SkyObjectType.Star; }
        }

        public override string tag
        {
            // HR 0 yields "hr0"; this tag builds the localization key in UpdateDerivedFields and
            // is reused as galleryTag.
            get { return "hr" + HR; }
        }

        public override double targetFov
        {
            get { return 4; }
        }

        public override double fakeDistance
        {
            get
            {
                // Scales distance by 5e7 and caps it at 1e12, e.g. distance 10 gives 5e8, and any
                // distance above 20000 hits the cap.
                return Math.Min(distance * 5e+07, 1e+12);
            }
        }

        public string[] GetFactsIdentifiers()
        {
            return new string[] {"Star"};
        }

        public string GetFiguresKind()
        {
            return "star";
        }

        public string GetInfographicsKind()
        {
            return null;
        }

        // Index used to calculate the drawing size of this star in night mode
        [Ignore]
        public float MagnitudeIndex
        {
            // Computes 50·10^(-m/5) clamped to [2, 32]: magnitude 5 gives 5, magnitude 0 gives 50
            // and is clamped to 32, and magnitude 10 gives 0.5 and is raised to 2.
            get { return Mathf.Clamp(Mathf.Pow(10, -(float)magnitude / 5.0f) * 50, 2, 32); }
        }

        public string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            // Keys are matched exactly and unknown keys return null; DISTANCE_FROM_SUN converts
            // distance with FormatUtils.PC2LY before formatting.
            if (key == "RA") return FormatUtils.HourToString(ra);
            if (key == "DEC") return FormatUtils.DegreeToString(dec, true);
            if (key == "VISUAL_MAGNITUDE") return magnitude.ToString();
            if (key == "AZM") return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
            if (key == "ALT") return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
            if (key == "CONSTELLATION") return constellation == null ? null : Localization.Localize("name_" + constellation, "name");
            if (key == "DISTANCE_FROM_SUN") return FormatUtils.FormatDistanceLY(FormatUtils.PC2LY * distance);
            if (key == "OTHER_CATALOG") return Comment;
            if (key == "SPECTRAL_CLASS") return spectralType;
            return null;
        }

        public string galleryTag
        {
            get { return tag; }
        }

        public bool Allowed3D
        {
            get { return true; }
        }

        // Legacy
        public List<string> Missions
        {
            get { return null; }
        }

        public bool AtlasAvailability
        {
            get
            {
                return false;
            }
        }

        /// <summary>Updates secondary fields, which can't be stored in SQLite: priorityString
        /// and title.</summary>
        void UpdateDerivedFields()
        {
            // The code treats a lookup that returns its own key unchanged as "no localized name".
            string kTag = "name_" + tag;
            string localized = Localization.Localize(kTag, "name");
            if (kTag == localized)
            {
                if (name == null)
                {
                    // Only HR 1–9999 counts as a valid HR number; anything else falls back to HIP,
                    // even when HIP is 0. The generated name is written back to name, so a later
                    // call would take the constellation branch instead.
                    if (HR > 0 && HR < 10000)
                    {
                        name = "HR " + HR;
                    }
                    else
                    {
                        name = "HIP " + HIP;
                    }
                    priorityString = name;
                    title = name;
                }
                else
                {
                    string constellationName = Localization.Localize("name_" + constellation, "name");
                    // The space is dropped when name starts with a character at or below '9'; with
                    // a localized constellation "Cygni", name "61" gives " Cygni61" and title "61
                    // Cygni".
                    priorityString = " " + constellationName + (name[0] <= '9' ? String.Empty : " ") + name;
                    title = name + " " + constellationName;
                }
            }
            else
            {
                // Localized names get two leading spaces, constellation names one and catalog
                // designations none.
                priorityString = "  " + localized;
                title = localized;
            }
        }

        public override string Title
        {
            get
            {
                if (title == null)
                {
                    UpdateDerivedFields();
                }
                return title;
            }
        }

        public override IList<string> Search
        {
            get
            {
                if (search == null)
                {
                    // Title comes first, then each valid catalog number both bare and prefixed,
                    // e.g. "1234" and "HIP 1234"; the list is cached after the first build.
                    search = new List<string>();
                    search.Add(Title);
                    if (HIP > 0)
                    {
                        search.Add(HIP.ToString());
                        search.Add("HIP " + HIP);
                    }
                    if (HR > 0 && HR < 10000)
                    {
                        search.Add(HR.ToString());
                        search.Add("HR " + HR);
                    }
                    if (HD > 0)
                    {
                        search.Add(HD.ToString());
                        search.Add("HD " + HD);
                    }
                }
                return search;
            }
        }

        public override string Comment
        {
            get
            {
                if (comment == null)
                {
                    // Joins the present designations with ", ", e.g. HIP 0, HR 5, HD 7 gives "HR
                    // 5, HD 7". When none are valid, comment stays null and is rebuilt on every
                    // access.
                    if (HIP > 0)
                    {
                        comment = "HIP " + HIP;
                        if ((HR > 0 && HR < 10000) || HD > 0) comment += ", ";
                    }

                    if (HR > 0 && HR < 10000)
                    {
                        comment += "HR " + HR;
                        if (HD > 0) comment += ", ";
                    }
                    if (HD > 0)
                    {
                        comment += "HD " + HD;
                    }
                }
                return comment;
            }
        }

        /// <summary>
        /// Because SQLite does not store priorityString, it is null after loading until
        /// UpdateDerivedFields runs.
        /// </summary>
        [Ignore] // This will not be stored in the database.
        public string priorityString
        {
            get;
            set;
        }

        public override Texture Icon
        {
            get
            {
                // The "@2x" texture is used when the pixel scale is 2 or more.
                string scale = Utils.PixelScale(1) < 2 ? String.Empty : "@2x";
                return Resources.Load("Textures/Interface/Search/Stars/Star" + scale) as Texture;
            }
        }

        public override string IconName
        {
            // Uses the first letter of spectralType, e.g. "G2V" gives "Stars/Star_G"; an empty
            // type gives "Stars/Star_".
            get { return "Stars/Star_" + (!String.IsNullOrEmpty(spectralType) ? spectralType.Substring(0, 1) : String.Empty); }
        }

        public override string DefaultIconName
        {
            get { return "Stars/Star"; }
        }

        public override String ToString()
        {
            return String.Format("[Star: id={0}, constellation={1}, HR={2}, HIP={3}]", id, constellation, HR, HIP);
        }

        [Ignore]
        public Color color
        {
            // The colour is computed from the stored B−V value on every read.
            get { return SkyUtils.ColorFromBV(bv); }
        }
    }
}
