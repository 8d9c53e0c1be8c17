using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace App.Tests {
    public class TvJobsTests {
        // The rectangle of the first line that matches.
        static string Rect(string[] screen, Func<string, bool> match) {
            string line = screen.First(match);
            return line.Substring(line.IndexOf('['), line.IndexOf(']') - line.IndexOf('[') + 1);
        }

        const string Dock = "PanelManager/SelectionPanel/Selection/";

        // Job 26 from a first start of the start's --tv scene: the TV tutorial, left by its play
        // entry (Click) into the sky; Click opens the dock, the arrow keys move it to Mars (its moons
        // up the side), Click selects Mars; Play opens its TV info, the D-pad pages the infographics,
        // and Back returns to the sky.
        [Fact]
        public void RemoteLeadsFromTutorialToMarsInfoAndBack() {
            AppScene.NewScene(false);
            StartScene.BuildTv();
            string log;
            string[][] screens = AppScene.Run("frames 300\nscreen\nkey return\nframes 30\nkey return\nframes 30\n" +
                "key rightarrow\nframes 20\nkey rightarrow\nframes 20\nkey rightarrow\nframes 20\nkey rightarrow\nframes 60\nscreen\n" +
                "key return\nframes 200\nscreen\nkey space\nframes 30\nscreen\nkey downarrow\nframes 30\nscreen\n" +
                "key escape\nframes 30\nscreen\n", out log);

            Assert.Equal("\"Play\"", AppScene.Text(screens[1], "PanelManager/TutorialViewTV/Tabs/Play/Title"));
            Assert.Equal("[250 -0 100 100]", Rect(screens[2], l => l.StartsWith(Dock + "Horizontal/Mars  ")));
            Assert.Contains(screens[2], l => l.StartsWith(Dock + "Vertical/Phobos  "));
            Assert.DoesNotContain(screens[3], l => l.StartsWith("PanelManager/SelectionPanel"));
            Assert.Equal("\"Mars\"", AppScene.Text(screens[3], "Interface/TopBar(Clone)/Title"));
            Func<string, bool> radius = l => l.Contains("/Key  [") && l.EndsWith("\"Radius\"");
            Assert.NotEqual(Rect(screens[4], radius), Rect(screens[5], radius));
            Assert.DoesNotContain(screens[6], l => l.StartsWith("PanelManager/InfoViewTV"));
            Assert.Equal("\"Mars\"", AppScene.Text(screens[6], "Interface/TopBar(Clone)/Title"));
            Assert.DoesNotContain("Exception", log);
        }

        // The remote's swipes reach the D-pad emulation over the open dock: two drags of 500 px
        // are four presses to the right, which move the dock's focus to Mars as four arrow keys do.
        [Fact]
        public void DragInTheDockMovesItsFocusAsTheDPad() {
            AppScene.NewScene();
            StartScene.BuildTv();
            string[] lines = AppScene.Run("frames 300\nkey return\nframes 60\n" +
                "drag 300 400 800 400\nframes 20\ndrag 300 400 800 400\nframes 60");

            Assert.Equal("[250 -0 100 100]", Rect(lines, l => l.StartsWith(Dock + "Horizontal/Mars  ")));
            Assert.Contains(lines, l => l.StartsWith(Dock + "Vertical/Phobos  "));
        }

        // Play on a body with an interior (Mars) starts the loading of its infographics images once
        // the interior is shown: the image rows leave their loading wheel (with no server here the
        // download fails at once, and the rows show their error instead of the image).
        [Fact]
        public void TvInfoOfBodyWithInteriorLoadsItsImages() {
            AppScene.NewScene();
            StartScene.BuildTv();
            string[] lines = AppScene.Run("frames 300\nkey return\nframes 30\n" +
                "key rightarrow\nframes 20\nkey rightarrow\nframes 20\nkey rightarrow\nframes 20\nkey rightarrow\nframes 60\n" +
                "key return\nframes 200\nkey space\nframes 30");
            const string Row = "PanelManager/InfoViewTV/Content/InfographicsList/InfographicsSingleImageRow(Clone)/LeftContainer/";
            for (int i = 0; i < 100 && lines.Any(l => l.StartsWith(Row + "Wheel  ")); i++) {
                Thread.Sleep(20);
                lines = AppScene.Run("frames 5");
            }
            Assert.DoesNotContain(lines, l => l.StartsWith(Row + "Wheel  "));
            Assert.Equal(4, lines.Count(l => l.StartsWith(Row + "Error  ")));
        }
    }
}
