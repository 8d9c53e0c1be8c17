/*
 * Represents a spacecraft as a sky object made of orbit segments and supplies its display data.
 * Create turns a simple mission record into one orbital, landed or passing segment. The full
 * constructor then puts a launch leg and a merge leg in front, so the track starts at an Earth
 * launch site. CreateFromMissionData instead picks an OrbitBuilder by orbit kind, lets it produce
 * the whole segment list, and then sets the launch and stop dates on the first and last segments.
 * Display members read localized text keyed by tag and cache the tag and the search strings.
 */
using System;
using System.Collections.Generic;
using Evrerel;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;
using UnityEngine;
using System.Linq;
using Evrerel.Astronomy.Missions;

namespace Evrerel.Sky
{
    public class MissionSolarObject : SolarObject
    {
        /// <summary>
        /// The three casts are checked in turn, so if more than one matched, the later branch's
        /// baseObject would win. If none matches, baseObject stays null.
        /// </summary>
        public static MissionSolarObject Create(MissionObject mission, SolarObject parent)
        {
            var orbitMission = mission as OrbitMissionObject;
            var lander = mission as LandingMissionObject;
            var passing = mission as PassingMissionObject;

            BaseSolarObject baseObject = null;

            if (orbitMission != null)
            {
                var orbit = new EllipticalOrbit(AstroConstants.Pericenter(orbitMission.semiMajorAxis, orbitMission.eccentricity), orbitMission.eccentricity, orbitMission.inclination, orbitMission.ascendingNode, orbitMission.argOfPericenter, orbitMission.meanAnomaly, orbitMission.period, orbitMission.epoch, false);
                // The ellipse is expressed in the parent's equatorial frame, taken from the
                // parent's orbit at JD 0.
                var body = new BodyMath(orbit, null, BodyMath.EquatorFrame, parent.baseObject.OrbitByJD(0).bodyMath);
                baseObject = new BaseSolarObject(mission.name, body, parent.baseObject, 10, true);
            }

            if (lander != null)
            {
                // Landers sit on the parent's surface, lifted by a fixed multiple of its radius.
                // Passing missions use their own radius multiple from passing.orbit.
                var body = new StationaryBodyMath(parent.baseObject.OrbitByJD(0).bodyMath, lander.latitude, lander.longitude, parent.baseObject.Radius * OrbitBuilder.MagicStationaryLift);
                baseObject = new BaseSolarObject(mission.name, new SolarOrbit(mission.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, body, true, 1), 10);
            }

            if (passing != null)
            {
                var body = new StationaryBodyMath(parent.baseObject.OrbitByJD(0).bodyMath, passing.latitude, passing.longitude, parent.baseObject.Radius * passing.orbit);
                baseObject = new BaseSolarObject(mission.name, new SolarOrbit(mission.name, parent.baseObject, SolarOrbit.OrbitType.Passing, body, false, 1), 10);
            }

            var result = new MissionSolarObject(mission.id, mission.name, baseObject, mission.launchSiteID, mission.launchTime);
            return result;
        }

        public int LaunchSiteID;
        public double LaunchTimeJD;

        /// <summary>
        /// Leaves the orbit list untouched and adds no launch legs. CreateFromMissionData needs
        /// this, because its list is still empty when the object is made and the builder fills it
        /// afterwards.
        /// </summary>
        public MissionSolarObject(int id, string name, BaseSolarObject baseObject, bool unused) : base(id, SkyObjectType.Mission, name, baseObject, false)
        {
            MinAllowablePixelSize = 8f * Utils.PixelScale(1);
        }

        public MissionSolarObject(int id, string name, BaseSolarObject obj, ILaunched launched) : this(id, name, obj, launched.launchSiteID, launched.launchTime)
        {
            
        }

        /// <summary>
        /// Wraps the existing first orbit with a launch leg and a merge leg. Example: LaunchTimeJD
        /// 2451545.0 gives launchEndJD 2451545.007, and the merge runs until at least 2451546.007,
        /// or later if the orbit's data starts later.
        /// </summary>
        public MissionSolarObject(int id, string name, BaseSolarObject obj, int launchSiteID = -1, double launchTimeJD = 0) : base(id, SkyObjectType.Mission, name, obj, false)
        {
            MinAllowablePixelSize = 8f * Utils.PixelScale(1);
            LaunchTimeJD = launchTimeJD;
            LaunchSiteID = launchSiteID;
            // The lookup uses this object, so LaunchSiteID must be set first. When no site is
            // found, fixed fallback coordinates are used.
            var launchSite = LaunchSitesProvider.Instance.GetLaunchSite(this);
            Vector3D launchPos = new Vector3D(launchSite?.lon ?? -80.5, launchSite?.lat ?? 28.5, 1);
            var earth = Objects.earth.baseObject;
            // This is read before the inserts below, so it is the mission's own orbit; its start
            // moves to missionEnd so it begins where the merge leg ends.
            var orbit = baseObject.orbits[0];
            var launchEndJD = LaunchTimeJD + 0.007;
            var missionEnd = Math.Max(launchEndJD + 1, orbit.bodyMath.MinValidDate);
            orbit.startJD = missionEnd;
            // Site 1 passes 56.1 to the launch body; every other site passes 0.
            var K = launchSiteID == 1 ? 56.1 : 0;
            var launchBody = new LaunchBodyMath(earth.orbits[0].bodyMath, null, LaunchTimeJD, launchEndJD, launchPos, K);
            var launch = new SolarOrbit(name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchBody, false);
            launch.startJD = LaunchTimeJD;
            launch.finishJD = launchEndJD;
            // The merge leg blends from the launch leg's end state into the mission orbit between
            // launchEndJD and missionEnd.
            var mergeBody = new MergeEllipseBodyMath(earth.orbits[0].bodyMath, launchBody, orbit.bodyMath, launchEndJD, missionEnd);
            var merge = new SolarOrbit(name + " merge", earth, SolarOrbit.OrbitType.Orbiting, mergeBody, orbit.regularOrbit);
            merge.startJD = launchEndJD;
            merge.finishJD = missionEnd;
            // Merge is inserted first and launch second, so the final order is launch, merge, then
            // the mission orbit.
            baseObject.orbits.Insert(0, merge);
            baseObject.orbits.Insert(0, launch);
        }

        /// <summary>
        /// Maps each orbit kind to its builder. Any unlisted kind falls through to
        /// DefaultOrbitBuilder, which CreateFromMissionData reports as an error.
        /// </summary>
        private static OrbitBuilder GetOrbitBuilder(MissionData missionData)
        {
            switch (missionData.OrbitData.Kind)
            {
                case OrbitKind.Santa:
                    return new SantaOrbitBuilder();
                case OrbitKind.Sputnik:
                    return new SputnikOrbitBuilder();
                case OrbitKind.Vostok:
                    return new VostokOrbitBuilder();
                case OrbitKind.Geocentric:
                    return new GeocentricOrbitBuilder();
                case OrbitKind.LRO:
                    return new LroOrbitBuilder();
                case OrbitKind.Apollo:
                    return new ApolloOrbitBuilder();
                case OrbitKind.MoonLander:
                    return new MoonLanderOrbitBuilder();
                case OrbitKind.Artemis:
                    return new ArtemisOrbitBuilder();
                case OrbitKind.VenusExpress:
                    return new VenusExpressOrbitBuilder();
                case OrbitKind.VenusPassing:
                    return new VenusPassingOrbitBuilder();
                case OrbitKind.VenusOrbiter:
                    return new VenusOrbiterOrbitBuilder();
                case OrbitKind.Vega:
                    return new VegaOrbitBuilder();
                case OrbitKind.VenusProbe:
                    return new VenusProbeOrbitBuilder();
                case OrbitKind.VenusLander:
                    return new VenusLanderOrbitBuilder();
                case OrbitKind.Akatsuki:
                    return new AkatsukiOrbitBuilder();
                case OrbitKind.Viking:
                    return new VikingOrbitBuilder();
                case OrbitKind.MarsOrbiter:
                    return new MarsOrbiterOrbitBuilder();
                case OrbitKind.MarsLander:
                    return new MarsLanderOrbitBuilder();
                case OrbitKind.Mangalyaan:
                    return new MangalyaanOrbitBuilder();
                case OrbitKind.Pathfinder:
                    return new PathfinderOrbitBuilder();
                case OrbitKind.PlanetExpress:
                    return new PlanetExpressOrbitBuilder();
                case OrbitKind.PlanetOrbiter:
                    return new PlanetOrbiterOrbitBuilder();
                case OrbitKind.Far:
                    return new FarOrbitBuilder();
                case OrbitKind.Ulysses:
                    return new UlyssesOrbitBuilder();
                case OrbitKind.Cassini:
                    return new CassiniOrbitBuilder();
                case OrbitKind.SplineLander:
                    return new SplineLanderOrbitBuilder();
                case OrbitKind.Galileo:
                    return new GalileoOrbitBuilder();
                case OrbitKind.Heliocentric:
                    return new HeliocentricOrbitBuilder();
                case OrbitKind.Lagrange:
                    return new LagrangeOrbitBuilder();
                case OrbitKind.ICE:
                    return new ICEOrbitBuilder();
                case OrbitKind.Genesis:
                    return new GenesisOrbitBuilder();
                case OrbitKind.Dawn:
                    return new DawnOrbitBuilder();
				case OrbitKind.Rosetta:
					return new RosettaOrbitBuilder();
				case OrbitKind.Philae:
					return new PhilaeOrbitBuilder();
				case OrbitKind.Hayabusa:
					return new HayabusaOrbitBuilder();
				case OrbitKind.Osiris:
					return new OsirisOrbitBuilder();
				case OrbitKind.Shoemaker:
					return new ShoemakerOrbitBuilder();
				case OrbitKind.Orbiting:
					return new OrbitingOrbitBuilder();
				case OrbitKind.Passing:
					return new PassingOrbitBuilder();
                case OrbitKind.Stationary:
                    return new StationaryOrbitBuilder();
            }

            return new DefaultOrbitBuilder();
        }

        public SolarOrbit StationaryOrbit { get; private set; }
        /// <summary>
        /// A stationary segment makes this true, except for the mission whose tag is "199600801".
        /// </summary>
        public override bool IsStationaryMission => StationaryOrbit != null && tag != "199600801";
        public static MissionSolarObject CreateFromMissionData(MissionData missionData)
        {
            // Main body radii changes according to position (slowly), this expanding
            // for better visibility
            // with fixed radius mission moves relative to observer
            // 1.5 multiplier to level out the quick change near perihelion/perigee
            var MissionSize = 10.0;
            // Missions with these ids get smaller display sizes than the default 10.
            if (missionData.id == 200400601)
            {
                //for maven
                MissionSize = 0.5;
            } //micro probe mission
            else if (missionData.id == 200400603)
            {
                MissionSize = 0.09;
            } //trace gas orbiter
            else if (missionData.id == 201605501)
            {
                MissionSize = 0.45;
            }
            else if (missionData.id == 199600801)
            {
                MissionSize = 0.5;
            }
            
            
            // The parent is looked up by the id in the orbit data and passed to the builder, which
            // may use it as the orbit centre.
            SolarObject parent = Objects.Instance.FindSolarObjectById(missionData.OrbitData.ParentID);
            var baseObject = new BaseSolarObject(missionData.name, new List<SolarOrbit>(), MissionSize);
            var result = new MissionSolarObject(missionData.id, missionData.name, baseObject, true);
            
            
            OrbitBuilder orbitBuilder = GetOrbitBuilder(missionData);

            if (orbitBuilder is DefaultOrbitBuilder)
            {
                Debug.LogError("No orbit builder for " + missionData.name);
            }

            // The builder's list replaces the empty one. LaunchJD and StopJD below read orbits[0]
            // and the last entry, so the builder must return at least one segment.
            baseObject.orbits = orbitBuilder.CreateOrbits(result, missionData, parent);
            result.StationaryOrbit = baseObject.orbits.FirstOrDefault(x => x.orbitType == SolarOrbit.OrbitType.Stationary);
            // The setter can only push the first segment's start later, never earlier.
            result.LaunchJD = missionData.launchJD;

            // An infinite stop date means the last segment has no finite end, so the mission
            // record's stop date is applied, which can only move it earlier.
            if (double.IsInfinity(result.StopJD))
            {
                result.StopJD = missionData.stopJD;
            }

            return result;
        }

        /// <summary>
        /// Adds a clock time to a Julian date as a fraction of a day, e.g. 1 h 30 m 0 s adds 5400 /
        /// 86400 = 0.0625.
        /// </summary>
        double hms(double from, int h, int m, double sec)
        {
            return from + ((h * 3600 + m * 60 + sec) / 86400);
        }

        public override string GetFiguresKind()
        {
            return "mission";
        }

        public override string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            // A per-tag localized entry takes priority. Any result that differs from the key
            // itself counts as found and is returned as is.
            var tagKey = key + "_TAG_VALUE_" + tag;
            var str1 = Localization.Localize(tagKey, "info");
            if (tagKey != str1)
                return str1;

            switch (key)
            {
                case "LAT":
                    {
                        // Latitude and longitude exist only while the active segment is
                        // stationary; otherwise null is returned.
                        var orbit = baseObject.OrbitByJD(JD);
                        if (orbit != null && orbit.orbitType == SolarOrbit.OrbitType.Stationary)
                        {
                            var body = orbit.bodyMath as StationaryBodyMath;
                            return FormatUtils.FormatLonLat(body.latitude, "N", "S", 3);
                        }
                        return null;
                    }
                case "LON":
                    {
                        var orbit = baseObject.OrbitByJD(JD);
                        if (orbit != null && orbit.orbitType == SolarOrbit.OrbitType.Stationary)
                        {
                            var body = orbit.bodyMath as StationaryBodyMath;
                            return FormatUtils.FormatLonLat(body.longitude, "E", "W", 3);
                        }
                        return null;
                    }
                case "PERIOD":
                    return FormatUtils.FormatPeriod(baseObject.Period(JD));
                case "ELEV":
                    // Altitude is the distance from the parent's centre minus the parent's radius,
                    // converted by a fixed divisor before formatting as kilometres.
                    return FormatUtils.FormatKM((baseObject.GetEclipticPosition(JD).magnitude - baseObject.Parent(JD).Radius) / 0.0001569612305760477);
            }
            return null;
        }

        public override Texture Icon => Resources.Load<Texture>("Textures/Interface/Search/Missions/" + name + (Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty));

        public override string tag
        {
            get
            {
                // The tag is computed once and cached; id "0" is shown as "Santa".
                if (_tag == null)
                {
                    _tag = idString;
                    if (_tag == "0")
                        _tag = "Santa";
                }

                return _tag;
            }
        }

        public override string IconName
        {
            get
            {
                // A model tag for the segment active at the current time wins; otherwise the
                // mission's tag names the icon.
                var model = ObjectsDB.MissionModelTag(id, baseObject.OrbitByJD(TimeManager.Instance.JD));
                return "Missions/" + (string.IsNullOrEmpty(model) ? tag : model);
            }
        }

        public override string Comment
        {
            get { return Localization.Localize("MISSION_TYPE_TAG_VALUE_" + tag, "comment"); }
        }

        public double LaunchJD
        {
            get
            {
                var orbit = baseObject.orbits[0];
                // The reported launch date never precedes the date the first segment's data
                // becomes valid.
                return Math.Max(orbit.startJD, orbit.bodyMath.MinValidDate);
            }
            set
            {
                var orbit = baseObject.orbits[0];
                orbit.startJD = Math.Max(orbit.startJD, value);
            }
        }

        public double StopJD
        {
            get
            {
                var orbit = baseObject.orbits[baseObject.orbits.Count - 1];
                // The reported stop date never exceeds the date the last segment's data stays
                // valid, and the setter can only move finishJD earlier.
                return Math.Min(orbit.finishJD, orbit.bodyMath.MaxValidDate);
            }
            set
            {
                var orbit = baseObject.orbits[baseObject.orbits.Count - 1];
                orbit.finishJD = Math.Min(orbit.finishJD, value);
            }
        }

        public override IList<string> Search
        {
            get
            {
                // Built once and cached. The title comes first, the short title only if it differs
                // from the title, then the comment; null values are skipped.
                if (search == null)
                {
                    search = new List<string>();
                    {
                        string str1 = ShortTitle;
                        string str2 = Title;
                        string str3 = Comment;
                        if (str2 != null)
                            search.Add(str2);
                        if (str1 != null && str1 != str2)
                            search.Add(str1);
                        if (str3 != null)
                            search.Add(str3);
                    }
                }

                return search;
            }
        }
        
    }
}
