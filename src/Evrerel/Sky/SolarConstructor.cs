/*
 * Builds the solar-system objects the sky shows, each wrapped around body math that gives position
 * and rotation over time. Planets and moons come from the planet table, and asteroids, dwarf
 * planets and comets come from the elliptical table. CreateSolar links each body to a parent that
 * was built before it, while every small body gets the one lazily created Sun from CreateBaseSun
 * as its orbit parent. Some asteroids and comets, picked by id, get a chain of fixed orbits
 * followed by the table orbit, passed to MultiEllipseBodyMath. The Reset methods rebuild only the
 * body math of an existing object, and missions are gathered per parent body in three kinds.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Astronomy.Planets.Celestia.Rotation;
using Evrerel.Sky;

namespace Evrerel.Sky {
    public static class SolarConstructor {
        /// <summary>
        /// Sun used as orbit parent by every body built from the elliptical table and by parentless
        /// planets. It is null until CreateBaseSun first runs and is then reused, so all those
        /// orbits point at one instance.
        /// </summary>
        public static BaseSolarObject baseSun;

        public static List<PlanetSolarObject> CreateSolar() {
            // Maps each planet table id to its body math: planets use one digit and moons use
            // their planet's digit followed by an index, e.g. 63 is the third moon listed under 6.
            // An id in the table that is missing here makes the indexer below throw
            // KeyNotFoundException.
            Dictionary<int, IBodyMath> planetsDict = new Dictionary<int, IBodyMath> {
                { 0, PrimaryPlanets.sun},
                { 1, PrimaryPlanets.mercury},
                { 2, PrimaryPlanets.venus},
                { 3, PrimaryPlanets.earth},
                { 31, PrimaryPlanets.moon},
                { 4, PrimaryPlanets.mars},
                { 41, MarsMoons.phobos},
                { 42, MarsMoons.deimos},
                { 5 , PrimaryPlanets.jupiter},
                { 51, JupiterMoons.callisto},
                { 52, JupiterMoons.ganymede},
                { 53, JupiterMoons.europa},
                { 54, JupiterMoons.io},
                { 6 , PrimaryPlanets.saturn},
                { 61, SaturnMoons.hyperion},
                { 62, SaturnMoons.iapetus},
                { 63, SaturnMoons.titan},
                { 64, SaturnMoons.rhea},
                { 65, SaturnMoons.dione},
                { 66, SaturnMoons.tethys},
                { 67, SaturnMoons.enceladus},
                { 68, SaturnMoons.mimas},
                { 7 , PrimaryPlanets.uranus},
                { 71, UranusMoons.oberon},
                { 72, UranusMoons.titania},
                { 73, UranusMoons.umbriel},
                { 74, UranusMoons.ariel},
                { 75, UranusMoons.miranda},
                { 8 , PrimaryPlanets.neptune},
                { 81, NeptuneMoons.triton},
                { 82, NeptuneMoons.larissa},
                { 83, NeptuneMoons.proteus},
                { 84, NeptuneMoons.nereid},
                { 9 , PrimaryPlanets.pluto},
                { 10, PrimaryPlanets.ninth},
                { 91, PlutoSystem.pluto},
                { 92, PlutoSystem.charon}
            };

            // Table order matters, because a body can only be linked to a parent that appears
            // earlier in this list.
            List<PlanetObject> planetObjects = new List<PlanetObject>(ObjectsDB.PlanetObject());
            List<PlanetSolarObject> planets = new List<PlanetSolarObject>();
            foreach (PlanetObject planetObject in planetObjects) {
                SolarObject parentPlanet = null;
                bool isSatellite = false;

                // A body whose parentID equals its own id is treated as a root, with no parent and
                // no satellite flag.
                if (planetObject.parentID != planetObject.id) {
                    // A body is a satellite unless its parent is id 0 or it is id 91. For example,
                    // id 31 with parent 3 is a satellite, id 1 with parent 0 is not, and id 91 is
                    // not.
                    isSatellite = (planetObject.parentID != 0) && (planetObject.id != 91);
                    // Linear scan over the bodies built so far. With duplicate ids the last match
                    // wins, and a parent listed later in the table is not found, which leaves
                    // parentPlanet null.
                    foreach (PlanetSolarObject p in planets) {
                        if (planetObject.parentID == p.id) {
                            parentPlanet = p;
                        }
                    }
                }
                PlanetSolarObject s = new PlanetSolarObject(
                    planetObject,
                    parentPlanet,
                    planetsDict[planetObject.id],
                    isSatellite);
                // A parentless body other than the Sun (the Pluto system's barycentre) orbits the
                // Sun that the small bodies share and no sky object holds: its orbit has a parent
                // for its local rotation, and a climb from it finds no parent object.
                if (parentPlanet == null && planetObject.id != 0)
                    s.baseObject.orbits[0].parent = CreateBaseSun();

                planets.Add(s);
            }

            return planets;
        }

        /// <summary>
        /// The main orbit takes its pericenter from semi-major axis and eccentricity and turns the
        /// period from years into days, e.g. 4.6 years gives 1680.15 days. Three ids get a fixed
        /// orbit ahead of the main orbit and use EclipticFrame. Every other id gets a single-orbit
        /// BodyMath in EquatorFrame.
        /// </summary>
        private static IBodyMath CreateBodyMathFromElliptical(EllipticalObject ellipticalObject) {
            EllipticalOrbit mainOrbit = new EllipticalOrbit(
                AstroConstants.Pericenter(ellipticalObject.semiMajorAxis, ellipticalObject.eccentricity),
                ellipticalObject.eccentricity,
                ellipticalObject.inclination,
                ellipticalObject.ascendingNode,
                ellipticalObject.argOfPericenter,
                ellipticalObject.meanAnomaly,
                ellipticalObject.period * 365.25,
                ellipticalObject.epoch,
                false
            );



            // The fixed orbit's elements are given directly rather than derived from the row,
            // while the rotation uses the same period 10 and offset 0 as the default case.
            if (ellipticalObject.id == 2000001) { // ID == 1 - Ceres
                EllipticalOrbit orbit = new EllipticalOrbit(
                    382663235.37451243000,
                    0.0758167304028416900,
                    10.5927059993994700000,
                    80.3284662396348500000,
                    72.6066749140850800000,
                    124.5844925649829000000,
                    1681.89261661599000000,
                    2457134.5000000000000,
                    false
                );

                UniformRotationModel rotation = new UniformRotationModel(
                    10,
                    0,
                    ellipticalObject.epoch
                );

                // Inserting at 0 and then 1 on an empty list puts the fixed orbit at index 0 and
                // the table orbit at index 1, and MultiEllipseBodyMath receives them in that
                // order.
                List<EllipticalOrbit> orbits = new List<EllipticalOrbit>();
                orbits.Insert(0, orbit);
                orbits.Insert(1, mainOrbit);

                return new MultiEllipseBodyMath(orbits,
                    rotation, BodyMath.EclipticFrame, PrimaryPlanets.sun);
            }

            // Same two-orbit chain as the branch above, with its own fixed elements.
            if (ellipticalObject.id == 2000004) { // ID == 4 - Vesta
                EllipticalOrbit orbit = new EllipticalOrbit(
                    322422003.13948580000,
                    0.0879815670119255700,
                    7.1356900338000590000,
                    103.8677317434124000000,
                    150.4877658013714000000,
                    156.5532124337778000000,
                    1326.911299807337000000,
                    2456171.5500000000000,
                    false
                );

                UniformRotationModel rotation = new UniformRotationModel(
                    10,
                    0,
                    ellipticalObject.epoch
                );

                List<EllipticalOrbit> orbits = new List<EllipticalOrbit>();
                orbits.Insert(0, orbit);
                orbits.Insert(1, mainOrbit);

                return new MultiEllipseBodyMath(orbits,
                    rotation, BodyMath.EclipticFrame, PrimaryPlanets.sun);
            }

            if (ellipticalObject.id == 2000433) { // ID == 433 - Eros
                EllipticalOrbit orbit = new EllipticalOrbit(
                    169524640.16061214000,
                    0.2229067465537275300,
                    10.8294436171100900000,
                    304.4106443916103000000,
                    178.6275233355673000000,
                    294.7487730651244000000,
                    643.2056457887136000000,
                    2451968.5000000000000,
                    false
                );
                // Rotation period in days: 0.21958333 × 24 is about 5.27 hours.
                double period = 0.21958333333333332;
                double obliquity = 89.0f;
                double W0 = 120.0f;
                double K = 90.0f;

                // Unlike the default model, this one is anchored at JD 2451545.0, the J2000.0
                // epoch, and takes obliquity and K as extra arguments.
                UniformRotationModel rotation = new UniformRotationModel(
                    period,
                    W0,
                    2451545.0,
                    obliquity,
                    K
                );

                List<EllipticalOrbit> orbits = new List<EllipticalOrbit>();
                orbits.Insert(0, orbit);
                orbits.Insert(1, mainOrbit);

                return new MultiEllipseBodyMath(orbits,
                    rotation, BodyMath.EclipticFrame, PrimaryPlanets.sun);
            }

            // Default for any other id: one orbit, a rotation model of 10 with offset 0 at the
            // row's epoch, in EquatorFrame.
            return new BodyMath(mainOrbit,
                new UniformRotationModel(10, 0, ellipticalObject.epoch), BodyMath.EquatorFrame, PrimaryPlanets.sun);
        }
        /// <summary>
        /// Public builder for a bare BaseSolarObject without the asteroid, dwarf or comet wrapper.
        /// Whether the orbit counts as regular comes from the eccentricity through
        /// OrbitBuilder.IsRegular.
        /// </summary>
        public static BaseSolarObject CreateBaseSolarObject(EllipticalObject ellipticalObject) {
            BaseSolarObject parent = CreateBaseSun();
            IBodyMath bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
            bool regularOrbit = OrbitBuilder.IsRegular(ellipticalObject.eccentricity);

            return new BaseSolarObject(ellipticalObject.name,
                bodyMath,
                parent,
                ellipticalObject.radius,
                regularOrbit,
                1
            );
        }

        /// <summary>
        /// Builds the same base object as CreateBaseSolarObject, then wraps it together with its
        /// table row as an AsteroidSolarObject.
        /// </summary>
        private static AsteroidSolarObject CreateAsteroid(EllipticalObject ellipticalObject) {
            BaseSolarObject parent = CreateBaseSun();
            IBodyMath bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
            bool regularOrbit = OrbitBuilder.IsRegular(ellipticalObject.eccentricity);

            BaseSolarObject baseObject = new BaseSolarObject(ellipticalObject.name,
                bodyMath,
                parent,
                ellipticalObject.radius,
                regularOrbit,
                1
            );
            return new AsteroidSolarObject(ellipticalObject, baseObject);
        }

        /// <summary>
        /// Keeps the existing object and replaces only its body math, so anything holding a
        /// reference to it sees the new orbit.
        /// </summary>
        private static void ResetAsteroid(SolarObject solarObject, EllipticalObject ellipticalObject) {
            BaseSolarObject parent = CreateBaseSun();
            IBodyMath bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
            solarObject.baseObject.ChangeBody(bodyMath);
        }

        /// <summary>
        /// Like CreateAsteroid, except that the orbit is always marked as not regular, whatever the
        /// eccentricity.
        /// </summary>
        private static DwarfSolarObject CreateDwarf(EllipticalObject ellipticalObject) {
            BaseSolarObject parent = CreateBaseSun();
            IBodyMath bodyMath = CreateBodyMathFromElliptical(ellipticalObject);

            BaseSolarObject baseObject = new BaseSolarObject(ellipticalObject.name,
                bodyMath,
                parent,
                ellipticalObject.radius,
                false,
                1
            );
            return new DwarfSolarObject(ellipticalObject, baseObject);
        }

        private static void ResetDwarf(SolarObject solarObject, EllipticalObject ellipticalObject) {
            BaseSolarObject parent = CreateBaseSun();
            IBodyMath bodyMath = CreateBodyMathFromElliptical(ellipticalObject);
            solarObject.baseObject.ChangeBody(bodyMath);
        }

        /// <summary>
        /// Starts from period 10 with W0 and K at 0, and two comet ids override these. Halley's
        /// 0.51684583 days is about 12.4 hours and 67P's 1.69583333 days is about 40.7 hours; 67P
        /// keeps W0 and K at 0.
        /// </summary>
        private static UniformRotationModel CometRotationModel(EllipticalObject ellipticalObject) {
            double period = 10;
            double W0 = 0;
            double K = 0;
            if (ellipticalObject.id == 1000012) { // Halley - 1P/Halley
                period = 0.5168458333333333;
                W0 = 64.1;
                K = 69.3;

            } else if (ellipticalObject.id == 1000093) { // 67P/Churyumov-Gerasimenko
                period = 1.6958333333333335;
            }
            // Every comet's model shares the J2000.0 epoch, JD 2451545.0, and a second argument of
            // 0.
            UniformRotationModel rotationModel = new UniformRotationModel(period, 0, 2451545.0, W0, K);
            return rotationModel;
        }

        /// <summary>
        /// Logs only when par strays from 1 by more than limit. For example, par 1.05 with limit
        /// 0.01 logs str, name and a deviation of about 0.05, while par 1.005 logs nothing.
        /// </summary>
        private static void CompareParameters(double par, double limit, string str, string name) {
            if (System.Math.Abs(par - 1) > limit) {
                UnityEngine.Debug.Log(str + " " + name + ": " + System.Math.Abs(par-1));
            }
        }

        /// <summary>
        /// Four comet ids get a fixed earlier orbit, and Halley also gets a later fixed one. Those
        /// comets add the table orbit as the last link of a chain, and all other comets use a
        /// single CometOrbit.
        /// </summary>
        private static IBodyMath CreateCometBodyMath(EllipticalObject ellipticalObject) {
            EllipticalOrbit pastOrbit = null;
            EllipticalOrbit presentOrbit=null;

            if (ellipticalObject.id == 1000012) { // Halley - 1P/Halley
                pastOrbit = new EllipticalOrbit(
                    185987104.82368720000,
                    0.6409702117579090000,
                    7.0401455671438060000,
                    50.1417972582402200000,
                    12.7859725881609900000,
                    320.9853606573006000000,
                    2353.633492137019000000,
                    2456992.5000000000000,
                    false
                );

                presentOrbit = new EllipticalOrbit(
                    185674243.06698440000,
                    0.6417476346311201000,
                    7.0502240706781240000,
                    50.0579629777883600000,
                    12.8417960085539600000,
                    63.3775958703736500000,
                    2355.343224570705000000,
                    2457662.5000000000000,
                    false
                );

            } else if (ellipticalObject.id == 1000036) {// Hale-Bopp - C/1995 O1
                pastOrbit = new EllipticalOrbit(
                     87829507.842496780000,
                              0.9672764976925259000,
                    162.2421954845200000000,
                     58.8600610092116400000,
                    111.8656491416239000000,
                      0.3701613148154018000,
                  27757.561730511320000000,
                2446499.5000000000000,
                false
                );
            } else if (ellipticalObject.id == 1000041) {  // Encke - 2P/Encke
                pastOrbit = new EllipticalOrbit(
                    158374513.50394937000,
                              0.6949782670695595000,
                     13.6195842135871300000,
                    219.7590602529513000000,
                    181.2076743024577000000,
                      1.1790460412829090000,
                   2361.7943175417970000000,
                2455505.5000000000000,
                false
                );
            } else if (ellipticalObject.id == 1000093) {// 67P/Churyumov-Gerasimenko
                pastOrbit = new EllipticalOrbit(
                    225319192.66093920000,
                              0.5174933697366059000,
                     10.5301596642652400000,
                     68.9381222690413900000,
                    178.8380158577531000000,
                    359.8544425172207000000,
                   2014.4322249512980000000,
                2453556.0000000000000,
                false
                );
            }
            
            // Only comets given a fixed orbit above reach this chain.
            if (pastOrbit != null) {
                // Pericenter distance is stored in AU and multiplied by 149597870.7 kilometres per
                // AU, e.g. 0.586 AU becomes about 87,664,352 km. The period goes from years to
                // days.
                EllipticalOrbit currentOrbit = new EllipticalOrbit(
                ellipticalObject.pericenterDistance * 149597870.7,
                ellipticalObject.eccentricity,
                ellipticalObject.inclination,
                ellipticalObject.ascendingNode,
                ellipticalObject.argOfPericenter,
                ellipticalObject.meanAnomaly,
                ellipticalObject.period * 365.25,
                ellipticalObject.epoch,
                false
                );
                // Comets with only a past orbit get a two-link chain: the past orbit, then the
                // table orbit.
                if (presentOrbit == null) {
                    List<EllipticalOrbit> oldOrbits = new List<EllipticalOrbit>();
                    oldOrbits.Insert(0, pastOrbit);
                    oldOrbits.Insert(1, currentOrbit);

                    return new MultiEllipseBodyMath(oldOrbits,
                        CometRotationModel(ellipticalObject), BodyMath.EclipticFrame, PrimaryPlanets.sun);
                }
                // Halley's three-link chain runs past, present, then table orbit, at indices 0 to
                // 2.
                List<EllipticalOrbit> orbits = new List<EllipticalOrbit>();
                orbits.Insert(0, pastOrbit);
                orbits.Insert(1, presentOrbit);
                orbits.Insert(2, currentOrbit);
                return new MultiEllipseBodyMath(orbits,
                    CometRotationModel(ellipticalObject), BodyMath.EclipticFrame, PrimaryPlanets.sun);
            }
            // Comets without a fixed orbit are built from time of pericenter and mean motion
            // instead of mean anomaly and period.
            CometOrbit mainOrbit = new CometOrbit(
                ellipticalObject.pericenterDistance,
                ellipticalObject.eccentricity,
                ellipticalObject.inclination,
                ellipticalObject.ascendingNode,
                ellipticalObject.argOfPericenter,
                ellipticalObject.timeOfPericenter,
                ellipticalObject.meanMotion
                );


            return new BodyMath(mainOrbit,
                CometRotationModel(ellipticalObject), BodyMath.EclipticFrame, PrimaryPlanets.sun);
        }

        /// <summary>
        /// Comet base objects are never marked regular, and their body math comes from
        /// CreateCometBodyMath rather than the asteroid path.
        /// </summary>
        private static CometSolarObject CreateComet(EllipticalObject ellipticalObject) {
            BaseSolarObject parent = CreateBaseSun();
            IBodyMath bodyMath = CreateCometBodyMath(ellipticalObject);

            BaseSolarObject baseObject = new BaseSolarObject(ellipticalObject.name,
                bodyMath,
                parent,
                ellipticalObject.radius,
                false,
                1
            );
            return new CometSolarObject(ellipticalObject, baseObject);
        }

        /// <summary>
        /// Replaces only the body math, rebuilt by the same comet rules as at creation.
        /// </summary>
        private static void ResetComet(SolarObject solarObject, EllipticalObject ellipticalObject) {
            IBodyMath bodyMath = CreateCometBodyMath(ellipticalObject);
            solarObject.baseObject.ChangeBody(bodyMath);
        }

        /// <summary>
        /// Chooses the builder by type. Any other type yields null, which CreateEllipticals drops.
        /// </summary>
        public static SolarObject CreateEllipticalObject(EllipticalObject ellipticalObject) {
            switch (ellipticalObject.type) {
                case SkyObjectType.Asteroid:
                    return CreateAsteroid(ellipticalObject);
                case SkyObjectType.Dwarf:
                    return CreateDwarf(ellipticalObject);
                case SkyObjectType.Comet:
                    return CreateComet(ellipticalObject);
            }
            return null;
        }

        /// <summary>
        /// For any type other than these three, the object is left unchanged.
        /// </summary>
        public static void ResetEllipticalObject(SolarObject solarObject, EllipticalObject ellipticalObject) {
            switch (ellipticalObject.type) {
                case SkyObjectType.Asteroid:
                    ResetAsteroid(solarObject, ellipticalObject);
                    break;
                case SkyObjectType.Dwarf:
                    ResetDwarf(solarObject, ellipticalObject);
                    break;
                case SkyObjectType.Comet:
                    ResetComet(solarObject, ellipticalObject);
                    break;
            }
        }

        /// <summary>
        /// Returns a list that is never null: it is empty when the table has no rows or no row has
        /// a handled type.
        /// </summary>
        public static List<SolarObject> CreateEllipticals() {
            List<SolarObject> ellipticals = new List<SolarObject>();

            List<EllipticalObject> ellipticalObjects = new List<EllipticalObject>(ObjectsDB.EllipticalObjects());
            if (ellipticalObjects.Count == 0)
                return ellipticals;

            foreach (var ellipticalObject in ellipticalObjects) {
                var s = CreateEllipticalObject(ellipticalObject);
                if (s != null) {
                    ellipticals.Add(s);
                }
            }
            return ellipticals;
        }

        /// <summary>
        /// Gathers the missions tied to one body, each created against the same parent: orbiting
        /// missions first, then landing, then passing.
        /// </summary>
        public static List<MissionSolarObject> CreateMissions(SolarObject parent) {
            List<MissionSolarObject> missions = new List<MissionSolarObject>();

            var orbitMissions = ObjectsDB.OrbitMissionObjectsByPlanet(parent);

            foreach (OrbitMissionObject missionObject in orbitMissions) {
                missions.Add(MissionSolarObject.Create(missionObject, parent));
            }

            var landingMissions = ObjectsDB.LandingMissionObjectsByPlanet(parent);
            foreach (LandingMissionObject missionObject in landingMissions) {
                missions.Add(MissionSolarObject.Create(missionObject, parent));
            }

            var passingMissions = ObjectsDB.PassingMissionObjectsByPlanet(parent);
            foreach (PassingMissionObject missionObject in passingMissions) {
                missions.Add(MissionSolarObject.Create(missionObject, parent));
            }

            return missions;
        }

        /// <summary>
        /// Created on the first call and cached in baseSun, so later calls return that instance. It
        /// has no parent, a radius of 696300 and a non-regular orbit.
        /// </summary>
        private static BaseSolarObject CreateBaseSun() {
            if (baseSun == null)
                baseSun = new BaseSolarObject("Sun",
                    PrimaryPlanets.sun,
                    null, 696300, false, 1
                );
            return baseSun;
        }
    }
}
