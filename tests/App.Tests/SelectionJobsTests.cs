using System.IO;
using System.Linq;
using Evrerel;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace App.Tests {
    // Jobs 5-8 (select by tap, rotate and zoom through the stages, back and re-centre, orrery),
    // tried through the start.
    public class SelectionJobsTests {
        const string TopBar = "Interface/TopBar(Clone)/";
        const string ZoomOut = "wheel 512 384 -5\nframes 100\nwheel 512 384 -5\nframes 100\nwheel 512 384 -5\nframes 100\n";

        // A fresh scene with its own saved state (the tutorial already seen), after the opening flight,
        // at a fixed time: which bodies and craft are in view depends on the day and the hour.
        static void StartApp(string folder = null) {
            AppScene.NewScene(true, folder ?? NewFolder());
            StartScene.Build();
            TimeManager.Instance.JD = AppScene.FixedJD;
            Run("frames 300\n");
        }

        static string NewFolder() {
            return Path.Combine(Path.GetTempPath(), "selection-tests-" + System.Guid.NewGuid().ToString("N"));
        }

        static string[] Run(string commands) {
            StringWriter output = new StringWriter();
            Program.Run(new StringReader(commands), output);
            return output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        static string Title(string[] screen) {
            string line = screen.Last(l => l.StartsWith(TopBar + "Title  "));
            return line.Substring(line.IndexOf('"')).Trim('"');
        }

        static bool Shows(string[] screen, string path) {
            return screen.Any(l => l.StartsWith(path + "  "));
        }

        // Job 5: zoomed out, the captions of the bodies in view show; a tap on one selects it and
        // flies there, and the top bar names it; a tap on nothing hides the interface, the next
        // shows it again; a locked kind (a mission) opens the store and the selection stays.
        [Fact]
        public void TapSelectsABodyAndFliesToIt() {
            StartApp();
            string[] screen = Run(ZoomOut + "screen\n");
            Assert.Contains(screen, l => l.StartsWith("Captions/CaptionText") && l.EndsWith("\"Sun\""));
            Assert.Contains(screen, l => l.StartsWith("Captions/CaptionText") && l.EndsWith("\"Venus\""));

            screen = Run(AppScene.TapCaption(screen, "Venus") + "frames 400\nscreen\n");
            Assert.Equal("Venus", Title(screen));
            Assert.Same(SkyCore.selection.SelectedObject, SkyCore.skyViewer.FollowObject);
            Assert.False(SkyCore.skyViewer.cameraManager.Flying);
            Assert.Contains(screen, l => l.StartsWith(TopBar + "BackButton/Previous  ") && l.EndsWith("\"Earth\""));

            screen = Run("tap 200 200\nframes 30\nscreen\n");
            Assert.False(Shows(screen, TopBar + "Title"));
            screen = Run("tap 200 200\nframes 30\nscreen\n");
            Assert.Equal("Venus", Title(screen));

            // Any of Venus's craft in view is locked.
            SkyObject mission = Objects.Instance.missionObjects.First(m => screen.Any(l => l.StartsWith("Captions/CaptionText") && l.EndsWith("\"" + m.Title + "\"")));
            Assert.True(mission.IsLocked());
            screen = Run(AppScene.TapCaption(screen, mission.Title) + "frames 60\nscreen\n");
            Assert.Contains(screen, l => l.StartsWith("PanelManager/PremiumView  "));
            Assert.Equal("Venus", SkyCore.selection.SelectedObject.Title);
        }

        // Job 6: a drag turns the view; pinching out past the far limit climbs from the Earth to
        // the Sun, the solar system and the stars; pinching in comes back down to the Earth.
        [Fact]
        public void DragRotatesAndPinchChangesTheZoomStage() {
            StartApp();
            Vector3 before = SkyCore.skyViewer.cameraManager.MainCamera.transform.forward;
            Run("drag 300 400 600 400\nframes 30\n");
            Assert.True(Vector3.Angle(before, SkyCore.skyViewer.cameraManager.MainCamera.transform.forward) > 10);

            string[] stages = new string[8];
            for (int i = 0; i < stages.Length; i++) {
                Run("pinch 512 384 0.3\nframes 100\n");
                stages[i] = SkyCore.skyViewer.FollowObject.Title + ":" + SkyCore.skyViewer.FollowTaggedObject.GetTag();
            }
            Assert.Contains("Sun:base", stages);
            Assert.Contains("Sun:solar", stages);
            Assert.Equal("Sun:star", stages.Last());
            Assert.Equal("Earth", SkyCore.selection.SelectedObject.Title);

            for (int i = 0; i < 10 && SkyCore.skyViewer.FollowObject != Objects.earth; i++) {
                Run("pinch 512 384 3\nframes 100\n");
            }
            Assert.Same(Objects.earth, SkyCore.skyViewer.FollowObject);
        }

        // Job 7: the back button returns to the previous selection; the title re-centres the
        // current one at its framing distance after a zoom.
        [Fact]
        public void BackReturnsToThePreviousAndTitleRecentres() {
            StartApp();
            double framed = SkyCore.skyViewer.cameraManager.CameraDistance;
            string[] screen = Run(ZoomOut + "screen\n");
            Run(AppScene.TapCaption(screen, "Venus") + "frames 400\n");

            screen = Run("tap " + TopBar + "BackButton\nframes 400\nscreen\n");
            Assert.Equal("Earth", Title(screen));
            Assert.Same(Objects.earth, SkyCore.skyViewer.FollowObject);
            Assert.False(Shows(screen, TopBar + "BackButton"));

            Run("wheel 512 384 -1\nframes 60\n");
            Assert.True(SkyCore.skyViewer.cameraManager.CameraDistance > 1.5 * framed);
            Run("tap " + TopBar + "TitleButton\nframes 300\n");
            Assert.Equal(framed, SkyCore.skyViewer.cameraManager.CameraDistance, 6);
        }

        // Job 8: the top bar's orrery button grows the bodies to the scaled model and shows it is
        // on; tapped again, the real sizes come back. A start in saved orrery mode frames the
        // Earth from outside its model size.
        [Fact]
        public void OrreryButtonShowsTheScaledModel() {
            string folder = NewFolder();
            StartApp(folder);
            double real = SkyCore.skyViewer.SurfaceRadius(Objects.earth);
            string[] screen = Run("tap " + TopBar + "OrreryButton\nframes 100\nscreen\n");
            Assert.True(States.isOrreryMode);
            Assert.Equal(1f, Objects.Instance.FakeSizeProgress);
            Assert.True(SkyCore.skyViewer.SurfaceRadius(Objects.earth) > 10 * real);
            Assert.True(Shows(screen, TopBar + "OrreryButton/Pressed"));

            // The catalogue outlives the scene here; a new process starts it at the real sizes.
            Objects.Instance.ResetGlobalMultiplier(false);
            Objects.Instance.FakeSizeProgress = 0;
            StartApp(folder);
            Assert.True(States.isOrreryMode);
            Assert.True(SkyCore.skyViewer.cameraManager.CameraDistance > 2 * SkyCore.skyViewer.SurfaceRadius(Objects.earth));

            screen = Run("tap " + TopBar + "OrreryButton\nframes 100\nscreen\n");
            Assert.False(States.isOrreryMode);
            Assert.Equal(0f, Objects.Instance.FakeSizeProgress);
            Assert.Equal(real, SkyCore.skyViewer.SurfaceRadius(Objects.earth), 6);
            Assert.False(Shows(screen, TopBar + "OrreryButton/Pressed"));
        }
    }
}
