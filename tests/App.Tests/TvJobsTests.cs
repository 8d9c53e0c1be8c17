using System;
using System.IO;
using System.Linq;
using System.Threading;
using Evrerel.MathLib;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace App.Tests {
    public class TvJobsTests {
        // The rectangle of the first line that matches.
        static string Rect(string[] screen, Func<string, bool> match) {
            string line = screen.First(match);
            return line.Substring(line.IndexOf('['), line.IndexOf(']') - line.IndexOf('[') + 1);
        }

        const string Dock = "Interface/PanelManager/SelectionPanel/Selection/";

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

            Assert.Equal("\"Play\"", AppScene.Text(screens[1], "Interface/PanelManager/TutorialViewTV/Tabs/Play/Title"));
            Assert.Equal("[250 -0 100 100]", Rect(screens[2], l => l.StartsWith(Dock + "Horizontal/Mars  ")));
            Assert.Contains(screens[2], l => l.StartsWith(Dock + "Vertical/Phobos  "));
            Assert.DoesNotContain(screens[3], l => l.StartsWith("Interface/PanelManager/SelectionPanel"));
            Assert.Equal("\"Mars\"", AppScene.Text(screens[3], "Interface/TopBar(Clone)/Title"));
            Func<string, bool> radius = l => l.Contains("/Key  [") && l.EndsWith("\"Radius\"");
            Assert.NotEqual(Rect(screens[4], radius), Rect(screens[5], radius));
            Assert.DoesNotContain(screens[6], l => l.StartsWith("Interface/PanelManager/InfoViewTV"));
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
            const string Row = "Interface/PanelManager/InfoViewTV/Content/InfographicsList/InfographicsSingleImageRow(Clone)/LeftContainer/";
            for (int i = 0; i < 100 && lines.Any(l => l.StartsWith(Row + "Wheel  ")); i++) {
                Thread.Sleep(20);
                lines = AppScene.Run("frames 5");
            }
            Assert.DoesNotContain(lines, l => l.StartsWith(Row + "Wheel  "));
            Assert.Equal(4, lines.Count(l => l.StartsWith(Row + "Error  ")));
        }

        // Jobs 10 and 26: the TV info of a craft picked from the dock (Mariner 4, up Mars' side) shows
        // the rows of its kind, labelled.
        [Fact]
        public void TvInfoOfCraftShowsItsRows() {
            AppScene.NewScene();
            StartScene.BuildTv();
            string[] lines = AppScene.Run("frames 300\nkey return\nframes 30\n" +
                "key rightarrow\nframes 20\nkey rightarrow\nframes 20\nkey rightarrow\nframes 20\nkey rightarrow\nframes 60\n" +
                "key uparrow\nframes 20\nkey uparrow\nframes 20\nkey uparrow\nframes 20\nkey return\nframes 200\nkey space\nframes 60");
            Assert.Equal(new[] { "\"Latitude\"", "\"Longitude\"", "\"Elevation\"", "\"Orbital period\"" },
                lines.Where(l => l.Contains("InfographicsTVTextRow(Clone)/LeftContainer/Key  [")).Select(l => l.Substring(l.IndexOf('"'))));
        }

        // Job 26: in the TV info the D-pad emulation hands its drags to the info view: a horizontal
        // drag turns the body (the camera goes round Mars), a vertical one scrolls the infographics
        // (the rows follow the pointer up); the info stays open.
        [Fact]
        public void DragInTheTvInfoTurnsTheBodyOrScrollsTheInfographics() {
            AppScene.NewScene();
            StartScene.BuildTv();
            Func<Vector3D> side = () => (SkyCore.skyViewer.Position - SkyCore.skyViewer.FollowObject.position).normalized;
            Func<string, bool> row = l => l.StartsWith("Interface/PanelManager/InfoViewTV/Content/InfographicsList/");
            AppScene.Run("frames 300\nkey return\nframes 30\n" +
                "key rightarrow\nframes 20\nkey rightarrow\nframes 20\nkey rightarrow\nframes 20\nkey rightarrow\nframes 60\n" +
                "key return\nframes 200\nkey space\nframes 100");
            Vector3D seen = side();
            string[] turned = AppScene.Run("drag 700 300 900 300\nframes 60");
            Assert.True(Vector3D.Angle(seen, side()) > 0.1);
            Assert.Equal("[0 566 600 202]", Rect(turned, row));
            string[] scrolled = AppScene.Run("drag 700 300 700 400\nframes 60");
            Assert.Equal("[0 666 600 202]", Rect(scrolled, row));
        }
    }
}
