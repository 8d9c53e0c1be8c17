/*
 * Models one Earth satellite built from a two-line element set (TLE): its position comes from the
 * TLE orbit around Earth. The class also supplies display data such as magnitude, names, icons and
 * info-panel values. The constructor and UpdateData both rebuild the orbit chain from the TLE
 * lines and pick a trajectory object according to UseOrbitTrajectory. Titles, search terms and
 * comments are filled lazily and cached in inherited fields, and GetDirection is served from a
 * cache queried by viewer and frame count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;
using Zeptomoby.OrbitTools;
using System.Linq;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class SatelliteSolarObject : MissionSolarObject
    {
        /// <summary>
        /// This is a sentinel magnitude meaning there is no catalog value; GetMagnitude then
        /// returns DEFAULT_MAGNITUDE instead.
        /// </summary>
        public static readonly float DEFAULT_STD_MAGNITUDE = 99.9f;
        public static readonly float DEFAULT_MAGNITUDE = 5.0f;
        /// <summary>
        /// IsValidTime accepts a Julian date within 7 days on either side of the current time.
        /// </summary>
        public static readonly double VALID_TIME_INTERVAL = 7; //days
        public static readonly double VALID_SPEED = 0.003;
        /// <summary>
        /// This is the fraction of one trajectory period allowed as the time step; see TopSpeed.
        /// </summary>
        public static readonly double VALID_TOP_SPEED = 0.5;
        public static bool UseOrbitTrajectory = true;
        /// <summary>
        /// This stays null until the first read, when StdMagnitude fetches the database value and
        /// caches it.
        /// </summary>
        private float? stdMagnitude = null;

        public List<SatellitesCategory> categories;

        public float pixelSize;

        public CacheEx<IViewer, int, Vector3D> directionCached;

        public float StdMagnitude
        {
            get
            {
                if (!stdMagnitude.HasValue)
                {
                    stdMagnitude = ObjectsDB.GetSatelliteMagnitude(id);
                }
                return stdMagnitude.Value;
            }
        }

        public SatelliteSolarObject(MissionData missionData, string tle1, string tle2)
            :base(missionData.noradID, missionData.name, CreateBaseSolarObject(missionData.name, tle1, tle2), missionData.launchSiteID, missionData.launchJD)
        {
            _type = SkyObjectType.Satellite;
            LaunchDate = ParseLaunchDate(tle1);

            categories = new List<SatellitesCategory>();

            if (UseOrbitTrajectory)
            {
                // The trajectory is built from the orbit at the Julian date current at
                // construction.
                var orbit = baseObject.OrbitByJD(TimeManager.Instance.JD);
                TrajectoryObject = new OrbitTrajectoryObject(orbit.orbit, SurfaceRadius);
            }
            else
            {
                TrajectoryObject = new SolarTrajectoryObject(this);
            }

            PixelSize = 10 * Utils.NotRoundedPixelScale(1);

            // The lambda ignores its second argument; GetDirection passes Time.frameCount there,
            // so lookups are made per viewer and per frame from the viewer's position.
            directionCached = new CacheEx<IViewer, int, Vector3D>((x, f) => GetDirection(x.Position));
        }

        static BaseSolarObject CreateBaseSolarObject(string name, string tle1, string tle2)
        {
            // The chain runs from the TLE lines to Tle, Orbit and SatelliteBodyMath, and is
            // wrapped in a SolarOrbit whose parent is Earth's base object.
            SolarOrbit orbit = new SolarOrbit(name, Objects.earth.baseObject, new SatelliteBodyMath(new Orbit(new Tle(name, tle1, tle2))), true, 1);
            return new BaseSolarObject(name, orbit, 10);
        }

        public void UpdateData(string name, string tle1, string tle2)
        {
            this.name = name;
            LaunchDate = ParseLaunchDate(tle1);
            // This replaces the whole orbit chain with one built from the new TLE, then recreates
            // the trajectory at the current Julian date.
            this.baseObject = new BaseSolarObject(name, new SolarOrbit(name, Objects.earth.baseObject, new SatelliteBodyMath(new Orbit(new Tle(name, tle1, tle2))), true, 0), 10);
            var orbit = baseObject.OrbitByJD(TimeManager.Instance.JD);

            if (UseOrbitTrajectory)
            {
                TrajectoryObject = new OrbitTrajectoryObject(orbit.orbit, SurfaceRadius);
            }
            else
            {
                TrajectoryObject = new SolarTrajectoryObject(this);
            }
        }

        public static int GetNoradID(string tle)
        {
            int first_space = tle.IndexOf(" ");
            int second_space = tle.IndexOf(" ", first_space + 1);
            string substring = tle.Substring(first_space + 1, second_space - first_space - 1);
            return Convert.ToInt32(substring);
        }

        public static string GetLocalizedName(string name, string idString)
        {
            // A result equal to the key counts as no translation, so the method falls back to the
            // raw name.
            var shortTag = string.Format("shortname_{0}", idString);
            var loc = Localization.Localize(shortTag, "name");
            return loc != shortTag ? loc : name;
        }

        static string GetLocalizedName(SatelliteSolarObject satellite)
        {
            return GetLocalizedName(satellite.name, satellite.idString);
        }

        public bool IsValidTime
        {
            get
            {
                // For example, a trajectory period of 0.0625 days allows |JDstep| up to 0.03125.
                // Outside ±7 days of now, the time is invalid regardless of speed.
                double now = TimeManager.Instance.NowJD;
                return TimeManager.Instance.JD <= now + VALID_TIME_INTERVAL 
                    && TimeManager.Instance.JD >= now - VALID_TIME_INTERVAL 
                    && Math.Abs(TimeManager.Instance.JDstep) <= TopSpeed;
            }
        }

        public double TopSpeed
        {
            get { return VALID_TOP_SPEED * TrajectoryObject.TrajectoryPeriod(TimeManager.Instance.NowJD); }
        }

        public float PixelSize
        {
            get
            {
                return pixelSize;
            }
            set
            {
                pixelSize = value;
            }
        }

        string ParseLaunchDate(string tle)
        {
            string db = tle.Substring(9, 2);
            int d = Convert.ToInt32(db);
            return (d >= 40 ? "19" : "20") + db;
        }
        public string LaunchDate
        {
            get;
            private set;
        }

        public override double TargetFov(Vector3D from, double JD)
        {
            // coef grows with the aspect ratio: 1920x1080 gives 1.5 * 1920 / 1080 ≈ 2.67. The
            // result is twice atan(2.67 * SurfaceRadius / distance), in degrees.
            var coef = 1.5 * Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height);
            return 2 * Math.Atan2( coef * SurfaceRadius, Vector3D.Distance(position, from)) * (180 / Math.PI);
        }

        public double SurfaceRadius
        {
            get
            {
                // This fixed radius is used for the model scale, pixel sizing and field of view.
                return 0.0001;
            }
        }

        public override string TypeIdentifier
        {
            get { return "Satellites"; }
        }

        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
        {
            if (StdMagnitude != DEFAULT_STD_MAGNITUDE)
            {
                // The magnitude rises by 5 for each tenfold increase in the ratio d of distance
                // over the constant, because 2.5 * log10(d²) = 5 * log10(d); for example, d = 10
                // gives StdMagnitude - 15.75 + 5.
                double distance = Vector3D.Distance(position, navigator.Position(JD)) / 0.0001569612305760477;
                return StdMagnitude - 15.75f + (float)(2.5 * Math.Log10(distance * distance));
            }
            else
            {
                return DEFAULT_MAGNITUDE;
            }
        }

        public override Vector3D GetPosition(double JD, Vector3D zeroPoint)
        {
            // zeroPoint is ignored; the position comes from the orbit's cache for the given Julian
            // date.
            var orbit = baseObject.OrbitByJD(JD);
            return orbit.orbit.GetPositionFromCache(JD);
        }

        public override Vector3D GetDirection(IViewer viewer)
        {
            return directionCached.CachedData(viewer, Time.frameCount);
        }

        public override string tag
        {
            get { return idString; }
        }

        public override string Title
        {
            get
            {
                // While satellites are locked, every satellite shows the same generic title, and
                // nothing is cached.
                if (!Unlocker.SatellitesUnlocked())
                {
                    return Localization.Localize("SATELLITE");
                }

                if (title == null)
                {
                    title = GetLocalizedName(name, idString);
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
                    // The list is built once and holds the raw name, the short and full localized
                    // names (or their keys when untranslated), and the NORAD comment.
                    search = new List<string>();
                    search.Add(name);
                    var shortname = Localization.Localize("shortname_" + idString, "name");
                    var fullname = Localization.Localize("name_" + idString, "name");
                    search.Add(shortname);
                    search.Add(fullname);
                    search.Add(Comment);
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
                    comment = "NORAD ID " + idString;
                }
                return comment;
            }
        }

        public override Texture Icon
        {
            get
            {
                // This picks the @2x variant at a pixel scale of 2 or more, and falls back to the
                // Default icon when the database has no icon or the load returns null.
                string suffix = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
                string satIcon = ObjectsDB.GetSatelliteIcon(id);
                Texture texture = null;
                if (satIcon != null) texture = Resources.Load("Textures/Interface/Search/Satellites/" + satIcon + suffix) as Texture;
                if (texture == null)
                {
                    texture = Resources.Load("Textures/Interface/Search/Satellites/" + "Default" + suffix) as Texture;
                }
                return texture;
            }
        }

        public override string IconName
        {
            get { return "Satellites/" + ObjectsDB.GetSatelliteIcon(id); }
        }

        public override string DefaultIconName
        {
            get { return "Satellites/Default"; }
        }

        public override string galleryTag
        {
            get { return "sat" + tag; }
        }

        public override string GetFiguresKind()
        {
            return "satellite";
        }

        public override string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            if (key == "RA")
            return FormatUtils.HourToString(GetRa(navigator.Position(JD) + navigator.Center(JD)));

            if (key == "DEC")
           return FormatUtils.DegreeToString(GetDec(navigator.Position(JD) + navigator.Center(JD)), true);

            if (key == "VISUAL_MAGNITUDE")
           return GetMagnitude(sun, JD, navigator).ToString();

            if (key == "AZM")
           return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);

            if (key == "ALT")
           return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);

            if (key == "NORAD_ID")
             return idString;

            if (key == "LAT")
            {
                // LAT, LON and ELEV need a SatelliteBodyMath body; otherwise they fall through to
                // the localized lookup below. The Rad2Deg factor converts GetCoordGeo's latitude
                // and longitude from radians.
                if (baseObject.OrbitByJD(JD).bodyMath is SatelliteBodyMath)
                    return FormatUtils.FormatLonLat(Mathf.Rad2Deg * (baseObject.OrbitByJD(JD).bodyMath as SatelliteBodyMath).GetCoordGeo(JD).Latitude, "N", "S", 3);
            }

            if (key == "LON")
            {
                if (baseObject.OrbitByJD(JD).bodyMath is SatelliteBodyMath)
                    return FormatUtils.FormatLonLat(Mathf.Rad2Deg * (baseObject.OrbitByJD(JD).bodyMath as SatelliteBodyMath).GetCoordGeo(JD).Longitude, "E", "W", 3);
            }

            if (key == "ELEV")
            {
                if (baseObject.OrbitByJD(JD).bodyMath is SatelliteBodyMath)
                    return FormatUtils.FormatKM((baseObject.OrbitByJD(JD).bodyMath as SatelliteBodyMath).GetCoordGeo(JD).Altitude);
            }

            if (key == "PERIOD")
            {
                return FormatUtils.FormatPeriod(baseObject.OrbitByJD(JD).orbit.OrbitPeriod(JD));
            }

            if (key == "LAUNCH_DATE")
            {
                return LaunchDate;
            }

            // Any other key is looked up as key_TAG_VALUE_tag in the info table; a result equal to
            // the key means no value, and null is returned.
            string k0 = key + "_TAG_VALUE_" + tag;
            string v0 = Localization.Localize(k0, "info");
            if (k0 != v0) return v0;

            return null;
        }
    }
}
