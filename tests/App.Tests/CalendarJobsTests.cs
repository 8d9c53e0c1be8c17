using System;
using System.IO;
using System.Linq;
using Evrerel;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

using static App.Tests.AppScene;

namespace App.Tests {
    public class CalendarJobsTests {
        static CalendarView Calendar() {
            return GameObject.Find("PanelManager").GetComponent<PanelManager>().GetPanel<CalendarView>(false);
        }

        const string Events = "PanelManager/CalendarView/ListClippingPanel/EventsCategoriesView/";

        // Job 12: the calendar opens on the events list with the "today" row in today's slot, between the
        // events before and after now; categories and the search list work; unpaid, an event opens the store.
        [Fact]
        public void CalendarListsEventsAroundTodayAndGreyedEventOpensStore() {
            StartApp();
            string[] lines = Run("tap Interface/NowButton\nframes 60");

            string today = lines.First(l => l.StartsWith(Events + "EventList/TodayRow(Clone)  "));
            string slot = lines.First(l => l.StartsWith(Events + "EventList/DummyRow  "));
            Assert.Equal(slot.Substring(slot.IndexOf('[')), today.Substring(today.IndexOf('[')));
            Assert.Equal("\"Now\"", Text(lines, Events + "EventList/TodayRow(Clone)/CurrentTimeButton/Title"));
            CalendarProvider provider = CalendarProvider.Instance;
            var list = provider.GetEvents();
            int next = provider.FindTodayIndex(list);
            Assert.Contains(lines, l => l.StartsWith(Events + "EventList/EventItem(Clone)/Text") && l.EndsWith("\"" + list[next].Name + "\""));
            Assert.Contains(lines, l => l.StartsWith(Events + "EventList/EventItem(Clone)/Text") && l.EndsWith("\"" + list[next - 1].Name + "\""));

            lines = Run("tap " + Events + "Tabs/Categories\nframes 30");
            Assert.Contains(lines, l => l.StartsWith(Events + "CategoryList/CategoryItem(Clone)/Text") && l.EndsWith("\"Jupiter\""));

            // The search field has no keyboard here: its text is set as typing would.
            GameObject.Find(Events + "SearchBar/SearchBar/EditField").GetComponent<EditText>().SetText("full");
            lines = Run("frames 30");
            string[] found = lines.Where(l => l.StartsWith(Events + "SearchList/EventItem(Clone)/Text")).ToArray();
            Assert.NotEmpty(found);
            Assert.All(found, l => Assert.EndsWith("\"Full Moon\"", l));

            // Unpaid: every event is greyed, and picking one opens the store.
            GameObject.Find(Events + "SearchBar/SearchBar/EditField").GetComponent<EditText>().SetText("");
            lines = Run("frames 30\ntap " + Events + "Tabs/Events\nframes 30");
            string row = lines.First(l => l.StartsWith(Events + "EventList/EventItem(Clone)/Text"));
            lines = Run("tap " + Centre(row) + "\nframes 60");
            Assert.Equal("\"Premium Access\"", Text(lines, "PanelManager/PremiumView/NavigationBar/Title"));
            Assert.DoesNotContain(lines, l => l.StartsWith("PanelManager/CalendarView  "));
        }

        // Job 12: the start asks for the calendar download. The tests run without the stand-in server, so
        // it fails (the error path): the update reports failure, and the list keeps every event it had,
        // opening on now.
        [Fact]
        public void FailedCalendarDownloadKeepsTheEvents() {
            CalendarProvider provider = CalendarProvider.Instance;
            int before = provider.GetEvents().Count;
            bool? success = null;
            EventHandler<CalendarDataRequestFinishedEventArgs> finished = (sender, e) => success = e.Success;
            provider.DataRequestFinished += finished;
            try {
                StartApp();
                for (int i = 0; i < 100 && success == null; i++)
                    Run("frames 10");
                Assert.False(success);
                Assert.True(provider.FailedToUpdateData);
                Assert.Equal(before, provider.GetEvents().Count);
                string[] lines = Run("tap Interface/NowButton\nframes 60");
                string today = lines.First(l => l.StartsWith(Events + "EventList/TodayRow(Clone)  "));
                string slot = lines.First(l => l.StartsWith(Events + "EventList/DummyRow  "));
                Assert.Equal(slot.Substring(slot.IndexOf('[')), today.Substring(today.IndexOf('[')));
            } finally {
                provider.DataRequestFinished -= finished;
            }
        }

        // The centre of a control from its `screen` line, as "X Y".
        static string Centre(string line) {
            string[] r = line.Substring(line.IndexOf('[') + 1, line.IndexOf(']') - line.IndexOf('[') - 1).Split(' ');
            return (float.Parse(r[0]) + float.Parse(r[2]) / 2) + " " + (float.Parse(r[1]) + float.Parse(r[3]) / 2);
        }

        // Job 12 with the base unlock (recorded by this test only): an event in the next 30 days shows its
        // details, and View closes the calendar and flies to the event's object at the event's time.
        [Fact]
        public void OpenEventShowsDetailsAndViewShowsItInTheSky() {
            StartApp();
            Billing.Instance.RecordPurchase(StoreManager.UnlockBaseID);
            try {
                Run("tap Interface/NowButton\nframes 60");
                CalendarProvider provider = CalendarProvider.Instance;
                CalendarEvent ev = provider.GetEvents().First(e => !provider.Formatter.IsGrayedOut(e) && e.SelectedObject != null);
                CalendarEventView.PresentEventViewAnimated(Calendar(), ev);
                string view = "PanelManager/CalendarView/ListClippingPanel/EventView/";
                string[] lines = Run("frames 60");
                Assert.Equal("\"" + ev.Description + "\"", Text(lines, view + "InfoList/TextItem/Text"));
                Assert.Equal("\"View\"", Text(lines, view + "InfoList/ViewButtonItem/ViewButton/Title"));

                lines = Run("tap " + view + "InfoList/ViewButtonItem/ViewButton\nframes 300");
                Assert.DoesNotContain(lines, l => l.StartsWith("PanelManager/CalendarView  "));
                Assert.Same(ev.SelectedObject, SkyCore.selection.SelectedObject);
                Assert.InRange(TimeManager.Instance.JD, ev.StartDate.Value - 0.01, ev.StartDate.Value + 1);
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }

        // Job 24: launches from outside, through the start's commands. A link selects an object at a
        // date; a link or a local notification for a calendar event opens it (unpaid: greyed, so the store);
        // a remote push selects by type and id; shortcuts select the Earth or open the search.
        [Fact]
        public void LaunchFromLinkNotificationAndShortcut() {
            StartApp();
            SkyObject mars = Objects.Instance.map[SkyObjectType.Planet].First(o => o.ShortTitle == "Mars");
            string[] lines = Run("url solarwalk2://select/typeID=2&objectID=" + mars.id + "&jd=2451545.0\nframes 300");
            Assert.Same(mars, SkyCore.selection.SelectedObject);
            Assert.Equal("\"Mars\"", Text(lines, "Interface/TopBar(Clone)/Title"));
            Assert.Equal("\"2000\"", Text(lines, "Interface/TextClock(Clone)/Year"));

            lines = Run("url solarwalk2://openCalendar/" + CalendarProvider.Instance.GetEvents()[0].EventID + "\nframes 60");
            Assert.Equal("\"Premium Access\"", Text(lines, "PanelManager/PremiumView/NavigationBar/Title"));
            lines = Run("key escape\nframes 60");
            Assert.DoesNotContain(lines, l => l.StartsWith("PanelManager/PremiumView  "));

            lines = Run("notification {\"" + CalendarProvider.CalendarEventIDKey + "\": \"" + CalendarProvider.Instance.GetEvents()[1].EventID + "\"}\nframes 60");
            Assert.Equal("\"Premium Access\"", Text(lines, "PanelManager/PremiumView/NavigationBar/Title"));
            Run("key escape\nframes 60");

            SkyObject jupiter = Objects.Instance.map[SkyObjectType.Planet].First(o => o.ShortTitle == "Jupiter");
            lines = Run("notification {\"typeID\": 2, \"objectID\": " + jupiter.id + "}\nframes 300");
            Assert.Equal("\"Jupiter\"", Text(lines, "Interface/TopBar(Clone)/Title"));

            lines = Run("shortcut " + Application.bundleIdentifier + ".Earth\nframes 300");
            Assert.Same(Objects.earth, SkyCore.selection.SelectedObject);
            Assert.Equal("\"Earth\"", Text(lines, "Interface/TopBar(Clone)/Title"));
            lines = Run("shortcut " + Application.bundleIdentifier + ".Search\nframes 60");
            Assert.Contains(lines, l => l.StartsWith("PanelManager/SearchView  "));
        }

        // Job 12: the calendar's pages show their pictures (here the gallery's placeholder, as the tests
        // have no network; a category page shows it from its second picture on) over the picture's box:
        // the category pages, and with the base unlock (recorded by this test only) an event's page.
        [Fact]
        public void CategoryAndEventPagesShowTheirPictures() {
            Func<string[], string, string> rect = (lines, path) => lines.Where(l => l.StartsWith(path + "  ")).Select(l => l.Substring(l.IndexOf('['))).FirstOrDefault();
            StartApp();
            string[] screen = Run("tap Interface/NowButton\nframes 60\ntap " + Events + "Tabs/Categories\nframes 30");
            foreach (string name in new[] { "Mars", "Jupiter" }) {
                string item = screen.First(l => l.StartsWith(Events + "CategoryList/CategoryItem(Clone)/Text  ") && l.EndsWith("\"" + name + "\""));
                screen = Run("tap " + Centre(item) + "\nframes 60\nscreen\nkey escape\nframes 60");
            }
            string[] category = screen.TakeWhile(l => l != "> key escape").ToArray();
            string image = "PanelManager/CalendarView/ListClippingPanel/CategoryView/InfoList(Clone)/ImageItem/Image";
            Assert.Equal(rect(category, image), rect(category, image + "/Picture"));
            Assert.DoesNotContain(" 0]", rect(category, image));
            Billing.Instance.RecordPurchase(StoreManager.UnlockBaseID);
            try {
                CalendarProvider provider = CalendarProvider.Instance;
                CalendarEventView.PresentEventViewAnimated(Calendar(), provider.GetEvents().First(e => !provider.Formatter.IsGrayedOut(e) && !string.IsNullOrEmpty(e.MediaID)));
                screen = Run("frames 60");
                image = "PanelManager/CalendarView/ListClippingPanel/EventView/InfoList/ImageItem/Image";
                Assert.Equal(rect(screen, image), rect(screen, image + "/Picture"));
                Assert.DoesNotContain(" 0]", rect(screen, image));
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }
    }
}
