/*
 * Builds the sky catalogue once through a lazily created singleton and keeps it in flat lists by
 * kind, plus map, which holds a list for each SkyObjectType. Solar bodies, missions and satellites
 * move with time through UpdatePositions, while stars and other static objects get a fixed
 * position when they are added. Size and orrery settings are pushed to every moving object, and
 * RequestUpdates compares the small bodies against the database.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Sky {
    // The catalogue of everything in the sky, built at first use: the Sun, planets and moons
    // (SolarConstructor.CreateSolar), small bodies (CreateEllipticals), the database's missions of
    // each planet (CreateMissions), the missions of MissionData.json (MissionDataProvider), and the
    // stars, constellations, meteor showers and deep-sky objects of the database.
    public class Objects {
        private static Objects _instance;

        /// <summary>
        /// Null before the first Instance, after Reset, or when no planet or moon has the id looked
        /// up in Load.
        /// </summary>
        public static SolarObject sun;
        public static SolarObject earth;
        public static SolarObject moon;

        public Dictionary<SkyObjectType, List<SkyObject>> map = new Dictionary<SkyObjectType, List<SkyObject>>();
        // Planets, moons and small bodies.
        public List<SolarObject> solarObjects = new List<SolarObject>();
        // Planets and moons.
        public List<SkyObject> planets = new List<SkyObject>();
        public List<MissionSolarObject> missionObjects = new List<MissionSolarObject>();
        public List<SatelliteSolarObject> satellitesObj = new List<SatelliteSolarObject>();
        public List<int> satellitesID = new List<int>();
        public Santa santa;

        public event Action<object> SolarObjectsUpdate;

        /// <summary>
        /// The last value given to FakeSizeProgress; UpdateSatellites applies it to satellites
        /// added later.
        /// </summary>
        private float fakeSizeProgress;

        public static Objects Instance {
            get {
                if (_instance == null) {
                    // Assigned before loading: mission builders look bodies up through Instance.
                    _instance = new Objects();
                    _instance.Load();
                }
                return _instance;
            }
        }

        // Drops the catalogue; the next Instance builds it again.
        public static void Reset() {
            _instance = null;
            // The static bodies are cleared too, so none of them point into the dropped catalogue.
            sun = earth = moon = null;
        }

        private Objects() {
            foreach (SkyObjectType type in Enum.GetValues(typeof(SkyObjectType))) {
                // Every type except None gets a list, so map[obj.type] in the Add methods never
                // misses for those types; ContainsKey skips enum values that alias an earlier one.
                if (type != SkyObjectType.None && !map.ContainsKey(type))
                    map[type] = new List<SkyObject>();
            }
        }

        private void Load() {
            foreach (PlanetSolarObject planet in SolarConstructor.CreateSolar()) {
                planets.Add(planet);
                AddSolarObject(planet);
            }
            // These run before small bodies are added, so only planets and moons can match.
            sun = FindSolarObjectById(0);
            earth = FindSolarObjectById(3);
            moon = FindSolarObjectById(31);

            foreach (SolarObject elliptical in SolarConstructor.CreateEllipticals())
                AddSolarObject(elliptical);

            foreach (SkyObject obj in planets) {
                PlanetSolarObject planet = (PlanetSolarObject)obj;
                // Database missions are added before the MissionData.json ones, so a JSON mission
                // whose id is already taken is skipped by the check below.
                if (planet.HasMissions) {
                    foreach (MissionSolarObject mission in SolarConstructor.CreateMissions(planet))
                        AddMission(mission);
                }
            }

            foreach (MissionData data in MissionDataProvider.Instance.AllMissions) {
                if (data.type == "Satellite" || data.OrbitData == null || FindMissionById(data.id) != null)
                    continue;
                // A failing mission is logged and left out, so one bad entry does not stop the
                // catalogue from loading.
                try {
                    // Id 0 is built as Santa and also kept in the santa field.
                    if (data.id == 0) {
                        santa = new Santa(data);
                        AddMission(santa);
                    } else {
                        AddMission(MissionSolarObject.CreateFromMissionData(data));
                    }
                } catch (Exception e) {
                    Debug.LogError("Objects: mission " + data.name + ": " + e.Message);
                }
            }

            foreach (Star star in ObjectsDB.Stars())
                AddStatic(star);
            foreach (Constellation constellation in ObjectsDB.Constellations())
                AddStatic(constellation);
            foreach (Meteor meteor in ObjectsDB.Meteors())
                AddStatic(meteor);
            foreach (DeepSpaceObject dso in ObjectsDB.DeepSpaceObjects())
                AddStatic(dso);

            // Positions are first set at the current time with a zero origin, so position equals
            // realPosition until a caller passes another zero point.
            UpdatePositions(TimeManager.Instance.JD, Vector3D.zero);
        }

        private void AddSolarObject(SolarObject obj) {
            solarObjects.Add(obj);
            map[obj.type].Add(obj);
        }

        private void AddMission(MissionSolarObject mission) {
            missionObjects.Add(mission);
            map[mission.type].Add(mission);
        }

        private void AddStatic(StaticObject obj) {
            // Static objects are placed once at fakeDistance along their direction and never move
            // again, because UpdatePositions skips them.
            obj.realPosition = obj.direction * obj.fakeDistance;
            obj.position = obj.realPosition;
            map[obj.type].Add(obj);
        }

        // Moves every body of the solar system to JD: realPosition is the orrery-scaled
        // heliocentric position, position the same less the viewer's zero point.
        public void UpdatePositions(double JD, Vector3D zeroPoint) {
            // Solar bodies go first, so earth.position is current when the satellites below are
            // placed from it.
            foreach (SolarObject obj in solarObjects)
                UpdatePosition(obj, JD, zeroPoint);
            foreach (MissionSolarObject obj in missionObjects)
                UpdatePosition(obj, JD, zeroPoint);
            // A satellite's GetPosition is geocentric: it is placed from the Earth's position.
            foreach (SatelliteSolarObject obj in satellitesObj) {
                obj.position = earth.position + obj.GetPosition(JD, zeroPoint);
                obj.realPosition = obj.position + zeroPoint;
            }
        }

        private static void UpdatePosition(SolarObject obj, double JD, Vector3D zeroPoint) {
            obj.position = obj.GetPosition(JD, zeroPoint);
            // realPosition adds the zero point back: if GetPosition returns (6,0,0) and the zero
            // point is (4,0,0), realPosition is (10,0,0).
            obj.realPosition = obj.position + zeroPoint;
        }

        public SolarObject FindSolarObjectById(int id) {
            // Returns the first match in list order, or null.
            return solarObjects.Find(x => x.id == id);
        }

        public SolarObject SolarObjectByTag(string tag) {
            return solarObjects.Find(x => x.tag == tag);
        }

        public MissionSolarObject FindMissionById(int id) {
            return missionObjects.Find(x => x.id == id);
        }

        public MissionSolarObject MissionByName(string name) {
            return missionObjects.Find(x => x.name == name);
        }

        // 0 shows real sizes, 1 the orrery.
        public float FakeSizeProgress {
            get { return fakeSizeProgress; }
            // The value is pushed to every moving object; static objects are left as they are.
            set {
                fakeSizeProgress = value;
                foreach (SolarObject obj in solarObjects)
                    obj.FakeSizeProgress = value;
                foreach (MissionSolarObject obj in missionObjects)
                    obj.FakeSizeProgress = value;
                foreach (SatelliteSolarObject obj in satellitesObj)
                    obj.FakeSizeProgress = value;
            }
        }

        public void ResetGlobalMultiplier(bool orrery) {
            // Only solar objects get the multiplier, 1 in the orrery and 0 otherwise; missions and
            // satellites keep theirs.
            foreach (SolarObject obj in solarObjects)
                obj.UpdateGlobalMultiplier(orrery ? 1 : 0);
        }

        public void AddEllipticalSolarObject(SolarObject obj) {
            AddSolarObject(obj);
        }

        /// <summary>
        /// Works for any solar object, removing it both from the list and from its type's map
        /// entry.
        /// </summary>
        public void RemoveEllipticalSolarObject(SolarObject obj) {
            solarObjects.Remove(obj);
            map[obj.type].Remove(obj);
        }

        public void OnSolarObjectsUpdate() {
            // Raises SolarObjectsUpdate with the catalogue itself as the argument; nothing happens
            // when there are no subscribers.
            if (SolarObjectsUpdate != null)
                SolarObjectsUpdate(this);
        }

        // Compares the small bodies with the database and hands the differences to
        // ObjectsDB.OnUpdateEllipticals (inserted, updated, removed).
        public void RequestUpdates(Action done) {
            List<EllipticalObject> rows = ObjectsDB.EllipticalObjects();
            List<EllipticalObject> inserted = new List<EllipticalObject>();
            List<EllipticalObject> removed = new List<EllipticalObject>();
            foreach (EllipticalObject row in rows) {
                // A row counts as present only if some object has both its id and its type.
                if (solarObjects.Find(x => x.id == row.id && x.type == row.type) == null)
                    inserted.Add(row);
            }
            foreach (SolarObject obj in solarObjects) {
                // Only elliptical objects can be reported as removed, and each removed entry
                // carries just the id, type and name.
                if (obj.IsElliptical && rows.Find(x => x.id == obj.id && x.type == obj.type) == null)
                    removed.Add(new EllipticalObject { id = obj.id, type = obj.type, name = obj.name });
            }
            // The updated list is always empty, and everything runs synchronously, so done is
            // called right after the handler returns.
            if (ObjectsDB.OnUpdateEllipticals != null)
                ObjectsDB.OnUpdateEllipticals(inserted, new List<EllipticalObject>(), removed);
            if (done != null)
                done();
        }

        public void UpdateSatellites() {
            foreach (SatelliteSolarObject satellite in satellitesObj) {
                satellite.FakeSizeProgress = fakeSizeProgress;
                // Satellites added to satellitesObj since the last change get the current size
                // setting and are hidden in the orrery before listeners are told.
                satellite.HideInOrrery = true;
            }
            OnSolarObjectsUpdate();
        }
    }
}
