using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Evrerel;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Sky.Atlas;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace App.Tests {
    public class InfoJobsTests {
        const string Menu = "tap PanelManager/InfoView/PanelMenu/MenuScrollView/Menu";

        // The start's scene with its own saved state (tutorial seen): after the opening flight to
        // Earth the top bar's info button opens the info view, then the given commands run.
        static string[] RunInfo(string commands) {
            AppScene.NewScene();
            StartScene.Build();
            StringWriter output = new StringWriter();
            Program.Run(new StringReader("frames 300\ntap Interface/TopBar(Clone)/InfoButton\nframes 120\n" + commands + "quit\n"), output);
            return output.ToString().Split('\n');
        }

        static string[] Screen(string[] lines, int n) {
            int start = Enumerable.Range(0, lines.Length).Where(i => lines[i] == "> screen").ElementAt(n);
            return lines.Skip(start + 1).TakeWhile(l => !l.StartsWith(">")).ToArray();
        }

        static string Text(string[] screen, string pathEnd) {
            string line = screen.First(l => l.Contains(pathEnd + "  ["));
            return line.Substring(line.IndexOf('"')).Trim('"');
        }

        // Unpaid: the info view opens on the object with a fact, a tap shows the next one, the free
        // items show their texts and figures, and a locked item opens the store. Then, with premium
        // access (recorded by this test only), the interior labels its layers and the missions list
        // names the object's missions. One scene: the engine stand-in keeps one scene per process.
        [Fact]
        public void InfoViewShowsItsItemsAndLockedOnesOpenTheStore() {
            string[] lines = RunInfo("screen\ntap PanelManager/InfoView/FactView\nframes 5\nscreen\n"
                + Menu + "GenInfo\nframes 100\nscreen\n" + Menu + "Figures\nframes 100\nscreen\n"
                + Menu + "Interior\nframes 100\nscreen\n");

            string[] first = Screen(lines, 0);
            Assert.Contains(first, l => l.Contains("TopBar(Clone)/Title") && l.EndsWith("\"Earth\""));
            Assert.Contains(first, l => l.Contains("MenuInterior/locked"));
            Assert.Contains(first, l => l.StartsWith("PanelManager/InfoView/PanelMenu  [0 0 60 724]"));
            string fact = Text(first, "FactView/text");
            Assert.Contains(fact, Enumerable.Range(1, 3).Select(n => Localization.Localize("fact_Earth_" + n, "info")));
            Assert.NotEqual(fact, Text(Screen(lines, 1), "FactView/text"));

            string[] genInfo = Screen(lines, 2);
            Assert.Contains(genInfo, l => l.Contains("TopBar(Clone)/Title") && l.EndsWith("\"Earth - General info\""));
            Assert.Contains(genInfo, l => l.Contains("MainView/TextList/Row 0") && l.Contains("third planet from the Sun"));

            string[] figures = Screen(lines, 3);
            Assert.Contains(figures, l => l.Contains("TableList/Row 0/Key") && l.EndsWith("\"Radius\""));
            Assert.Contains(figures, l => l.Contains("TableList/Row 0/Value") && l.EndsWith("\"6371 km\""));
            Assert.Contains(figures, l => l.Contains("TableList/Row 3/Value") && l.EndsWith("\"15 °C\""));
            Assert.Contains(figures, l => l.Contains("TableList/Row 5/Key") && l.EndsWith("\"Moons\""));

            string[] store = Screen(lines, 4);
            Assert.Contains(store, l => l.Contains("PremiumView/NavigationBar/Title") && l.EndsWith("\"Premium Access\""));
            Assert.DoesNotContain(store, l => l.StartsWith("PanelManager/InfoView"));

            Billing.Instance.RecordPurchase(StoreManager.UnlockPremiumID);
            try {
                StringWriter output = new StringWriter();
                Program.Run(new StringReader("key escape\nframes 60\ntap Interface/TopBar(Clone)/InfoButton\nframes 120\n"
                    + Menu + "Interior\nframes 900\nscreen\n" + Menu + "Missions\nframes 100\nscreen\nquit\n"), output);
                lines = output.ToString().Split('\n');
            } finally {
                Billing.Instance.ClearPurchases();
            }
            string[] interior = Screen(lines, 0);
            string[] labels = interior.Where(l => l.Contains("InteriorView/InteriorText(Clone)  [")).ToArray();
            Assert.Equal(new[] { "\"Inner core\"", "\"Outer core\"", "\"Mantle\"", "\"Crust\"" }, labels.Select(l => l.Substring(l.IndexOf('"'))));
            // Each label in its own place (InteriorView steps each one 20 units from the one before).
            Assert.Equal(4, labels.Select(l => l.Substring(l.IndexOf('['), l.IndexOf(']') - l.IndexOf('['))).Distinct().Count());
            Assert.Equal(4, interior.Count(l => l.Contains("InteriorView/InteriorSprite(Clone)")));

            string[] missions = Screen(lines, 1);
            Assert.Contains(missions, l => l.Contains("CommonList/ListItem(Clone)/Text") && l.EndsWith("\"Explorer 1\""));
            Assert.Contains(missions, l => l.Contains("CommonList/ListItem(Clone)/Comment") && l.EndsWith("\"Orbiter\""));
        }

        // Job 10: the top bar's info button, drawn over the open info view, closes it.
        [Fact]
        public void InfoButtonClosesTheInfo() {
            string[] lines = RunInfo("screen\ntap Interface/TopBar(Clone)/InfoButton\nframes 60\nscreen\n");
            Assert.Contains(Screen(lines, 0), l => l.StartsWith("PanelManager/InfoView  "));
            Assert.DoesNotContain(Screen(lines, 1), l => l.StartsWith("PanelManager/InfoView"));
        }

        // Job 10: a feature picked in the atlas list turns the camera, at its distance from the body it
        // follows, until the feature's place on the drawn body faces it; the info stays in the atlas.
        [Fact]
        public void AtlasPickTurnsThePickedFeatureToTheCamera() {
            AppScene.StartApp();
            TimeManager.Instance.JD = AppScene.FixedJD;
            SkyObject mars = Objects.Instance.map[SkyObjectType.Planet].First(o => o.ShortTitle == "Mars");
            SkyCore.selection.SelectedObject = mars;
            Billing.Instance.RecordPurchase(StoreManager.UnlockPremiumID);
            try {
                AppScene.Run("frames 300\ntap Interface/TopBar(Clone)/InfoButton\nframes 120\n" + Menu + "Atlas\nframes 100");
                PlanetAtlas atlas = AtlasProvider.Instance.CurrentAtlas;
                AtlasSurface labels = EngineLoop.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<AtlasSurface>(true)).Single(a => a.gameObject.activeInHierarchy);
                Vector3D previous = Vector3D.zero;
                foreach (string name in new[] { "Olympus Mons", "Gale" }) {
                    string[] list = AppScene.Run("tap PanelManager/InfoView/PanelSlider/SlideButtonView/SlideButton\nframes 100");
                    double distance = SkyCore.skyViewer.cameraManager.CameraDistance;
                    string[] screen = AppScene.Run(AppScene.TapCaption(list, name, "PanelManager/InfoView/PanelSlider/MainView/AtlasView(Clone)/ListItem(Clone)/Text") + "frames 60");
                    FeatureData feature = Enumerable.Range(0, atlas.FeatureDataCount).Select(atlas.GetFeatureDataByIndex).Single(f => f.name == name);
                    Vector3D place = ((Vector3D)(labels.transform.TransformPoint(feature.loc) - labels.transform.position)).normalized;
                    Assert.True(Vector3D.Dot(SkyCore.skyViewer.Forward, place) < -0.999);
                    Assert.True(Vector3D.Dot(previous, place) < 0.9);
                    previous = place;
                    Assert.Same(mars, SkyCore.skyViewer.FollowObject);
                    Assert.Equal(1, SkyCore.skyViewer.cameraManager.CameraDistance / distance, 2);
                    Assert.Equal("Mars - Atlas", Text(screen, "Interface/TopBar(Clone)/Title"));
                    Assert.True(labels.gameObject.activeInHierarchy);
                }
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }

        // Job 11: the slider's tab, where it shows over the item's list, closes the slider and opens it again.
        [Fact]
        public void SliderTabClosesAndOpensTheSlider() {
            const string tab = "tap PanelManager/InfoView/PanelSlider/SlideButtonView/SlideButton\nframes 100\nscreen\n";
            string[] lines = RunInfo(Menu + "GenInfo\nframes 100\n" + tab + tab);
            Assert.Contains(Screen(lines, 0), l => l.StartsWith("PanelManager/InfoView/PanelSlider  [982 0 964 724]"));
            Assert.Contains(Screen(lines, 1), l => l.StartsWith("PanelManager/InfoView/PanelSlider  [60 0 964 724]"));
        }

        // Jobs 10 and 26: the infographics of the Sun, Jupiter, Neptune and the Moon show their images from
        // the stand-in server's archives. Tests have no network: the app is given the infographics version,
        // its download of the archive it asks for fails, and the test does the download's part (the
        // server's file at that URL, unpacked where the app puts it); reopened, the infographics show it.
        [Fact]
        public void InfographicsShowTheImagesOfTheServersArchives() {
            string cache = Application.temporaryCachePath;
            Application.temporaryCachePath = Path.Combine(Path.GetTempPath(), "app-tests-" + System.Guid.NewGuid().ToString("N"));
            try {
                Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "Infographics"));
                File.WriteAllText(Path.Combine(Application.temporaryCachePath, "Infographics", "version.txt"), "1");
                string www = Path.Combine(Application.streamingAssetsPath, "..", "..", "stubs", "Server", "www");
                const string open = "frames 300\ntap Interface/TopBar(Clone)/InfoButton\nframes 120\n" + Menu + "Infographics\nframes 100\n";
                AppScene.StartApp();
                foreach (string name in new[] { "Sun", "Jupiter", "Neptune", "Moon" }) {
                    SkyCore.selection.SelectedObject = Objects.Instance.map[SkyObjectType.Planet].First(o => o.ShortTitle == name);
                    string log;
                    AppScene.Run(open + "key escape\nframes 60\n", out log);
                    Match asked = Regex.Match(log, "loading error: http://(\\S+\\.zip) (\\S+)");
                    Assert.True(asked.Success, name);
                    Zip.ExtractFiles(Path.Combine(www, asked.Groups[1].Value), Path.GetDirectoryName(asked.Groups[2].Value));
                    string[] screen = AppScene.Run(open + "screen\nkey escape\nframes 60\n", out log)[1];
                    Assert.Contains(screen, l => l.Contains("InfographicsImageRow(Clone)/LeftContainer/Content/Image  ["));
                    Assert.DoesNotContain(screen, l => l.Contains("InfographicsImageRow(Clone)/LeftContainer/Error  ["));
                }
            } finally {
                Application.temporaryCachePath = cache;
            }
        }

        // Job 10: the Sun, a gas giant, Pluto and a moon show all four images of their infographics
        // (radius, mass, gravity, temperature) with values, and the moon again in imperial units and Fahrenheit;
        // an image row without a value is dropped, which left the Radius image alone. Their archives are put
        // where the app unpacks the server's.
        [Fact]
        public void InfographicsShowAllFourImagesWithValues() {
            string cache = Application.temporaryCachePath;
            Application.temporaryCachePath = Path.Combine(Path.GetTempPath(), "app-tests-" + System.Guid.NewGuid().ToString("N"));
            try {
                string dir = Path.Combine(Application.temporaryCachePath, "Infographics");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "version.txt"), "1");
                string www = Path.Combine(Application.streamingAssetsPath, "..", "..", "stubs", "Server", "www", "infographics-cdn.example", "Infographics", "1", "en");
                const string open = "frames 300\ntap Interface/TopBar(Clone)/InfoButton\nframes 120\n" + Menu + "Infographics\nframes 100\nscreen\nkey escape\nframes 60\n";
                const string row = "tap PanelManager/NewMenuView/MenuList/";
                AppScene.StartApp();
                string[] names = { "Sun", "Jupiter", "Pluto", "Titan", "Titan" };
                for (int i = 0; i < names.Length; i++) {
                    Zip.ExtractFiles(Path.Combine(www, names[i] + "@1.zip"), Path.Combine(dir, "1", "en", names[i] + "@1"));
                    SkyCore.selection.SelectedObject = Objects.Instance.map[SkyObjectType.Planet].First(o => o.ShortTitle == names[i]);
                    bool imperial = i == 4;
                    string log;
                    string[] screen = AppScene.Run(open + (i != 3 ? "" : "tap Interface/TopBar(Clone)/MenuButton\nframes 30\n" + row + "Settings\nframes 30\n" +
                        row + "Imperial\nframes 5\n" + row + "Fahrenheit\nframes 5\nkey escape\nframes 30\nkey escape\nframes 30\n"), out log)[1];
                    string[] values = screen.Where(l => l.Contains("InfographicsImageRow(Clone)/") && l.Contains("/Content/Value  [")).ToArray();
                    Assert.Equal(4, screen.Count(l => l.Contains("InfographicsImageRow(Clone)/") && l.Contains("/Content/Image  [")));
                    Assert.Equal(4, values.Count(l => l.EndsWith("\"")));
                    Assert.Contains(values, l => l.EndsWith(imperial ? " lb\"" : " kg\""));
                    Assert.Contains(values, l => l.EndsWith(imperial ? " °F\"" : " °C\""));
                    Assert.DoesNotContain("Wrong item info type", log);
                }
            } finally {
                Application.temporaryCachePath = cache;
            }
        }

        // Job 10: the figures of a craft (Voyager 1), a satellite (ISS) and a constellation (Cassiopeia)
        // are the keys their classes compute, under their labels, each with its value (the figures
        // leave out keys without one: a flying craft's latitude and longitude); craft and satellites
        // need the premium access (recorded by this test only).
        [Fact]
        public void CraftSatelliteAndConstellationShowTheirFigures() {
            string[] sky = { "Right ascension", "Declination", "Azimuth", "Altitude", "Magnitude" };
            var figures = new[] {
                ("typeID=8&objectID=197708401", new[] { "Elevation", "Orbital period" }),
                ("typeID=7&objectID=25544", sky.Concat(new[] { "Latitude", "Longitude", "Elevation", "Orbital period", "NORAD ID", "Launch date" }).ToArray()),
                ("typeID=1&objectID=3", new[] { "Latin name", "Main stars" }.Concat(sky).ToArray()),
            };
            AppScene.StartApp();
            Billing.Instance.RecordPurchase(StoreManager.UnlockPremiumID);
            try {
                foreach (var (link, keys) in figures) {
                    string[] lines = AppScene.Run("url solarwalk2://select/" + link + "&jd=" + AppScene.FixedJD.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\nframes 300\n"
                        + "tap Interface/TopBar(Clone)/InfoButton\nframes 120\n" + Menu + "Figures\nframes 100");
                    AppScene.Run("key escape\nframes 60");
                    Assert.Equal(keys.Select(k => "\"" + k + "\""), lines.Where(l => l.Contains("TableList/Row ") && l.Contains("/Key  [")).Select(l => l.Substring(l.IndexOf('"'))));
                }
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }
    }
}
