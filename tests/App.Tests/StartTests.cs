using System.IO;
using System.Linq;
using Evrerel;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

// The engine stand-in's scene and the app's singletons are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests {
    public class StartTests {
        // The start's own scene and commands: after the opening flight the top bar names the
        // selected body and the clock shows today. Own saved state, the tutorial already seen.
        [Fact]
        public void StartShowsTitleAndClock() {
            AppScene.NewScene();
            StartScene.Build();
            StringWriter output = new StringWriter();
            Program.Run(new StringReader("frames 300\nscreen\nquit\n"), output);
            string[] lines = output.ToString().Split('\n');

            string title = SkyCore.selection.SelectedObject.ShortTitle;
            Assert.Contains(lines, l => l.Contains("TopBar") && l.Contains("/Title") && l.Contains("\"" + title + "\""));

            TimeStruct today = new TimeStruct(TimeUtils.GetNowJD());
            string[] clock = lines.Where(l => l.Contains("/TextClock")).ToArray();
            Assert.Contains(clock, l => l.Contains("\"" + today.GetYearString() + "\""));
            Assert.Contains(clock, l => l.Contains("\"" + today.GetMonthString() + "\""));
            Assert.Contains(clock, l => l.Contains("\"" + today.GetDayString() + "\""));
        }
    }
}
