using System;
using System.IO;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace App.Tests {
    // Search, rating, store, limited-time offer and ads, tried through the start's own scene and
    // commands, each with its own saved state (the tutorial already seen) and no network.
    public class StoreJobsTests {
        // Builds a fresh scene over the saved files given (name, text) and runs the commands;
        // returns the screen and log lines. The screens are written through Console.Out, the lock
        // the downloads' threads log through: written to the StringWriter itself, a line that a
        // failed download logged meanwhile could split a screen's line, or the writer could throw.
        static string[] Run(string commands, params string[] files) {
            AppScene.NewScene();
            for (int i = 0; i < files.Length; i += 2)
                File.WriteAllText(Path.Combine(Application.persistentDataPath, files[i]), files[i + 1]);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try {
                StartScene.Build();
                Program.Run(new StringReader(commands), Console.Out);
            } finally {
                Console.SetOut(console);
            }
            return output.ToString().Split('\n');
        }

        const string NoOffer = "{\"enabled\": false}";
        const string Offer = "{\"enabled\": true, \"baseProductId\": \"SLW2_UnlockPremium\", \"saleProductId\": \"SLW2_UnlockPremiumSale\", " +
            "\"periodDays\": 1, \"intervalDays\": 7, \"places\": [\"MENU\", \"TOPBAR\", \"SEARCH\"]}";

        static bool Shows(string[] lines, string path, string text) {
            return lines.Any(l => l.StartsWith(path) && l.Contains("\"" + text + "\""));
        }

        // The search's tabs; the filter finds Uranus (and the craft that flew by it), and picking
        // Uranus flies there: the top bar names it.
        [Fact]
        public void SearchFiltersAndPicksAnItem() {
            string[] lines = Run("frames 300\ntap Interface/SearchButton\nframes 30\nscreen\ntype uran\nframes 5\nscreen\n",
                LimitedTimeOfferEngine.ConfigFileName, NoOffer);
            Assert.True(Shows(lines, "PanelManager/SearchView/Tabs/Tab0/Text", "Solar system"));
            Assert.True(Shows(lines, "PanelManager/SearchView/Tabs/Tab1/Text", "Stars"));
            Assert.True(Shows(lines, "PanelManager/SearchView/Tabs/Tab2/Text", "Satellites"));
            int filtered = Array.IndexOf(lines, "> type uran");
            string[] found = lines.Skip(filtered).Where(l => l.Contains("/SearchList/Row ") && l.Contains("/Text ")).ToArray();
            Assert.Contains(found, l => l.EndsWith("\"Uranus\""));
            Assert.All(found, l => Assert.Contains("Uranus", lines[Array.IndexOf(lines, l) + 1] + l));
            string uranus = found.First(l => l.EndsWith("\"Uranus\""));
            AppScene.WaitForOnlineSearch();
            StringWriter output = new StringWriter();
            Program.Run(new StringReader("tap " + uranus.Substring(0, uranus.IndexOf("/Text ")) + "\nframes 600\nscreen\nquit\n"), output);
            Assert.True(Shows(output.ToString().Split('\n'), "Interface/TopBar(Clone)/Title", "Uranus"));
        }

        // The stars tab lists the brightest star first, by its proper name.
        [Fact]
        public void StarsTabListsNamedStars() {
            string[] lines = Run("frames 300\ntap Interface/SearchButton\nframes 30\ntap PanelManager/SearchView/Tabs/Tab1\nframes 5\nscreen\nquit\n",
                LimitedTimeOfferEngine.ConfigFileName, NoOffer);
            Assert.True(Shows(lines, "PanelManager/SearchView/SearchList/Row 1 0/Text", "Sirius"));
        }

        // A locked item (a dwarf planet, unpaid) opens the store; buying there is refused by the
        // store, and restore finds nothing: the products stay on offer.
        [Fact]
        public void LockedSearchItemOpensStoreThatStaysUnpaid() {
            Run("frames 300\ntap Interface/SearchButton\nframes 30\ntype ceres\nframes 5\nquit\n", LimitedTimeOfferEngine.ConfigFileName, NoOffer);
            AppScene.WaitForOnlineSearch();
            string log;
            string[][] screens = AppScene.Run("tap PanelManager/SearchView/SearchList/Row 0 0\nframes 60\nscreen\n" +
                "tap PanelManager/PremiumView/StoreList(Clone)/StoreItem(Clone)\nframes 30\nscreen\n" +
                "tap PanelManager/Alert/Box/ButtonOk\nframes 5\ntap PanelManager/PremiumView/NavigationBar/RestoreButton\nframes 30\nscreen\n", out log);
            string[] lines = screens.SelectMany(l => l).Concat(log.Split('\n')).ToArray();
            Assert.Contains("Error: OpenStore from Search", lines);
            Assert.True(Shows(lines, "PanelManager/PremiumView/NavigationBar/Title", "Premium Access"));
            Assert.True(Shows(lines, "PanelManager/PremiumView/StoreList(Clone)/StoreItem(Clone)/Price", "$4.99"));
            Assert.Contains("StoreManager: buy SLW2_UnlockBase", lines);
            Assert.True(Shows(lines, "PanelManager/Alert/Box/Title", "Store error"));
            Assert.False(StoreManager.Instance.HasBaseAccess);
            Assert.Contains(lines, l => l.StartsWith("Billing: restore asked"));
        }

        // The offer (downloaded configuration): the top bar's sale button opens the offer with its
        // countdown, prices and discount; buying asks for the sale product and then shows the store.
        [Fact]
        public void OfferFromTopBarCountsDownAndBuysAtSalePrice() {
            string[] lines = Run("frames 300\ntap Interface/TopBar(Clone)/SaleButton\nframes 30\nscreen\n" +
                "tap PanelManager/LTOScreen/BuyButton\nframes 60\nscreen\nquit\n",
                LimitedTimeOfferEngine.ConfigFileName, Offer);
            Assert.Contains(lines, l => l.StartsWith("PanelManager/LTOScreen/Clock") && l.Contains("\"23 : 5"));
            Assert.True(Shows(lines, "PanelManager/LTOScreen/BuyButton/Title", "Buy for $2.49"));
            Assert.True(Shows(lines, "PanelManager/LTOScreen/PrevPrice", "Previous price: $4.99"));
            Assert.True(Shows(lines, "PanelManager/LTOScreen/BuyButton/Star/Text", "-50%"));
            Assert.Contains("StoreManager: buy SLW2_UnlockPremiumSale", lines);
            Assert.True(Shows(lines, "PanelManager/PremiumView/NavigationBar/Title", "Premium Access"));
        }

        // With the ad rules (always shown, not before 40 s from now on the app's clock): a panel
        // closed early delays the interstitial, one closed a minute later shows it.
        [Fact]
        public void InterstitialFollowsAdRules() {
            string rules = "{\"AdBlocks\": [{\"adId\": \"Interstitial\", \"adProbability\": 1, \"adDelayInSeconds\": " +
                (int)(Time.realtimeSinceStartup + 40) + ", \"adDelayInPercents\": -1}]}";
            string open = "tap Interface/SearchButton\nframes 30\nkey escape\nframes 60\n";
            string[] lines = Run("frames 300\n" + open + "frames 1800\n" + open + "quit\n",
                LimitedTimeOfferEngine.ConfigFileName, NoOffer, "AdRules.json", rules);
            Assert.Equal(1, lines.Count(l => l == "Interstitial delay"));
            Assert.Equal(1, lines.Count(l => l == "ads: show interstitial"));
            Assert.True(Array.IndexOf(lines, "Interstitial delay") < Array.IndexOf(lines, "ads: show interstitial"));
        }

        // The info view's rate stars: two stars submitted thank the user and are kept; five open
        // the app's store page.
        [Fact]
        public void RateStarsSubmitTheChosenValue() {
            Run("frames 30\nquit\n", LimitedTimeOfferEngine.ConfigFileName, NoOffer);
            GameObject go = new GameObject("RateView");
            go.SetActive(false);
            go.transform.parent = GameObject.Find("PanelManager").transform;
            RateView rate = go.AddComponent<RateView>();
            rate.starsBox = go.AddComponent<Control>();
            rate.submit = new GameObject("Submit").AddComponent<Button>();
            rate.submitTitle = new GameObject("Title").AddComponent<SpriteText>();
            rate.stars = Enumerable.Range(1, 5).Select(i => new GameObject("Star" + i).AddComponent<CheckBox>()).ToArray();
            go.SetActive(true);
            Program.Frames(2);

            rate.stars[1].OnButtonClick(rate.stars[1]);
            rate.submit.OnButtonClick(rate.submit);
            Program.Frames(2);
            Assert.Equal(2, PlayerPrefs.GetInt("RateValue", -1));
            StringWriter screen = new StringWriter();
            Program.PrintScreen(screen);
            Assert.Contains("\"Thank you!\"", screen.ToString());

            rate.stars[4].OnButtonClick(rate.stars[4]);
            rate.submit.OnButtonClick(rate.submit);
            Assert.Equal(5, PlayerPrefs.GetInt("RateValue", -1));
        }
    }
}
