using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace App.Tests {
    // Spacecraft, Earth satellites and stars, tried through the start's scene and commands.
    public class SpaceJobsTests : IDisposable {
        const string OpenSearch = "frames 300\ntap Interface/SearchButton\nframes 60\n";
        const string StarsTab = "tap PanelManager/SearchView/Tabs/Tab1\nframes 30\n";
        const string CraftTab = "tap PanelManager/SearchView/Tabs/Tab2\nframes 30\n";
        const string Explorer = "type Explorer\nframes 30\n";

        // A scene of its own (the previous one taken down): own saved state, the tutorial
        // already seen; paid only through the test's own purchase.
        static void Start(bool paid) {
            // The purchase is recorded while the previous scene stands: the store's listeners of
            // taken-down scenes would otherwise build panels outside any scene.
            Billing.Instance.ClearPurchases();
            if (paid)
                Billing.Instance.RecordPurchase(StoreManager.UnlockPremiumID);
            AppScene.NewScene();
            StartScene.Build();
        }

        // Leaves no purchase and the clock back at now for the tests that follow.
        public void Dispose() {
            Billing.Instance.ClearPurchases();
            TimeManager.Instance.NowMode = true;
            Run("frames 1\n");
        }

        static string[] Run(string commands) {
            StringWriter output = new StringWriter();
            Program.Run(new StringReader(commands + "screen\n"), output);
            string text = output.ToString();
            return text.Substring(text.LastIndexOf("> screen")).Split('\n');
        }

        // A tap on the middle of the row of list whose text is name, as `screen` showed it.
        static string TapRow(string[] screen, string name, string list = "/SearchList/") {
            string line = screen.First(l => l.Contains(list) && l.EndsWith("\"" + name + "\""));
            string[] r = line.Substring(line.IndexOf('[') + 1, line.IndexOf(']') - line.IndexOf('[') - 1).Split(' ');
            float x = float.Parse(r[0], CultureInfo.InvariantCulture) + float.Parse(r[2], CultureInfo.InvariantCulture) / 2;
            float y = float.Parse(r[1], CultureInfo.InvariantCulture) + float.Parse(r[3], CultureInfo.InvariantCulture) / 2;
            return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}\n", x, y);
        }

        static string Title(string[] screen) {
            string line = screen.First(l => l.StartsWith("Interface/TopBar(Clone)/Title "));
            return line.Substring(line.IndexOf('"')).Trim('"');
        }

        static int Year(string[] screen) {
            string line = screen.First(l => l.StartsWith("Interface/TextClock(Clone)/Year"));
            return int.Parse(line.Substring(line.IndexOf('"')).Trim('"'));
        }

        // Job 13: a mission picked in the satellites/missions tab is locked while unpaid (the
        // store or the offer opens); paid, it is selected and time moves into its flight.
        [Fact]
        public void MissionFromSearchOpensStoreOrFliesInItsTime() {
            Start(false);
            string[] tab = Run(OpenSearch + CraftTab + Explorer);
            Assert.Contains(tab, l => l.EndsWith("\"Earth satellite\""));
            string[] locked = Run(TapRow(tab, "Explorer 1") + "frames 30\n");
            Assert.Contains(locked, l => l.StartsWith("PanelManager/PremiumView ") || l.StartsWith("PanelManager/LTOScreen "));

            Start(true);
            tab = Run(OpenSearch + CraftTab + Explorer);
            string[] flown = Run(TapRow(tab, "Explorer 1") + "frames 300\n");
            Assert.Equal("Explorer 1", Title(flown));
            // Explorer 1 flew from February 1958 to March 1970.
            Assert.InRange(Year(flown), 1958, 1970);
            MissionSolarObject craft = (MissionSolarObject)SkyCore.selection.SelectedObject;
            Assert.InRange(TimeManager.Instance.JD, craft.LaunchJD, craft.StopJD);
        }

        // Job 13: the info view's missions list of a body: a row for each mission the data links
        // to it, named and typed.
        [Fact]
        public void InfoMissionsListNamesTheMoonsMissions() {
            Start(false);
            Run("frames 30\n");
            List<MissionData> missions = MissionDataProvider.Instance.GetMissionsForObject(Objects.Instance.FindSolarObjectById(31));
            MissionView view = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Interface/Info/MissionView"))).GetComponent<MissionView>();
            MissionList list = view.transform.Find("CommonList").GetComponent<MissionList>();
            list.SetActive(true);
            view.Prepare(missions);
            List<ListItem> rows = Enumerable.Range(0, list.ItemCount(0)).Select(i => list.CreateItem(0, i).GetComponent<ListItem>()).ToList();
            Assert.Contains(rows, r => r.Text == "Luna 2" && r.Comment == "Lunar impactor");
            Assert.Contains(rows, r => r.Text == "Lunar Reconnaissance Orbiter" && r.Comment == "Lunar orbiter");
        }

        // Job 14: the bundled catalogue makes the satellites Earth's craft: listed under Earth,
        // captioned (masked while unpaid) and, paid, selected from the list. Which satellites stand in
        // front of the Earth depends on the hour, so the app's time is set first.
        [Fact]
        public void SatellitesFromCatalogueAreEarthCraft() {
            Start(false);
            TimeManager.Instance.JD = AppScene.FixedJD;
            string[] tab = Run(OpenSearch + CraftTab + "type ISS\nframes 30\n");
            Assert.Contains(Objects.Instance.satellitesObj, s => s.id == 25544);
            Assert.Contains(tab, l => l.EndsWith("\"ISS (ZARYA)\""));
            Assert.Contains(tab, l => l.StartsWith("Captions/") && l.EndsWith("\"Satellite\""));

            Start(true);
            tab = Run(OpenSearch + CraftTab + "type HST\nframes 30\n");
            string[] flown = Run(TapRow(tab, "HST") + "frames 300\n");
            Assert.Equal("HST", Title(flown));
            Assert.IsType<SatelliteSolarObject>(SkyCore.selection.SelectedObject);
        }

        // Job 15: the brightest star heads the stars tab by its name; picked, the camera flies
        // out through the Sun and on to the star, which the top bar names.
        [Fact]
        public void StarFromSearchFliesThroughTheSun() {
            Start(false);
            string[] tab = Run(OpenSearch + StarsTab);
            string first = tab.First(l => l.Contains("/SearchList/Row") && l.Contains("/Text "));
            Assert.EndsWith("\"Sirius\"", first);

            Run(TapRow(tab, "Sirius"));
            // Each leg of the flight names its destination as the info state's object.
            List<SkyObject> legs = new List<SkyObject>();
            for (int i = 0; i < 200; i++) {
                Run("frames 1\n");
                if (SkyCore.skyViewer.cameraManager.Flying && (legs.Count == 0 || legs[legs.Count - 1] != InfoState.skyObject))
                    legs.Add(InfoState.skyObject);
            }
            Assert.False(SkyCore.skyViewer.cameraManager.Flying);
            Star sirius = (Star)SkyCore.selection.SelectedObject;
            Assert.Equal(new SkyObject[] { Objects.sun, sirius }, legs);
            Assert.Equal("Sirius", Title(Run("")));
        }

        // Jobs 9 and 13: the craft the database builds are found by search and named in their
        // bodies' Missions lists.
        [Fact]
        public void DatabaseCraftAreSearchedAndListed() {
            Start(false);
            string[] found = Run(OpenSearch + "type Odyssey\nframes 30\n");
            Assert.Contains(found, l => l.Contains("/SearchList/") && l.EndsWith("\"Mars Odyssey\""));
            string[] mars = SkyCore.solar.GetMissions(Objects.Instance.FindSolarObjectById(4)).Select(m => m.Mission.name).ToArray();
            Assert.Contains("Opportunity", mars);
            Assert.Contains("Mariner 4", mars);
        }

        // Job 13: leaving a mission for a body gives back the body's time limits.
        [Fact]
        public void LeavingAMissionRestoresTheTimeLimits() {
            Start(true);
            string[] tab = Run(OpenSearch + "type Vostok\nframes 30\n");
            Run(TapRow(tab, "Vostok 1") + "frames 300\n");
            Assert.True(SolarWalkTimeManager.Instance.MaxJD < 2437402);
            string[] back = Run("tap Interface/TopBar(Clone)/BackButton\nframes 300\n");
            Assert.Equal("Earth", Title(back));
            Assert.True(SolarWalkTimeManager.Instance.MaxJD > 2460000);
        }

        // Job 13: a lander followed from search loads its model and throws nothing.
        [Fact]
        public void FollowedLanderLoadsItsModel() {
            Start(true);
            string[] tab = Run(OpenSearch + "type Perseverance\nframes 30\n");
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try {
                Program.Run(new StringReader(TapRow(tab, "Perseverance") + "frames 400\n"), Console.Out);
            } finally {
                Console.SetOut(console);
            }
            Assert.Equal("Perseverance", SkyCore.selection.SelectedObject.name);
            Assert.DoesNotContain("Exception", output.ToString());
            Assert.NotNull(EngineLoop.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<MissionSurface>(false)).First(s => s.solarObject.name == "Perseverance").prefabLoader.lodGameObject);
        }

        // Job 13: in its season (device dates 16 to 26 December) the sleigh is in the sky: the app
        // starts without an exception and a link finds the sleigh on 24 December (unpaid, the store
        // opens). The device date is fixed by faketime, in a start of its own with its own saved state.
        [Fact]
        public void SleighStartsInItsSeason() {
            string output = StartOn24December("frames 300\nkey escape\nframes 30\nscreen\nurl solarwalk2://select/typeID=8&objectID=0&jd=2461399.0\nframes 300\n");
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("TopBar(Clone)/Title", output);
            Assert.Contains("ObjectName=Santa JD=2461399", output);
        }

        // The output of the start (its own saved state, no server) at the device date of 24 December
        // 2026, 12:00, fixed by faketime: the commands, then quit.
        static string StartOn24December(string commands, string option = null) {
            ProcessStartInfo info = new ProcessStartInfo("faketime") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (string arg in new[] { "2026-12-24 12:00:00", "dotnet", typeof(Program).Assembly.Location, option }.Where(a => a != null))
                info.ArgumentList.Add(arg);
            info.Environment["TMPDIR"] = Directory.CreateTempSubdirectory().FullName;
            info.Environment.Remove("HTTP_PROXY");
            using Process start = Process.Start(info);
            start.StandardInput.Write(commands + "quit\n");
            start.StandardInput.Close();
            string output = start.StandardOutput.ReadToEnd();
            start.WaitForExit();
            return output;
        }

        // Job 13: in its season the sleigh is listed under the Earth: last in the TV dock's Earth
        // column, where Click selects it, and in the search, whose pick opens the store (unpaid).
        [Fact]
        public void SleighIsListedUnderTheEarthInItsSeason() {
            string[] tv = StartOn24December("frames 300\nkey return\nframes 30\nkey return\nframes 30\n" +
                string.Concat(Enumerable.Repeat("key rightarrow\nframes 20\n", 3)) + string.Concat(Enumerable.Repeat("key uparrow\nframes 5\n", 20)) +
                "frames 60\nscreen\nkey return\nframes 200\nscreen\n", "--tv").Split("> screen");
            Assert.Contains("Interface/PanelManager/SelectionPanel/Selection/Vertical/Santa  [175 600 100 100]", tv[1]);
            Assert.Contains("TopBar(Clone)/Title  [88 733 848 26]  \"Santa\"", tv[2]);
            string[] phone = StartOn24December("frames 300\nkey escape\nframes 30\ntap Interface/SearchButton\nframes 60\ntype santa\nframes 30\nscreen\n" +
                "tap PanelManager/SearchView/SearchList/Row 0 0\nframes 60\nscreen\n").Split("> screen");
            Assert.Contains("SearchList/Row 0 0/Text  [16 634 40 20]  \"Santa\"", phone[1]);
            Assert.Contains("PremiumView/NavigationBar/Title  [80 734 864 24]  \"Premium Access\"", phone[2]);
        }

        // Job 13: the sleigh laps the Earth at its period, on its orbit outside the Earth, all
        // through its flight, also from 11:30 UT on 24 December, when its orbit grows for a day. Its
        // season is the device's date, which a test in this process can't set, so the sleigh of
        // MissionData.json is built here as Objects builds it in its season.
        [Fact]
        public void SleighLapsTheEarthAtItsPeriod() {
            Start(true);
            Santa sleigh = NewSleigh();
            Func<double, Evrerel.MathLib.Vector3D> place = jd => sleigh.baseObject.GetHeliocentricEclipticPosition(jd) - Objects.earth.baseObject.GetHeliocentricEclipticPosition(jd);
            for (double jd = 2461398.93; jd < 2461399.99; jd += 0.01) {
                // 10 s of a lap of 89.5 to 90 minutes turn it 0.67 degrees; its orbit is 6,562 to
                // 6,586 km from the Earth's centre (the Earth's radius 6,371 km).
                Assert.InRange(Evrerel.MathLib.Vector3D.Angle(place(jd), place(jd + 10 / 86400.0)) * 180 / Math.PI, 0.6, 0.75);
                Assert.InRange(place(jd).magnitude * 6371, 6500, 6650);
            }
        }

        static Santa NewSleigh() {
            return new Santa(new MissionData { id = 0, name = "Santa", launchJD = 2461398.916667, stopJD = 2461400.0,
                OrbitData = new OrbitData { Kind = OrbitKind.Santa, ParentID = 3, Period = 0.0625, Inclination = 66.56 } });
        }

        // Job 13: selecting the sleigh with the sounds on fades the sound in from silence, back to
        // its level within half a second.
        [Fact]
        public void SelectingTheSleighFadesTheSoundIn() {
            Start(true);
            Run("frames 300\n");
            float level = Audio.Volume;
            Objects.Instance.santa = NewSleigh();
            SkyCore.selection.SelectedObject = Objects.Instance.santa;
            Run("frames 2\n");
            Assert.True(Audio.Volume < level / 2);
            Run("frames 30\n");
            Assert.Equal(level, Audio.Volume);
        }

        // Job 14: a followed satellite is drawn at its altitude above the Earth.
        [Fact]
        public void FollowedSatelliteStaysAtItsAltitude() {
            Start(true);
            TimeManager.Instance.JD = 2460800.5;
            string[] tab = Run(OpenSearch + "type ISS\nframes 30\n");
            Run(TapRow(tab, "ISS (ZARYA)") + "frames 300\n");
            SatelliteSolarObject iss = (SatelliteSolarObject)SkyCore.selection.SelectedObject;
            Assert.Same(iss, SkyCore.skyViewer.FollowObject);
            // From the Earth's centre: its radius and some 420 km, in units of 0.0001569612305760477 a km.
            double km = (iss.position - Objects.earth.position).magnitude / 0.0001569612305760477;
            Assert.InRange(km, 6600, 7000);
        }

        // Job 13: a craft of each orbit kind the data newly uses is built by its kind's builder
        // and flies, followed at its launch and mid-flight, without an exception.
        [Fact]
        public void CraftOfEachNewKindFlies() {
            OrbitKind[] kinds = { OrbitKind.Sputnik, OrbitKind.LRO, OrbitKind.Apollo, OrbitKind.VenusExpress, OrbitKind.VenusPassing,
                OrbitKind.VenusOrbiter, OrbitKind.Vega, OrbitKind.VenusProbe, OrbitKind.VenusLander, OrbitKind.Viking, OrbitKind.MarsOrbiter,
                OrbitKind.MarsLander, OrbitKind.Mangalyaan, OrbitKind.Pathfinder, OrbitKind.Far, OrbitKind.Ulysses, OrbitKind.Cassini,
                OrbitKind.Galileo, OrbitKind.Lagrange, OrbitKind.ICE, OrbitKind.Osiris, OrbitKind.Artemis, OrbitKind.Akatsuki,
                OrbitKind.PlanetExpress, OrbitKind.PlanetOrbiter, OrbitKind.SplineLander, OrbitKind.Heliocentric, OrbitKind.Genesis,
                OrbitKind.Dawn, OrbitKind.Rosetta, OrbitKind.Philae, OrbitKind.Hayabusa, OrbitKind.Shoemaker };
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try {
                Start(true);
                Run("frames 300\n");
                foreach (OrbitKind kind in kinds) {
                    MissionData data = MissionDataProvider.Instance.AllMissions.First(m => m.OrbitData != null && m.OrbitData.Kind == kind);
                    MissionSolarObject craft = Objects.Instance.FindMissionById(data.id);
                    Assert.True(craft != null, kind + " has no craft");
                    double end = Math.Min(craft.StopJD, TimeManager.Instance.NowJD);
                    foreach (double jd in new[] { craft.LaunchJD + 0.003, (craft.LaunchJD + end) / 2 }) {
                        SkyCore.selection.SelectObjectFromSearch(craft, SelectTime.Exact(jd));
                        Run("frames 30\n");
                        Assert.Same(craft, SkyCore.selection.SelectedObject);
                        Assert.False(double.IsNaN(craft.position.magnitude), kind + " at " + jd);
                    }
                }
            } finally {
                Console.SetOut(console);
            }
            string text = output.ToString();
            Assert.True(!text.Contains("Exception"), text.Substring(Math.Max(0, text.IndexOf("Exception")), Math.Min(1500, text.Length - Math.Max(0, text.IndexOf("Exception")))));
            Assert.DoesNotContain("Error: Objects: mission", text);
            Assert.DoesNotContain("No orbit builder", text);
        }

        // Jobs 10 and 13: a body's missions list at a fixed date, opened from its info view.
        static string[] Missions(int body) {
            return Run("frames 300\nurl solarwalk2://select/typeID=2&objectID=" + body + "&jd=" + AppScene.FixedJD.ToString(CultureInfo.InvariantCulture)
                + "\nframes 300\ntap Interface/TopBar(Clone)/InfoButton\nframes 120\ntap PanelManager/InfoView/PanelMenu/MenuScrollView/MenuMissions\nframes 100\n");
        }

        // Jobs 10 and 13: each row of a missions list reads a name and a kind, for the craft of
        // the data and the database (Mars) and for the catalogue's satellites (Earth).
        [Fact]
        public void MissionsListRowsReadNames() {
            Start(true);
            foreach (int body in new[] { 4, 3 }) {
                string[] screen = Missions(body);
                MissionList list = EngineLoop.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<MissionList>(false)).Single();
                List<ListItem> rows = Enumerable.Range(0, list.ItemCount(0)).Select(i => list.CreateItem(0, i).GetComponent<ListItem>()).ToList();
                Assert.DoesNotContain(rows, r => r.Text.StartsWith("name_") || r.Comment.StartsWith("MISSION_TYPE_"));
                if (body == 4)
                    Assert.Contains(screen, l => l.Contains("CommonList/ListItem(Clone)/Text") && l.EndsWith("\"Mariner 4\""));
                Run("key escape\nframes 60\n");
            }
        }

        // Job 13: a craft picked from a body's missions list moves the clock into its flight, as
        // the search's list of the body's craft does: Mariner 4, picked from Mars' list at a date
        // long after its data ends (1967-12-21), is shown at its Mars fly-by (1965-07-15).
        [Fact]
        public void MissionPickedFromInfoListFliesInItsTime() {
            Start(true);
            string[] list = Missions(4);
            string[] flown = Run(TapRow(list, "Mariner 4", "/CommonList/") + "frames 300\n");
            Assert.Equal("Mariner 4", Title(flown));
            Assert.Equal(1965, Year(flown));
        }

        // Job 13: Cassini's time ends with its plunge into Saturn on 2017-09-15: picked at a later
        // date, it is shown at its end, at Saturn (its last periapsis 62,500 km from the centre).
        [Fact]
        public void CassiniEndsOnItsLastDay() {
            Start(true);
            TimeManager.Instance.JD = AppScene.FixedJD;
            string[] tab = Run(OpenSearch + "type Cassini\nframes 30\n");
            string[] flown = Run(TapRow(tab, "Cassini") + "frames 300\n");
            Assert.Equal("Cassini", Title(flown));
            Assert.Equal(2017, Year(flown));
            Assert.InRange(TimeManager.Instance.JD, 2458011.5, 2458011.94);
            double jd = TimeManager.Instance.JD;
            double km = (((MissionSolarObject)SkyCore.selection.SelectedObject).baseObject.GetHeliocentricEclipticPosition(jd)
                - Objects.Instance.SolarObjectByTag("Saturn").baseObject.GetHeliocentricEclipticPosition(jd)).magnitude * 6371;
            Assert.InRange(km, 0, 100000);
        }
    }
}
