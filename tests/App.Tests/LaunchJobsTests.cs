using System.Globalization;
using System.IO;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

using static App.Tests.AppScene;

namespace App.Tests {
    // Job 24: the app launched from outside, by the start's arguments: the link or shortcut is handed
    // over before the first frame, and the app acts on it once it has started.
    public class LaunchJobsTests {
        static string[] Launch(string how, string what) {
            NewScene();
            string commands = Path.Combine(Application.persistentDataPath, "commands.txt");
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(commands, "frames 300\n");
            Program.Main(new string[] { how, what, commands });
            return Run("");
        }

        // A link selects Mars at 2000-01-01, also where numbers take a decimal comma; a shortcut selects the Sun (the app otherwise starts on the Earth).
        [Fact]
        public void LaunchByLinkAndByShortcut() {
            string[] lines = Launch("--url", "solarwalk2://select/typeID=2&objectID=4&jd=2451545.0");
            Assert.Equal("\"Mars\"", Text(lines, "Interface/TopBar(Clone)/Title"));
            Assert.Equal("\"2000\"", Text(lines, "Interface/TextClock(Clone)/Year"));

            // The link's date reads the same on a device whose numbers take a decimal comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator = ".";
            try {
                lines = Launch("--url", "solarwalk2://select/typeID=2&objectID=4&jd=2451545.0");
            } finally {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal("\"2000\"", Text(lines, "Interface/TextClock(Clone)/Year"));

            lines = Launch("--shortcut", Application.bundleIdentifier + ".Sun");
            Assert.Same(Objects.sun, SkyCore.selection.SelectedObject);
            Assert.Equal("\"Sun\"", Text(lines, "Interface/TopBar(Clone)/Title"));
        }

        // The start's type command with no edit field on screen says so and goes on.
        [Fact]
        public void TypeWithNoEditFieldGoesOn() {
            StartApp();
            string[] lines = Run("type Mars");
            Assert.Equal("\"Earth\"", Text(lines, "Interface/TopBar(Clone)/Title"));
        }
    }
}
