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
    // Jobs 1-4 and 27 (time, the clock, the date picker, the frame-rate meter), tried through the start.
    public class TimeJobsTests {
        const string Picker = "PanelManager/CalendarView/ListClippingPanel/TimePickView/Picker";
        const string OpenPicker = "tap Interface/NowButton\nframes 60\n" +
            "tap PanelManager/CalendarView/ListClippingPanel/EventsCategoriesView/EventList/TodayRow(Clone)/TimePickerButton\nframes 60\n";

        // A fresh scene with its own saved state (the tutorial already seen), after the opening flight.
        static void StartApp() {
            AppScene.NewScene();
            StartScene.Build();
            Run("frames 300\n");
        }

        static string[] Run(string commands) {
            StringWriter output = new StringWriter();
            Program.Run(new StringReader(commands), output);
            return output.ToString().Split('\n');
        }

        static string Text(string[] screen, string path) {
            string line = screen.Last(l => l.StartsWith(path + "  "));
            return line.Substring(line.IndexOf('"')).Trim('"', '\r');
        }

        // Year, month and day the clock shows.
        static string Date(string[] screen) {
            string clock = "Interface/TextClock(Clone)/";
            return Text(screen, clock + "Year") + "." + Text(screen, clock + "Month") + "." + Text(screen, clock + "Day");
        }

        static string Knob(string[] screen) {
            return screen.Last(l => l.StartsWith("Interface/SpeedControl(Clone)/Normal  "));
        }

        static string Today() {
            TimeStruct t = new TimeStruct(TimeUtils.GetNowJD());
            return t.GetYearString() + "." + t.GetMonthString() + "." + t.GetDayString();
        }

        // Job 1: zoomed out from the Earth, the Moon gets its caption (at a fixed time: where the
        // Moon stands depends on the day).
        [Fact]
        public void CaptionsShowTheBodiesInView() {
            AppScene.NewScene();
            StartScene.Build();
            TimeManager.Instance.JD = AppScene.FixedJD;
            Run("frames 300\n");
            string[] screen = Run("wheel 512 384 -5\nframes 200\nscreen\n");
            Assert.Contains(screen, l => l.StartsWith("Captions/CaptionText(Clone)  ") && l.EndsWith("\"Moon\""));
        }

        // Job 2: up speeds time on with the frames (hours on, whatever the hour), pause holds it and hides the knob, pause again
        // goes to the optimal speed.
        [Fact]
        public void SpeedButtonsMoveTheClock() {
            StartApp();
            string[] now = Run("screen\n");
            string before = Date(now) + " " + Text(now, "Interface/TextClock(Clone)/Hour");
            string[] faster = Run("tap 994 292\nframes 50\nscreen\n");
            Assert.NotEqual(before, Date(faster) + " " + Text(faster, "Interface/TextClock(Clone)/Hour"));
            string[] paused = Run("tap 994 160\nframes 5\nscreen\n");
            string[] still = Run("frames 50\nscreen\n");
            Assert.Equal(Text(paused, "Interface/TextClock(Clone)/Minute"), Text(still, "Interface/TextClock(Clone)/Minute"));
            Assert.DoesNotContain(still, l => l.StartsWith("Interface/SpeedControl(Clone)/Normal  "));
            Run("tap 994 160\nframes 20\n");
            Assert.Equal(SolarWalkTimeManager.Instance.OptimalSpeed, SolarWalkTimeManager.Instance.JDspeed, 5);
        }

        // Job 3: after a drag of the slider, a tap on the clock brings back today and the slider's
        // real-time place.
        [Fact]
        public void TapOnClockReturnsToNow() {
            StartApp();
            string nowKnob = Knob(Run("screen\n"));
            string[] moved = Run("drag 994 184 994 270\nframes 50\nscreen\n");
            Assert.NotEqual(Today(), Date(moved));
            string[] now = Run("tap Interface/TextClock(Clone)\nframes 20\nscreen\n");
            Assert.Equal(Today(), Date(now));
            Assert.Equal(nowKnob, Knob(now));
        }

        // Job 4: the picker shows the supported range and today's date; turning the year drum up and
        // setting it moves the clock to that year.
        [Fact]
        public void PickedDateIsSet() {
            StartApp();
            string[] picker = Run(OpenPicker + "screen\n");
            Assert.Contains("1000BC.12.31", Text(picker, Picker + "/Warning"));
            int year = new TimeStruct(TimeUtils.GetNowJD()).Year;
            Assert.Equal(year.ToString(), Text(picker, Picker + "/Drums/Year"));
            string[] turned = Run("drag 402 320 402 410\nframes 100\nscreen\n");
            int picked = int.Parse(Text(turned, Picker + "/Drums/Year"), CultureInfo.InvariantCulture);
            Assert.True(picked > year);
            string[] set = Run("tap PanelManager/CalendarView/ListClippingPanel/TimePickView/SetButton\nframes 60\nkey escape\nframes 60\nscreen\n");
            Assert.Equal(picked.ToString(), Text(set, "Interface/TextClock(Clone)/Year"));
        }

        // Job 4: a date before the supported range raises the alert; its first button goes to the Sun.
        [Fact]
        public void DateOutOfRangeOffersTheSun() {
            StartApp();
            Run(OpenPicker);
            GameObject.Find(Picker + "/Drums").GetComponent<DrumTimePicker>().Time = new TimeStruct(-1000, 1, 1, 0, 0);
            string[] alert = Run("tap PanelManager/CalendarView/ListClippingPanel/TimePickView/SetButton\nframes 30\nscreen\n");
            Assert.Equal("This date can not be shown for Earth.", Text(alert, "PanelManager/Alert/Box/Text"));
            Run("tap PanelManager/Alert/Box/ButtonOk\nframes 30\n");
            Assert.Same(Objects.sun, SkyCore.selection.SelectedObject);
            Assert.InRange(TimeManager.Instance.JD, TimeManager.Instance.MinJD, TimeManager.Instance.MinJD + 1);
        }

        // Job 27: the meter shows the average frame rate of the frame loop.
        [Fact]
        public void FrameRateMeterShowsTheAverage() {
            StartApp();
            string line = Run("screen\n").Single(l => l.StartsWith("GUI  [0 748 200 20]"));
            double fps = double.Parse(line.Substring(line.IndexOf("FPS avr: ") + 9).Trim('"', '\r'), CultureInfo.InvariantCulture);
            Assert.Equal(1 / EngineLoop.FrameStep, fps, 2);
        }
    }
}
