using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace App.Tests {
    public class MenuJobsTests {
        // Starts the scene through the start's own code with its own saved state, in place of
        // an earlier test's scene; tutorialSeen false is a first start.
        static void Start(bool tutorialSeen) {
            AppScene.NewScene(tutorialSeen);
            StartScene.Build();
        }

        static float X(string line) {
            string rect = line.Substring(line.IndexOf('[') + 1);
            return float.Parse(rect.Split(' ')[0], CultureInfo.InvariantCulture);
        }

        const string Tutorial = "PanelManager/TutorialView";
        const string Menu = "frames 300\ntap Interface/TopBar(Clone)/MenuButton\nframes 30\n";
        const string Row = "PanelManager/NewMenuView/MenuList/";

        // First start: the tutorial opens with its slide texts and one dot per slide side by side;
        // a drag turns to the next slide and moves the active dot; Skip closes it. From the menu's
        // Help it opens again, and the back key closes it.
        [Fact]
        public void TutorialAtFirstStartAndFromMenu() {
            Start(false);
            string log;
            string[][] screens = AppScene.Run("frames 300\nscreen\ndrag 700 400 300 400\nframes 60\nscreen\n" +
                "tap " + Tutorial + "/PageIndicator/SkipButton\nframes 60\nscreen\n" +
                "tap Interface/TopBar(Clone)/MenuButton\nframes 30\ntap " + Row + "Help\nframes 30\ntap " + Row + "Tutorial\nframes 60\nscreen\n" +
                "key escape\nframes 60\nscreen\n", out log);

            string[] first = screens[1];
            Assert.Contains(first, l => l.Contains("/Header/Title") && l.Contains("\"Welcome\""));
            Assert.DoesNotContain(first, l => l.Contains("\"tutorial_slide_"));
            string[] dots = first.Where(l => l.Contains("/PageIndicator/PageDot")).ToArray();
            Assert.Equal(8, dots.Length);
            Assert.Equal(8, dots.Select(X).Distinct().Count());

            string[] second = screens[2];
            Assert.Contains(second, l => l.Contains("/Header/Title") && l.Contains("\"Turn and zoom\""));
            float active = X(second.First(l => l.Contains("PageDotActive")));
            Assert.Equal(dots.Select(X).OrderBy(x => x).ElementAt(1), active);

            Assert.DoesNotContain(screens[3], l => l.StartsWith(Tutorial));
            Assert.Contains("Tutorial - Skip", log);
            Assert.Contains(screens[4], l => l.Contains("/Header/Title") && l.Contains("\"Welcome\""));
            Assert.DoesNotContain(screens[5], l => l.StartsWith(Tutorial));
        }

        // Each switch and unit choice of the settings page shows its new value, takes effect and
        // is saved.
        [Fact]
        public void SettingsTakeEffectAndAreSaved() {
            Start(true);
            string[] names = { "Sound", "Music", "PlanetSound", "Orbits", "ArtificialObjects", "Captions", "StarsSelectable", "CalendarNotifications", "VisualEffects" };
            string commands = Menu + "tap " + Row + "Settings\nframes 30\n";
            foreach (string name in names) {
                commands += "tap " + Row + name + "\nframes 5\n";
            }
            commands += "tap " + Row + "Imperial\nframes 5\ntap " + Row + "Fahrenheit\nframes 60\nscreen\n";
            string log;
            string[] screen = AppScene.Run(commands, out log)[1];

            foreach (string name in names) {
                Assert.Contains(screen, l => l.StartsWith(Row + name + "/Value") && l.EndsWith("\"Off\""));
            }
            Assert.Contains(screen, l => l.StartsWith(Row + "Imperial/Value") && l.EndsWith("\"Imperial\""));
            Assert.Contains(screen, l => l.StartsWith(Row + "Fahrenheit/Value") && l.EndsWith("\"Fahrenheit\""));

            // Effects: only the selected body's orbit is left, no planet sound plays, no spacecraft
            // is shown, the calendar notifications are cleared.
            Assert.True(GameObject.Find("Sky/Trajectories").transform.childCount <= 1);
            SpaceSound[] sounds = GameObject.Find("Sky").GetComponentsInChildren<SpaceSound>(true);
            Assert.NotEmpty(sounds);
            Assert.DoesNotContain(sounds, s => s.GetComponent<AudioSource>().isPlaying);
            Assert.DoesNotContain(GameObject.Find("Sky/Solar/Missions").GetComponentsInChildren<SolarGameObject>(true), g => g.gameObject.activeInHierarchy && g.SkyObject != SkyCore.selection.SelectedObject);
            string afterOff = log.Substring(log.IndexOf("Calendar Notofications"));
            Assert.Contains("PushNotification: clear", afterOff);
            Assert.DoesNotContain("PushNotification: local notification", afterOff);

            // Saved: read back from the file.
            string prefs = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"));
            foreach (string key in new[] { "Sounds", "Music", "PlanetSounds", "Orbits", "ArtificialObjects", "Captions", "StarsSelectable", "CalendarNotificationOn", "VisualEffects" }) {
                Assert.Contains("\"" + key + "\": 0", prefs);
            }
            Assert.Contains("\"Imperial\": 1", prefs);
            Assert.Contains("\"Fahrenheit\": 1", prefs);
        }

        // The menu's actions: Share shows the share bar, whose button shares a screenshot; the
        // publisher's page opens a store search; the store opens and the back key closes it.
        [Fact]
        public void MenuActionsShareAndStore() {
            Start(true);
            string log;
            string[][] screens = AppScene.Run(Menu + "tap " + Row + "Share\nframes 60\nscreen\n" +
                "tap Interface/ShareView(Clone)/ShareButton\nframes 60\nscreen\n" +
                "tap Interface/TopBar(Clone)/MenuButton\nframes 30\ntap " + Row + "MoreApps\nframes 5\ntap " + Row + "Store\nframes 60\nscreen\n" +
                "key escape\nframes 60\nscreen\n", out log);

            Assert.Contains(screens[1], l => l.StartsWith("Interface/ShareView(Clone)/ShareButton"));
            Assert.DoesNotContain(screens[2], l => l.StartsWith("Interface/ShareView(Clone)/ShareButton"));
            string screenshot = Path.Combine(Application.persistentDataPath, "screenshot.png");
            Assert.True(File.Exists(screenshot));
            Assert.Contains("Sharing: activity: text=\"" + Localization.Localize("SHARE_MESSAGE_SOLARWALK2", "share"), log);
            Assert.Contains("file=" + screenshot, log);
            Assert.Contains("market://search?q=pub:Example Apps", log);
            Assert.Contains(screens[3], l => l.StartsWith("PanelManager/PremiumView/NavigationBar/Title"));
            Assert.DoesNotContain(screens[4], l => l.StartsWith("PanelManager/PremiumView"));
        }

        // Sounds: the selected body's own sound plays within a few radii of it; a selection plays
        // a sound of the body's kind; a menu row clicks.
        [Fact]
        public void BodySelectionAndClickSounds() {
            Start(true);
            string log;
            AppScene.Run("frames 300\n", out log);
            SpaceSound earth = SkyCore.solar.FindObjectByTag("Earth").GetComponentsInChildren<SpaceSound>(true).Single();
            AudioSource source = earth.GetComponent<AudioSource>();
            Assert.True(source.isPlaying);
            Assert.Same(Resources.Load<AudioClip>("Sounds/Planets/Earth"), source.clip);
            Assert.True(earth.CameraDistance < source.maxDistance);

            Assert.Contains(Audio.LastPlayed, Enumerable.Range(1, 3).Select(i => Resources.Load<AudioClip>("Sounds/Planets/" + i)));
            SkyCore.selection.SelectedObject = Objects.Instance.solarObjects.First(o => o.type == SkyObjectType.Comet);
            Assert.Contains(Audio.LastPlayed, Enumerable.Range(1, 3).Select(i => Resources.Load<AudioClip>("Sounds/Stars/" + i)));

            AppScene.Run("frames 400\ntap Interface/TopBar(Clone)/MenuButton\nframes 30\ntap " + Row + "Help\nframes 5\n", out log);
            Assert.Same(Resources.Load<AudioClip>("Sounds/Click"), Audio.LastPlayed);
        }

        // The back key closes the open panel: the search, the store; in the menu it first goes
        // back up a page.
        [Fact]
        public void BackKeyClosesOpenPanel() {
            Start(true);
            string log;
            string[][] screens = AppScene.Run("frames 300\ntap Interface/SearchButton\nframes 60\nscreen\nkey escape\nframes 60\nscreen\n" +
                "tap Interface/TopBar(Clone)/MenuButton\nframes 30\ntap " + Row + "Settings\nframes 30\nkey escape\nframes 30\nscreen\n" +
                "key escape\nframes 60\nscreen\n", out log);

            Assert.Contains(screens[1], l => l.StartsWith("PanelManager/SearchView"));
            Assert.DoesNotContain(screens[2], l => l.StartsWith("PanelManager/SearchView"));
            string[] menu = screens[3];
            Assert.Contains(menu, l => l.StartsWith(Row + "Settings/Title"));
            Assert.DoesNotContain(menu, l => l.StartsWith(Row + "Sound"));
            Assert.DoesNotContain(screens[4], l => l.StartsWith("PanelManager/NewMenuView"));
        }
    }
}
