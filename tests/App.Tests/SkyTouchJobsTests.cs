using System.Linq;
using Evrerel;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

using static App.Tests.AppScene;

namespace App.Tests {
    // Jobs 1, 4, 6, 8, 12 and 21 through the start's scene: the asteroid belt, a short drag on a
    // tutorial slide, the calendar's pinned today row, Mars's orrery stage, the orrery's zoom out
    // from the planets and the Moon, the zoom out from Pluto and Charon, and the orrery's
    // solar-system stage.
    public class SkyTouchJobsTests {
        const string TopBar = "Interface/TopBar(Clone)/";
        const string Today = "PanelManager/CalendarView/ListClippingPanel/EventsCategoriesView/EventList/TodayRow(Clone)/";

        static bool Caption(string[] lines, string name) {
            return lines.Any(l => l.StartsWith("Captions/CaptionText") && l.EndsWith("\"" + name + "\""));
        }

        // Job 1: the belt builds its own mesh, a quad of four vertices for each asteroid.
        [Fact]
        public void AsteroidBeltHasItsMesh() {
            StartApp();
            Belt belt = GameObject.Find("Sky/Belts/MainBelt").GetComponent<Belt>();
            Assert.Equal(belt.N * 4, belt.GetComponent<MeshFilter>().mesh.vertices.Length);
        }

        // Job 21: a short, slow drag on the first slide is no fling: the slide springs back.
        [Fact]
        public void ShortDragOnATutorialSlideSpringsBack() {
            NewScene(false);
            StartScene.Build();
            string[] lines = Run("frames 300\ndrag 600 400 560 400\nframes 60");
            Assert.Equal("\"Welcome\"", Text(lines, "PanelManager/TutorialView/SlideView/TutorialSlide(Clone)/Header/Title"));
        }

        // Jobs 4 and 12: with the sky time far from the events, the today row is pinned over the
        // event rows; its "Pick a date" opens the time picker and its "Now" returns to now.
        [Fact]
        public void PinnedTodayRowTakesTheTap() {
            StartApp();
            TimeManager.Instance.JD = 2415020.5;
            Run("tap Interface/NowButton\nframes 60");
            string[] lines = Run("tap " + Today + "TimePickerButton\nframes 60");
            Assert.Contains(lines, l => l.StartsWith("PanelManager/CalendarView/ListClippingPanel/TimePickView  "));
            Assert.DoesNotContain(lines, l => l.StartsWith("PanelManager/PremiumView  "));

            Run("tap PanelManager/CalendarView/ListClippingPanel/TimePickView/TitleBar/BackButton\nframes 60\ntap " + Today + "CurrentTimeButton\nframes 60");
            Assert.True(TimeManager.Instance.NowMode);
        }

        // Job 8: in orrery mode Mars's stage reaches out to both its moons.
        [Fact]
        public void OrreryFramesMarsWithItsMoons() {
            StartApp();
            OpenURLManager.Instance.Open("solarwalk2://select/typeID=2&objectID=4&jd=2460676.5");
            Run("frames 300\ntap " + TopBar + "OrreryButton\nframes 200");
            string[] lines = Run(string.Concat(Enumerable.Repeat("wheel 512 384 -0.5\nframes 100\n", 5)));
            Assert.Equal("Mars", SkyCore.skyViewer.FollowObject.Title);
            Assert.True(Caption(lines, "Phobos") && Caption(lines, "Deimos"));
        }

        // Job 8: in orrery mode the zoom from Mars, Jupiter and Saturn goes outward at every stage: the
        // planet's stage (its moons' orbits) ends short of the Sun, each stage starts further out than
        // the last one ended, the camera stays outside the Sun, and the solar stage shows the planet.
        [Fact]
        public void OrreryZoomsOutwardFromThePlanets() {
            foreach (int id in new[] { 4, 5, 6 }) {
                StartApp();
                Run("tap " + TopBar + "OrreryButton\nframes 200");
                OpenURLManager.Instance.Open(System.FormattableString.Invariant($"solarwalk2://select/typeID=2&objectID={id}&jd={FixedJD}"));
                Run("frames 300");
                SolarObject planet = (SolarObject)SkyCore.selection.SelectedObject, sun = Objects.sun;
                Assert.True(SkyCore.skyViewer.cameraManager.MaxDistance + SkyCore.skyViewer.SurfaceRadius(sun) < (planet.position - sun.position).magnitude, planet.name);
                ZoomOutToTheSolarStage(planet.name, "-0.5");
                // (In view; its caption and a moon's can take one place, and either may keep it.)
                Assert.True(SkyCore.skyViewer.GetFastVisibility(planet) && SkyCore.skyViewer.IsVisible(planet), planet.name);
            }
        }

        // Zooms out from the followed object's stage to the solar stage, each step further out than
        // the last and outside the Sun.
        static void ZoomOutToTheSolarStage(string name, string step) {
            CameraManager camera = SkyCore.skyViewer.cameraManager;
            double sunRadius = SkyCore.skyViewer.SurfaceRadius(Objects.sun), last = camera.CameraDistance;
            for (int i = 0; i < 20 && SkyCore.skyViewer.FollowTaggedObject.GetTag() != "solar"; i++) {
                Run("wheel 512 384 " + (camera.CameraDistance > 0.99 * camera.MaxDistance ? "-5" : step) + "\nframes 100");
                Assert.True(camera.CameraDistance >= last, name + ": " + last + ", then " + camera.CameraDistance);
                Assert.True((SkyCore.skyViewer.Position - Objects.sun.position).magnitude > sunRadius, name + ": in the Sun");
                last = camera.CameraDistance;
            }
            Assert.Equal("solar", SkyCore.skyViewer.FollowTaggedObject.GetTag());
        }

        // Jobs 6 and 8: in real and orrery mode the zoom out from Pluto and from Charon (locked: premium
        // recorded by this test only) goes outward at every stage and never into the Sun, from Pluto's
        // stage straight to the solar stage.
        [Fact]
        public void ZoomsOutwardFromPlutoAndCharon() {
            Billing.Instance.RecordPurchase(StoreManager.UnlockPremiumID);
            try {
                foreach (bool orrery in new[] { false, true })
                    foreach (int id in new[] { 91, 92 }) {
                        StartApp();
                        if (orrery)
                            Run("tap " + TopBar + "OrreryButton\nframes 200");
                        OpenURLManager.Instance.Open(System.FormattableString.Invariant($"solarwalk2://select/typeID=2&objectID={id}&jd={FixedJD}"));
                        Run("frames 300");
                        ZoomOutToTheSolarStage(SkyCore.selection.SelectedObject.name + (orrery ? " (orrery)" : ""), "-2");
                    }
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }

        // Jobs 5, 6 and 9: in real and orrery mode Charon flies to Pluto, picked in the search, and
        // Pluto to Charon by a tap on its caption (Charon locked: premium recorded by this test only);
        // each flight ends on its target, with the search closed and no exception.
        [Fact]
        public void PlutoAndCharonFlyToEachOther() {
            Billing.Instance.RecordPurchase(StoreManager.UnlockPremiumID);
            try {
                foreach (bool orrery in new[] { false, true }) {
                    StartApp();
                    if (orrery)
                        Run("tap " + TopBar + "OrreryButton\nframes 200");
                    OpenURLManager.Instance.Open(System.FormattableString.Invariant($"solarwalk2://select/typeID=2&objectID=92&jd={FixedJD}"));
                    Run("frames 300\ntap Interface/SearchButton\nframes 60\ntype pluto\nframes 30");
                    WaitForOnlineSearch();
                    string row = Run("frames 1").First(l => l.StartsWith("PanelManager/SearchView/SearchList/Row ") && l.Contains("/Text  [") && l.EndsWith("\"Pluto\""));
                    string log;
                    string[] lines = Run("tap " + row.Substring(0, row.IndexOf("/Text  ")) + "\nframes 600\nscreen\n", out log)[1];
                    Assert.DoesNotContain("Exception", log);
                    Assert.DoesNotContain(lines, l => l.StartsWith("PanelManager/SearchView"));
                    Assert.Equal("Pluto", SkyCore.skyViewer.FollowObject.name);

                    for (int i = 0; i < 8 && !Caption(lines, "Charon"); i++)
                        lines = Run("wheel 512 384 -1\nframes 100");
                    Run(TapCaption(lines, "Charon") + "frames 600\n", out log);
                    Assert.DoesNotContain("Exception", log);
                    Assert.Equal("Charon", SkyCore.skyViewer.FollowObject.name);
                    Vector3D camera = SkyCore.skyViewer.Position;
                    Assert.True((camera - SkyCore.skyViewer.FollowObject.position).magnitude < (camera - Objects.Instance.FindSolarObjectById(91).position).magnitude / 2);
                }
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }

        // Job 8: in orrery mode, with the camera turned to the Moon's far side at its stage's outer
        // limit, a zoom out to the Earth's stage moves it away from the Earth.
        [Fact]
        public void OrreryZoomOutFromTheMoonsFarSideMovesAway() {
            StartApp();
            Run("tap " + TopBar + "OrreryButton\nframes 200");
            OpenURLManager.Instance.Open(System.FormattableString.Invariant($"solarwalk2://select/typeID=2&objectID=31&jd={FixedJD}"));
            Run("frames 300");
            CameraManager camera = SkyCore.skyViewer.cameraManager;
            SolarObject moon = (SolarObject)SkyCore.selection.SelectedObject, earth = Objects.earth;
            for (int i = 0; i < 8 && camera.CameraDistance < 0.99 * camera.MaxDistance; i++)
                Run("wheel 512 384 -2\nframes 100");
            camera.FixCamera(camera.MaxDistance, QuaternionD.LookRotation(earth.position - moon.position, Vector3D.up));
            double before = (SkyCore.skyViewer.Position - earth.position).magnitude;
            Run("wheel 512 384 -5\nframes 100");
            Assert.Equal("Earth", SkyCore.skyViewer.FollowObject.Title);
            Assert.True((SkyCore.skyViewer.Position - earth.position).magnitude > before, before + ", then " + (SkyCore.skyViewer.Position - earth.position).magnitude);
        }

        // Job 8: zoomed out from the Earth in orrery mode, the solar-system stage shows the
        // planets around the Sun.
        [Fact]
        public void OrrerySolarStageShowsThePlanets() {
            StartApp();
            TimeManager.Instance.JD = 2460676.5;
            Run("tap " + TopBar + "OrreryButton\nframes 200");
            for (int i = 0; i < 4 && SkyCore.skyViewer.FollowTaggedObject.GetTag() != "solar"; i++)
                Run("wheel 512 384 -5\nframes 100");
            string[] lines = Run("wheel 512 384 -0.5\nframes 100");
            Assert.Equal("solar", SkyCore.skyViewer.FollowTaggedObject.GetTag());
            // (Overlapping captions give way to one another, so not every planet's shows at once.)
            Assert.All(new[] { "Sun", "Mercury", "Venus" }, name => Assert.True(Caption(lines, name), name));
        }
    }
}
