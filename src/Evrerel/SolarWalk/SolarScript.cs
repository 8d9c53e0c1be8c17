/*
 * Creates a Unity game object for each solar, mission and Earth-satellite object and places it
 * under a container chosen by type. Each frame it switches every object on or off by the viewer's
 * visibility test. Awake creates the Earth-satellite list and subscribes to category refreshes.
 * Init must run before Update, since it sets the viewer, builds the object list and moon table,
 * and starts the elliptical feed, whose callback adds, resets or destroys objects. Queries map
 * base objects to solar objects, list moons and pair missions with objects as LinkedMission
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;
using Evrerel.Astronomy;
using System.Linq;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Read-only pairing of a mission, the object it is linked to and the time to select, built by
    /// GetMissions.
    /// </summary>
    public class LinkedMission
    {
        public LinkedMission(MissionSolarObject mission, SolarObject linkedObject, SelectTime selectTime)
        {
            Mission = mission;
            LinkedObject = linkedObject;
            SelectTime = selectTime;
        }

        public MissionSolarObject Mission { get; private set; }
        public SolarObject LinkedObject { get; private set; }
        public SelectTime SelectTime { get; private set; }
    }

    public class SolarScript : MonoBehaviour
    {
        /// <summary>
        /// Order matters: SunAndPlanets yields objects in this order and Planets drops the first
        /// entry.
        /// </summary>
        static readonly string[] _planetTags = new[] { "Sun", "Mercury", "Venus", "Earth", "Mars", "Jupiter", "Saturn", "Uranus", "Neptune", "Ninth" };

        public GameObject prefab;
        public GameObject planets;
        public GameObject missions;
        public GameObject moons;
        public GameObject satellites;
        public GameObject ellipticals;
        public GameObject asteroids;
        public GameObject dwarfs;
        public GameObject comets;

        /// <summary>
        /// Cache filled lazily by GetSolarObjectFromBase; only successful lookups are stored.
        /// </summary>
        public Dictionary<BaseSolarObject, SolarObject> BaseSolarToSolar = new Dictionary<BaseSolarObject, SolarObject>();
        private List<SolarGameObject> _gameObjects;
        private IViewer skyViewer;
        private ISelection selection;
        /// <summary>
        /// Built once in PrepareGameObjects: for every solar object, the objects that list it among
        /// their parents.
        /// </summary>
        private Dictionary<SolarObject, List<SolarObject>> _moonsForObject;
        /// <summary>
        /// Satellites added through AddSatellite or UpdateSatellites, kept unique by id;
        /// GetMissions links all of them to Earth.
        /// </summary>
        private List<MissionSolarObject> _missionsForEarth;
        List<SolarObject> emptyList = new List<SolarObject>();

        /// <summary>
        /// Satellite category loaded at start by FillSatelliteObjects.
        /// </summary>
        public static string MainCategoryName
        {
            get { return "SLW2_v4"; }
        }

        void Awake()
        {
            _missionsForEarth = new List<MissionSolarObject>();
            // The list is created before subscribing because the refresh handler and AddSatellite
            // both use it; the subscription is removed in OnDestroy.
            SatellitesCollection.RefreshNeeded += RefreshCaterogy;
        }

        void OnDestroy()
        {
            SatellitesCollection.RefreshNeeded -= RefreshCaterogy;
            // Removing a handler that Init never added leaves the event unchanged.
            InfoProvider.OnInfoModeChanged -= InfoModeChanged;
        }

        /// <summary>
        /// PrepareGameObjects must come before UpdateEllipticals, because RefreshEllipticals adds
        /// to and removes from _gameObjects.
        /// </summary>
        public void Init()
        {
            skyViewer = SkyCoreBase.Viewer;
            PrepareGameObjects();
            UpdateEllipticals();
            UpdateHideInOrrery();
            InfoProvider.OnInfoModeChanged += InfoModeChanged;
        }

        void InfoModeChanged(string infoMode, IInfoObject infoObject)
        {
            SolarObject obj = infoObject as SolarObject;
            if (obj == null)
                return;

            SolarGameObject solarGameObject = GetSolarGameObject(obj);

            if (null == solarGameObject)
                return;

            // A mode name such as "Night" becomes "NightMode"; a null mode sets SurfaceMode to an
            // empty string.
            string postFix = infoMode != null ? infoMode + "Mode" : string.Empty;

            solarGameObject.BodyObject.SurfaceMode = postFix;
        }

        /// <summary>
        /// Returns the first game object whose solar object has this tag, or null.
        /// </summary>
        public SolarGameObject FindObjectByTag(string tag)
        {
            return _gameObjects.Find(x => x.solarObject.tag == tag);
        }

        /// <summary>
        /// Missions and satellites are hidden in the orrery here; asteroids, dwarfs and comets are
        /// hidden each time RefreshEllipticals runs.
        /// </summary>
        void UpdateHideInOrrery()
        {
            foreach (var obj in Objects.Instance.map[SkyObjectType.Mission])
            {
                var solObj = (SolarObject)obj;
                solObj.HideInOrrery = true;
            }

            foreach (var obj in Objects.Instance.map[SkyObjectType.Satellite])
            {
                var solObj = (SolarObject)obj;
                solObj.HideInOrrery = true;
            }
        }

        void UpdateEllipticals()
        {
            // The callback is registered before updates are requested, so the response reaches
            // RefreshEllipticals.
            ObjectsDB.OnUpdateEllipticals = RefreshEllipticals;
            Objects.Instance.RequestUpdates(null);
        }

        /// <summary>
        /// Applies removals, then resets, then insertions, then hides the small-body types so that
        /// new objects are covered too, and finally notifies Objects. Incoming entries are matched
        /// to solar objects by both id and type.
        /// </summary>
        void RefreshEllipticals(List<EllipticalObject> inserted, List<EllipticalObject> updated, List<EllipticalObject> removed)
        {
            // Each removed object is taken out of Objects, and its game object is dropped from the
            // list and destroyed.
            foreach (var ellipticalObject in removed)
            {
                var solarObject = Objects.Instance.solarObjects.Find(obj => obj.id == ellipticalObject.id && obj.type == ellipticalObject.type);
                Objects.Instance.RemoveEllipticalSolarObject(solarObject);
                var gameObject = _gameObjects.Find(obj => obj.solarObject == solarObject);
                _gameObjects.Remove(gameObject);
                Destroy(gameObject.gameObject);
            }

            foreach (var ellipticalObject in updated)
            {
                var solarObject = Objects.Instance.solarObjects.Find((obj) => obj.id == ellipticalObject.id && obj.type == ellipticalObject.type);
                // Updated entries with no matching solar object are skipped.
                if (solarObject != null)
                {
                    SolarConstructor.ResetEllipticalObject(solarObject, ellipticalObject);
                }
            }

            if (inserted.Count > 0)
            {
                // Written only when something was inserted: today's short date and the inserted
                // count plus 3.
                PlayerPrefs.SetString("SSBDate", DateTime.Now.ToShortDateString());
                PlayerPrefs.SetString("SSBCount", (inserted.Count + 3).ToString());
            }
            foreach (var ellipticalObject in inserted)
            {
                var solarObject = SolarConstructor.CreateEllipticalObject(ellipticalObject);
                // New objects take the current fake-size progress so they match the objects
                // already shown.
                solarObject.FakeSizeProgress = Objects.Instance.FakeSizeProgress;
                Objects.Instance.AddEllipticalSolarObject(solarObject);
                var gameObject = CreateSolarGameObject(solarObject);
                _gameObjects.Add(gameObject);
            }

            foreach (var obj in Objects.Instance.map[SkyObjectType.Asteroid])
            {
                var solObj = (SolarObject)obj;
                solObj.HideInOrrery = true;
            }

            foreach (var obj in Objects.Instance.map[SkyObjectType.Dwarf])
            {
                var solObj = (SolarObject)obj;
                solObj.HideInOrrery = true;
            }
            foreach (var obj in Objects.Instance.map[SkyObjectType.Comet])
            {
                var solObj = (SolarObject)obj;
                solObj.HideInOrrery = true;
            }

            Objects.Instance.OnSolarObjectsUpdate();
        }

        void FillSatelliteObjects()
        {
            SatellitesCategory category = SatellitesCollection.FindCategory(MainCategoryName);
            if (category != null)
            {
                category.satellites.ForEach(sat =>
                                            {
                                                AddSatellite(sat);
                                            });
            }
        }


        /// <summary>
        /// Ignored until PrepareGameObjects has created the list, when the id is already tracked,
        /// or when MissionDataProvider does not know the id.
        /// </summary>
        public void AddSatellite(SatelliteSolarObject satellite)
        {
            if (_gameObjects == null)
            {
                return;
            }
            if (SatelliteExists(satellite)) {
                return;
            }
            if (!MissionDataProvider.Instance.SatelliteExists(satellite.id))
            {
                return;
            }
            _missionsForEarth.Add(satellite);
            _gameObjects.Add(CreateSolarGameObject(satellite));
        }

        /// <summary>
        /// Solar objects with id 9 get no game object but still get an entry in the moon table;
        /// mission objects and the main satellite category follow.
        /// </summary>
        void PrepareGameObjects()
        {
            _gameObjects = new List<SolarGameObject>();
            List<SolarObject> solarObjects = Objects.Instance.solarObjects;
            List<MissionSolarObject> missionObjects = Objects.Instance.missionObjects;
            foreach (SolarObject current in solarObjects)
            {
                if (current.id != 9)
                {
                    _gameObjects.Add(CreateSolarGameObject(current));
                }
            }
            foreach (MissionSolarObject current2 in missionObjects)
            {
                _gameObjects.Add(CreateSolarGameObject(current2));
            }
            FillSatelliteObjects();
            // Computed over all solar objects, so each one has a list, possibly empty.
            _moonsForObject = solarObjects.ToDictionary((x) => x, (x) => FindChildren(solarObjects, x));
        }

        /// <summary>
        /// Keeps every object whose AllParents contains the parent's base object, except objects
        /// with id 10.
        /// </summary>
        List<T> FindChildren<T>(List<T> objects, SolarObject parent) where T : SolarObject
        {
            return objects
                .Where(x => x.baseObject.AllParents.Contains(parent.baseObject)
                        && x.id != 10) 
                .ToList();
        }

        void Update()
        {
            // SetActive is called only when visibility has changed, not on every frame.
            int count = _gameObjects.Count;
            for (int i = 0; i != count; i++)
            {
                SolarGameObject gameObj = _gameObjects[i];
                bool isVisibleOnMap = skyViewer.IsVisible(gameObj.solarObject);
                if (gameObj.gameObject.activeSelf != isVisibleOnMap)
                {
                    gameObj.gameObject.SetActive(isVisibleOnMap);
                }
            }
        }

        public SolarGameObject CreateSolarGameObject(SolarObject solarObject)
        {

            SolarGameObject solarGameObject = (Instantiate(prefab) as GameObject).GetComponent<SolarGameObject>();
			TransparentSorter ts = SkyCore.skyViewer.cameraManager.MainCamera.gameObject.GetComponent<TransparentSorter>();
			solarGameObject.Create(solarObject);
			// Non-planets go under a container for their type, and missions and satellites get
			// their object's name appended; any other non-planet type goes under this object.
			// Planets flagged IsMoon go under moons, the rest under planets.
			if (solarObject.type != SkyObjectType.Planet)
            {
                if (solarObject.type == SkyObjectType.Mission)
                {
                    solarGameObject.transform.parent = this.missions.transform;
                    solarGameObject.name = solarGameObject.name + "(" + solarObject.name + ")";
                }
                else
                {
                    if (solarObject.type == SkyObjectType.Satellite)
                    {
                        solarGameObject.transform.parent = satellites.transform;
                        solarGameObject.name = solarGameObject.name + "(" + solarObject.name + ")";
                    }
                    else
                    {
                        if (solarObject.type == SkyObjectType.Asteroid)
                        {
                            solarGameObject.transform.parent = asteroids.transform;
                        }
                        else
                        {
                            if (solarObject.type == SkyObjectType.Dwarf)
                            {
                                solarGameObject.transform.parent = dwarfs.transform;
                            }
                            else
                            {
                                if (solarObject.type == SkyObjectType.Comet)
                                {
                                    solarGameObject.transform.parent = comets.transform;
                                }
                                else
                                {
                                    solarGameObject.transform.parent = base.gameObject.transform;
                                }
                            }
                        }
                    }
                }

                return solarGameObject;
            }
            if (solarObject.IsMoon)
            {
                solarGameObject.transform.parent = moons.transform;
                return solarGameObject;
            }
            solarGameObject.transform.parent = planets.transform;
            return solarGameObject;
        }

        public BaseSolarObject GetBaseSolarObject(string name)
        {
            var solarObject = Objects.Instance.SolarObjectByTag(name);
            return solarObject != null ? solarObject.baseObject : null;
        }

        /// <summary>
        /// A jd of -1 means TimeManager's current JD. Satellites always resolve to Objects.earth
        /// without consulting their base object.
        /// </summary>
        public SolarObject GetParentSolarObject(SolarObject obj, double jd = -1)
        {
            if (obj == null)
                return null;
            if (obj.type == SkyObjectType.Satellite)
                return Objects.earth;

            var parent = obj.baseObject.Parent(jd == -1 ? TimeManager.Instance.JD : jd);
            return GetSolarObjectFromBase(parent);
        }

        public SolarObject GetSolarObjectFromBase(BaseSolarObject bso)
        {
            if (bso == null)
                return null;

            // A miss scans Objects.Instance.solarObjects and caches the match. When nothing
            // matches, null is returned and nothing is cached, so the next call scans again.
            if (!BaseSolarToSolar.ContainsKey(bso))
            {
                SolarObject res = null;
                foreach (SolarObject item in Objects.Instance.solarObjects)
                {
                    if (item.baseObject == bso)
                    {
                        BaseSolarToSolar.Add(bso, item);
                        res = item;
                        break;
                    }
                }

                return res;
            }
            return BaseSolarToSolar[bso];
        }

        public SolarGameObject GetSolarGameObject(SolarObject sObj)
        {
            return _gameObjects.Find(x => x.solarObject == sObj);
        }

        /// <summary>
        /// Mission data is taken in ascending id order; entries typed "Satellite" and ids with no
        /// mission object are skipped. For Earth, every tracked satellite is appended at the end.
        /// </summary>
        public List<LinkedMission> GetMissions(SolarObject obj)
        {
            var missionDatas = MissionDataProvider.Instance.GetMissionsForObject(obj);
            var linkedMissions = new List<LinkedMission>();

            missionDatas.Sort((x, y) => x.id.CompareTo(y.id));
            for (int i = 0; i != missionDatas.Count; i++)
            {
                var missionData = missionDatas[i];
                {
                    if (missionData.type == "Satellite")
                    {
                        continue;
                    }
                }
				
				MissionSolarObject solarMission = Objects.Instance.FindMissionById(missionData.id);

				if (solarMission == null) { 
					continue;
				}

                // A stationary orbit around this object's base object takes priority, and the
                // selection covers that orbit's start and finish.
                if (solarMission.StationaryOrbit != null && solarMission.StationaryOrbit.parent == obj.baseObject)
                {
                    var selectTime = SelectTime.ExactOrNothing(solarMission.StationaryOrbit.startJD, solarMission.StationaryOrbit.finishJD);
                    linkedMissions.Add(new LinkedMission(solarMission, obj, selectTime));
                }
                else
                {
                    ObjectLink tagLink = missionData.tagLinks.FirstOrDefault(x => { return x.objID == obj.objString; });
                    if (solarMission != null && tagLink != null)
                    {
                        // When endJD is not 1e7 the midpoint is chosen, e.g. start 2451000 and end
                        // 2451010 give 2451005; otherwise start and end go to ExactOrNothing.
                        SelectTime selectTime = tagLink.endJD != 1e7 ? SelectTime.Exact((tagLink.startJD + tagLink.endJD) / 2) : SelectTime.ExactOrNothing(tagLink.startJD, tagLink.endJD);
                        linkedMissions.Add(new LinkedMission(solarMission, obj, selectTime));
                    }
                }
            }

            if (obj.name == "Earth")
            {
                foreach (MissionSolarObject mission in _missionsForEarth)
                {
                    SolarOrbit orbit = null;
                    // The last orbit using SatelliteBodyMath wins, since the loop does not stop at
                    // the first one; without any, SelectTime.Nothing is used.
                    for (int i = 0; i != mission.baseObject.orbits.Count; i++)
                    {
                        SolarOrbit cur = mission.baseObject.orbits[i];
                        if (cur.bodyMath is SatelliteBodyMath)
                        {
                            orbit = cur;
                        }
                    }
                    linkedMissions.Add(new LinkedMission(mission, obj, orbit != null ? SelectTime.ExactOrNothing(orbit.startJD, orbit.finishJD) : SelectTime.Nothing));
                }
            }

            return linkedMissions;
        }

        /// <summary>
        /// Returns a read-only view of the moon list. Before PrepareGameObjects, for null, or for
        /// an object not in the table, the shared empty list is returned.
        /// </summary>
        public IList<SolarObject> GetMoons(SolarObject obj)
        {
            if (_moonsForObject == null)
                return emptyList;
            if ((obj != null) && _moonsForObject.ContainsKey(obj))
            {
                return _moonsForObject[obj].AsReadOnly();
                
            }

            return emptyList;

        }

        public IEnumerable<SolarObject> Planets
        {
            get
            {
                // Drops the first tag, so the Sun is left out.
                return SunAndPlanets.Skip(1);
            }
        }

        public IEnumerable<SolarObject> SunAndPlanets
        {
            get
            {
                // Evaluated afresh on each enumeration, in _planetTags order.
                return _planetTags.Select(x => Objects.Instance.SolarObjectByTag(x));
            }
        }


        /// <summary>
        /// Handler for SatellitesCollection.RefreshNeeded: reloads the satellites of the named
        /// category.
        /// </summary>
        void RefreshCaterogy(string name)
        {
            SatellitesCategory category = SatellitesCollection.FindCategory(name);
            UpdateSatellites(category.satellites);
        }

        /// <summary>
        /// A satellite whose id is already tracked replaces the tracked entry, and the first game
        /// object with that id is pointed at the new instance instead of being recreated. An
        /// untracked id goes through AddSatellite and its checks.
        /// </summary>
        private void UpdateSatellites(List<SatelliteSolarObject> newSatellites)
        {
            newSatellites.ForEach(newSat =>
                                  {
                bool isNewSatellite = true;
                for (int i = 0; i != _missionsForEarth.Count; i++)
                {
                    if (_missionsForEarth[i].id == newSat.id)
                    {
                        _missionsForEarth[i] = newSat;
                        foreach (SolarGameObject gameObject in _gameObjects)
                        {
                            if (gameObject.solarObject.id == newSat.id)
                            {
                                gameObject.solarObject = _missionsForEarth[i];
                                break;
                            }
                        }
                        isNewSatellite = false;
                        break;
                    }
                }
                if (isNewSatellite)
                {
                    AddSatellite(newSat);
                }
            });
        }

        /// <summary>
        /// Returns -1 when no tracked satellite has this id.
        /// </summary>
        private int GetSatelliteIndex(int noradID)
        {
            return _missionsForEarth.FindIndex(x => { return x.id == noradID; });
        }

        private bool SatelliteExists(SatelliteSolarObject satellite)
        {
            int index = GetSatelliteIndex(satellite.id);
            return index != -1;
        }
    }
}
