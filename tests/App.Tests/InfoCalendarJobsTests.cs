using System.Linq;
using Evrerel.Interface;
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
        // distance in km, a star's right ascension and spectral class, and Pluto's period and moons
        // those of its system (round the Sun; Charon).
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
            string[] pluto = FiguresOf(Objects.Instance.FindSolarObjectById(91));
            Assert.Contains("\"247.85 years\"", pluto);
            Assert.Equal("\"1\"", pluto[System.Array.IndexOf(pluto, "\"Moons\"") + 1]);
        }

        // Jobs 22 and 23: the music plays, looped, from the start; the menu's Music switch stops it
        // and starts it again.
        [Fact]
        public void MusicSwitchStopsAndStartsTheMusic() {
            StartApp();
            AudioSource music = GameObject.Find("Audio").GetComponentsInChildren<AudioSource>(true).Single(s => s.clip != null && s.clip.name == "Music");
            Assert.True(music.isPlaying && music.loop);
            string settings = "tap Interface/TopBar(Clone)/MenuButton\nframes 30\ntap PanelManager/NewMenuView/MenuList/Settings\nframes 30\n";
            Run(settings + "tap PanelManager/NewMenuView/MenuList/Music\nframes 5");
            Assert.False(music.isPlaying);
            Run("tap PanelManager/NewMenuView/MenuList/Music\nframes 5");
            Assert.True(music.isPlaying);
        }

        // Job 19: the session length is saved when the engine reports a pause, and when the start quits.
        [Fact]
        public void SessionLengthIsSavedOnPauseAndQuit() {
            StartApp();
            PlayerPrefs.SetFloat("MediumSession", 0);
            EngineLoop.Pause(true);
            Assert.True(PlayerPrefs.GetFloat("MediumSession", 0) > 0);
            EngineLoop.Pause(false);
            PlayerPrefs.SetFloat("MediumSession", 0);
            Run("frames 1");
            Assert.True(PlayerPrefs.GetFloat("MediumSession", 0) > 0);
        }

        // Job 12 with the base unlock (recorded by this test only): after an event's View, the
        // calendar reopens on that event's page, and the back key goes back to the list.
        [Fact]
        public void BackKeyLeavesAnEventPageShownOnReopening() {
            StartApp();
            Billing.Instance.RecordPurchase(StoreManager.UnlockBaseID);
            try {
                Run("tap Interface/NowButton\nframes 60");
                CalendarProvider provider = CalendarProvider.Instance;
                CalendarEvent ev = provider.GetEvents().First(e => !provider.Formatter.IsGrayedOut(e) && e.SelectedObject != null);
                CalendarView calendar = GameObject.Find("PanelManager").GetComponent<PanelManager>().GetPanel<CalendarView>(false);
                CalendarEventView.PresentEventViewAnimated(calendar, ev);
                string view = "PanelManager/CalendarView/ListClippingPanel/";
                Run("frames 60\ntap " + view + "EventView/InfoList/ViewButtonItem/ViewButton\nframes 300");
                string[] lines = Run("tap Interface/NowButton\nframes 60");
                Assert.Contains(lines, l => l.StartsWith(view + "EventView  "));
                lines = Run("key escape\nframes 60");
                Assert.DoesNotContain(lines, l => l.StartsWith(view + "EventView  "));
                Assert.Contains(lines, l => l.StartsWith(view + "EventsCategoriesView/EventList  "));
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }

        // Job 10 with premium access (recorded by this test only): an event of the object's calendar
        // (the Earth's, in its info view) opens on its title, date and View; its text scrolls up into view.
        [Fact]
        public void ObjectCalendarEventOpensWithTitleDateTextAndView() {
            StartApp();
            Billing.Instance.RecordPurchase(StoreManager.UnlockPremiumID);
            try {
                string[] lines = Run("tap Interface/TopBar(Clone)/InfoButton\nframes 120\ntap PanelManager/InfoView/PanelMenu/MenuScrollView/MenuCalendar\nframes 200");
                string row = lines.First(l => l.Contains("/EventItem(Clone)/Text  [") && l.EndsWith("\"Total Solar Eclipse\""));
                string[] r = row.Substring(row.IndexOf('[') + 1, row.IndexOf(']') - row.IndexOf('[') - 1).Split(' ');
                lines = Run("tap " + (int.Parse(r[0]) + 5) + " " + (int.Parse(r[1]) + 5) + "\nframes 100");
                CalendarProvider provider = CalendarProvider.Instance;
                CalendarEvent ev = provider.GetEvents(Objects.earth).First(e => e.Name == "Total Solar Eclipse");
                string list = "PanelManager/InfoView/PanelSlider/MainView/CalendarObjectView/EventView(Clone)/InfoList/";
                Assert.Equal("\"Total Solar Eclipse\"", Text(lines, list + "ViewButtonItem/TextContainer/Title"));
                Assert.Equal("\"" + provider.Formatter.FormatDate(ev) + "\"", Text(lines, list + "ViewButtonItem/TextContainer/Date"));
                Assert.Equal("\"View\"", Text(lines, list + "ViewButtonItem/ViewButton/Title"));
                lines = Run("drag 500 100 500 500\nframes 60");
                Assert.Equal("\"" + ev.Description + "\"", Text(lines, list + "TextItem/Text"));
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }
    }
}
