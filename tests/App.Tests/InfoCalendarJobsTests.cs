using System.Linq;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

using static App.Tests.AppScene;

namespace App.Tests {
    public class InfoCalendarJobsTests {
        const string Figures = "tap PanelManager/InfoView/PanelMenu/MenuScrollView/MenuFigures\nframes 100";

        // The figures of the selected object, key and value, after the flight to it.
        static string[] FiguresOf(SkyObject obj) {
            SkyCore.selection.SelectedObject = obj;
            string[] lines = Run("frames 300\ntap Interface/TopBar(Clone)/InfoButton\nframes 120\n" + Figures);
            string[] rows = lines.Where(l => l.Contains("/TableList/Row ") && (l.Contains("/Key  [") || l.Contains("/Value  ["))).ToArray();
            Run("key escape\nframes 60");
            return rows.Select(l => l.Substring(l.IndexOf('"'))).ToArray();
        }

        // Job 10: the figures come from each object's own kind: Mars' period in years, the Moon's
        // distance in km, and a star's right ascension and spectral class.
        [Fact]
        public void FiguresReadInTheirUnitsForPlanetsMoonAndStars() {
            StartApp();
            TimeManager.Instance.JD = 2460676.5;
            SkyObject mars = Objects.Instance.map[SkyObjectType.Planet].First(o => o.ShortTitle == "Mars");
            Assert.Contains("\"1.88 years\"", FiguresOf(mars));
            Assert.Contains(FiguresOf(Objects.moon), v => v.EndsWith(" km\"") && v.StartsWith("\"3"));
            string[] sirius = FiguresOf(Objects.Instance.map[SkyObjectType.Star].First(o => o.ShortTitle == "Sirius"));
            Assert.Contains("\"Right ascension\"", sirius);
            Assert.Contains("\"A1V\"", sirius);
        }
    }
}
