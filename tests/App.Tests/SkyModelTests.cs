/*
 * Checks the sky catalogue built from the shipped database: the parent chain of the Sun, planets
 * and moons, small-body types and orbital elements, missions, star and constellation lookups, and
 * lookups of ids that are absent. SkyModelFixture builds the catalogue once and shares it, with
 * one Julian date, across all tests in the class, so every parent and position query uses the same
 * instant. Body wraps the id lookup with a non-null assertion. Several tests query ObjectsDB
 * directly next to the Objects view, to confirm that both sources agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;
using Xunit;

namespace App.Tests {
    // Builds the catalogue once from the shipped SQL (src/StreamingAssets/Objects.sql).
    public class SkyModelFixture {
        /// <summary>
        /// Built once by the fixture and read by every test, so tests must not modify it.
        /// </summary>
        public Objects Objects;
        /// <summary>
        /// Captured once at setup, so that parent and position checks in every test refer to the
        /// same date.
        /// </summary>
        public double JD;

        public SkyModelFixture() {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test binary folder until it reaches the folder that holds
            // src/StreamingAssets.
            while (!Directory.Exists(Path.Combine(dir, "src", "StreamingAssets")))
                dir = Path.GetDirectoryName(dir);
            Application.streamingAssetsPath = Path.Combine(dir, "src", "StreamingAssets");
            // A fresh temp folder per run, used as both the persistent and the cache path, keeps
            // files written by the catalogue out of other runs.
            string data = Path.Combine(Path.GetTempPath(), "SkyModelTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Application.persistentDataPath = data;
            Application.temporaryCachePath = data;
            // The database is closed and Objects reset before Instance is read, so the catalogue
            // is rebuilt from the paths set above and not from an earlier state.
            ObjectsDB.Close();
            Objects.Reset();
            Objects = Objects.Instance;
            JD = TimeManager.Instance.JD;
        }
    }

    /// <summary>
    /// xUnit creates the fixture once and passes it to every test in this class.
    /// </summary>
    public class SkyModelTests : IClassFixture<SkyModelFixture> {
        readonly SkyModelFixture f;

        public SkyModelTests(SkyModelFixture fixture) {
            f = fixture;
        }

        /// <summary>
        /// Failing here with a clear assertion beats a null reference later in the test.
        /// </summary>
        SolarObject Body(int id) {
            SolarObject body = f.Objects.FindSolarObjectById(id);
            Assert.NotNull(body);
            return body;
        }

        [Fact]
        public void SunAndPlanetsOrbitTheSun() {
            Assert.Equal(0, Objects.sun.id);
            Assert.Equal("Sun", Objects.sun.tag);
            Assert.Null(Objects.sun.baseObject.Parent(f.JD));
            Assert.Equal("Earth", Objects.earth.tag);
            Assert.Equal("Moon", Objects.moon.tag);
            string[] names = { "Mercury", "Venus", "Earth", "Mars", "Jupiter", "Saturn", "Uranus", "Neptune" };
            // Ids 1 to 8 map in order to names[id - 1], so id 4 must be Mars.
            for (int id = 1; id <= 8; id++) {
                SolarObject planet = Body(id);
                Assert.Equal(names[id - 1], planet.name);
                Assert.Equal(SkyObjectType.Planet, planet.type);
                Assert.False(planet.IsMoon);
                Assert.Same(Objects.sun.baseObject, planet.baseObject.Parent(f.JD));
                Assert.Contains(planet, f.Objects.map[SkyObjectType.Planet]);
            }
            // The Pluto system's barycentre orbits the small bodies' Sun, which no sky object holds, so
            // the zoom out from Pluto goes on to the solar stage.
            Assert.Same(SolarConstructor.baseSun, Body(9).baseObject.Parent(f.JD));
            Assert.DoesNotContain(f.Objects.solarObjects, o => o.baseObject == SolarConstructor.baseSun);
        }

        [Fact]
        public void MoonsHaveTheirPlanetAsParent() {
            // Maps each parent id to the ids of its satellites, and for 9 the bodies that move
            // around that system's barycentre.
            Dictionary<int, int[]> moons = new Dictionary<int, int[]> {
                { 3, new[] { 31 } }, { 4, new[] { 41, 42 } }, { 5, new[] { 51, 52, 53, 54 } },
                { 6, new[] { 61, 62, 63, 64, 65, 66, 67, 68 } }, { 7, new[] { 71, 72, 73, 74, 75 } },
                { 8, new[] { 81, 82, 83, 84 } }, { 9, new[] { 91, 92 } }
            };
            foreach (KeyValuePair<int, int[]> planet in moons) {
                foreach (int id in planet.Value) {
                    SolarObject moon = Body(id);
                    Assert.Same(Body(planet.Key).baseObject, moon.baseObject.Parent(f.JD));
                    // Pluto (91) moves around the system's barycentre but is not a moon.
                    Assert.Equal(id != 91, moon.IsMoon);
                    // The planets list holds moons as well, and its total is pinned at 37.
                    Assert.Contains(moon, f.Objects.planets);
                }
            }
            Assert.Equal(37, f.Objects.planets.Count);
            Assert.Equal("Charon", f.Objects.SolarObjectByTag("Charon").name);
        }

        // The database gives asteroid elements on the ecliptic: Itokawa (i = 1.6 degrees) never
        // leaves that band of ecliptic latitude.
        [Fact]
        public void AsteroidStaysWithinItsInclinationOfTheEcliptic() {
            SolarObject itokawa = f.Objects.solarObjects.First(o => o.name == "Itokawa");
            // Samples every 40 days over 560 days (14 dates), which covers more than one orbit.
            for (double jd = f.JD; jd < f.JD + 560; jd += 40) {
                Vector3D p = itokawa.baseObject.GetHeliocentricEclipticPosition(jd);
                // asin(|y| / |p|) gives the angle from the ecliptic plane in degrees; 1.7 leaves a
                // small margin above the 1.6-degree inclination.
                Assert.InRange(Math.Asin(Math.Abs(p.y) / p.magnitude) * 180 / Math.PI, 0, 1.7);
            }
        }

        [Fact]
        public void SmallBodiesOfEachKind() {
            Assert.Equal(SkyObjectType.Dwarf, f.Objects.SolarObjectByTag("Ceres").type);
            Assert.Equal(SkyObjectType.Asteroid, f.Objects.SolarObjectByTag("Vesta").type);
            Assert.IsType<CometSolarObject>(Body(1000012));
            Assert.IsType<AsteroidSolarObject>(Body(2101955));
            foreach (SkyObjectType type in new[] { SkyObjectType.Asteroid, SkyObjectType.Dwarf, SkyObjectType.Comet }) {
                // Each small-body kind needs at least two members, and every member must report
                // IsElliptical.
                Assert.True(f.Objects.map[type].Count >= 2);
                Assert.All(f.Objects.map[type], x => Assert.True(x.IsElliptical));
            }
            EllipticalObject halley = ObjectsDB.GetElliptical(1000012);
            // Eccentricity is compared to 5 decimal places and inclination to 3, taken straight
            // from the database record.
            Assert.Equal(0.96714, halley.eccentricity, 5);
            Assert.Equal(162.262, halley.inclination, 3);
        }

        [Fact]
        public void MissionsOfEachKind() {
            SolarObject jupiter = Body(5);
            Assert.NotEmpty(ObjectsDB.OrbitMissionObjectsByPlanet(jupiter));
            Assert.NotEmpty(ObjectsDB.LandingMissionObjectsByPlanet(Objects.moon));
            Assert.NotEmpty(ObjectsDB.PassingMissionObjectsByPlanet(Body(8)));

            MissionSolarObject juno = f.Objects.FindMissionById(201104001);
            Assert.Equal("Juno", juno.name);
            // orbits.Last() is the final orbit phase, which for Juno must be orbiting Jupiter.
            Assert.Equal(SolarOrbit.OrbitType.Orbiting, juno.baseObject.orbits.Last().orbitType);
            MissionSolarObject apollo = f.Objects.MissionByName("Apollo 11");
            Assert.Equal(SolarOrbit.OrbitType.Stationary, apollo.StationaryOrbit.orbitType);
            Assert.Same(Objects.moon.baseObject, apollo.StationaryOrbit.parent);
            MissionSolarObject voyager = f.Objects.MissionByName("Voyager 2");
            Assert.Equal(SolarOrbit.OrbitType.Passing, voyager.baseObject.orbits.Last().orbitType);
            Assert.Contains(voyager, f.Objects.map[SkyObjectType.Mission]);
            // The model tag is looked up by mission id together with its first orbit.
            Assert.Equal("AtlasV", ObjectsDB.MissionModelTag(201104001, juno.baseObject.orbits[0]));
        }

        [Fact]
        public void StarIsFoundByHRNumber() {
            // Single fails if the HR number is missing or appears twice among the stars.
            Star betelgeuse = f.Objects.map[SkyObjectType.Star].Cast<Star>().Single(s => s.HR == 2061);
            Assert.Equal(27989, betelgeuse.HIP);
            Assert.Equal(39801, betelgeuse.HD);
            Assert.Equal("Orion", betelgeuse.constellation);
            Assert.StartsWith("M1", betelgeuse.spectralType);
            Assert.Equal(1.85f, betelgeuse.bv, 2);
            Assert.Equal("hr2061", betelgeuse.tag);
            Assert.Contains("HR 2061", betelgeuse.Search);
            // The star's direction must be a unit vector to 6 decimals.
            Assert.Equal(1.0, betelgeuse.direction.magnitude, 6);

            // The Orion pair graph must contain Betelgeuse as a vertex and have at least one arc.
            Graph<Star> orion = ObjectsDB.GetStarsPairs(f.Objects.map[SkyObjectType.Constellation].Cast<Constellation>().Single(c => c.tag == "Orion"));
            Assert.Contains(orion.vertices, s => s.HR == 2061);
            Assert.NotEmpty(orion.arcs);
        }

        [Fact]
        public void IdTheDatabaseLacks() {
            // An id the database lacks makes every lookup return null rather than throw.
            Assert.Null(f.Objects.FindSolarObjectById(424242));
            Assert.Null(f.Objects.FindMissionById(424242));
            Assert.Null(ObjectsDB.GetElliptical(424242));
            Assert.Null(ObjectsDB.GetSatellite(424242));
            Assert.Null(ObjectsDB.GetSatelliteIcon(424242));
            Assert.Null(ObjectsDB.GetDSOGalaxyInfo(424242));
            Assert.Null(ObjectsDB.MissionModelTag(424242, null));
            // An unknown satellite gets the "unknown" standard magnitude.
            Assert.Equal(SatelliteSolarObject.DEFAULT_STD_MAGNITUDE, ObjectsDB.GetSatelliteMagnitude(424242));
            // A type-id link to a missing object finds nothing.
            Assert.DoesNotContain(f.Objects.map[SkyObjectType.Planet], x => x.id == 424242);
            // Body 7 exists but has no interior objects, so the result is an empty collection, not
            // null.
            Assert.Empty(ObjectsDB.GetInteriorObjectsBySolarObject(Body(7)));
        }
    }
}
