/*
 * Tests store locking, calendar greying, the limited-time offer, cached downloads and failed
 * downloads, each against local state only. Tests that wait on asynchronous results use Pump to
 * drive Dispatcher.Update until a callback has fired. A closed loopback port stands in for any
 * server that should never answer. The purchase and offer tests undo the billing record and the
 * config file in finally blocks, so later tests start from the unpaid, offer-free state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evrerel;
using Evrerel.Cache;
using Evrerel.Download;
using Evrerel.Network;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace App.Tests {
    public class ServicesTests {
        // No server answers here: connections are refused at once.
        const string ClosedPort = "http://127.0.0.1:1/";

        /// <summary>
        /// Polls done, calling Dispatcher.Update and sleeping 10 ms between checks, for at most
        /// 1000 rounds (about 10 s). The final assert turns a hang into a test failure instead of a
        /// blocked run.
        /// </summary>
        static void Pump(Func<bool> done) {
            for (int i = 0; i < 1000 && !done(); i++) {
                Dispatcher.Update();
                Thread.Sleep(10);
            }
            Assert.True(done(), "no answer within 10 s");
        }

        [Fact]
        public void UnpaidStoreLocksSatelliteAsteroidAndCharonButNotPlanet() {
            // With nothing bought, premium access and satellites stay off, and only the planet
            // group is left unlocked.
            Assert.False(Unlocker.PremiumAccessEnabled());
            Assert.False(Unlocker.SatellitesUnlocked());
            Assert.True(new SearchObjectGroup("ISS", SkyObjectType.Satellite).IsLocked());
            Assert.True(new SearchObjectGroup("Vesta", SkyObjectType.Asteroid).IsLocked());
            Assert.True(new SearchObjectGroup("Charon", SkyObjectType.Moon).IsLocked());
            Assert.False(new SearchObjectGroup("Mars", SkyObjectType.Planet).IsLocked());
        }

        /// <summary>
        /// startDate is the current Julian date plus days, so days = 10 means an event ten days
        /// from now and days = -1 means one a day ago.
        /// </summary>
        static CalendarEvent EventInDays(double days) {
            var data = new Dictionary<string, object> {
                { "name", "Test event" }, { "info", "" }, { "url", "" }, { "media", "" }, { "type", "eventType_2_1" },
                { "selectedObject", null }, { "objects", new List<object>() }, { "startDate", TimeUtils.GetNowJD() + days },
            };
            return new CalendarEvent(new Dictionary<string, object> { { "_id", "event_2_test" }, { "data", data } });
        }

        [Fact]
        public void CalendarEventOutsideThirtyDayWindowGreysOut() {
            ICalendarFormatter formatter = new CalendarFormatter();
            // Unpaid: every event is grey.
            Assert.True(formatter.IsGrayedOut(EventInDays(10)));
            // With the base unlock (recorded by this test only) the next 30 days open.
            Billing.Instance.RecordPurchase(StoreManager.UnlockBaseID);
            try {
                Assert.False(formatter.IsGrayedOut(EventInDays(10)));
                // Day 31 lies just past the 30-day window, and day -1 lies before now, so both
                // stay grey.
                Assert.True(formatter.IsGrayedOut(EventInDays(31)));
                Assert.True(formatter.IsGrayedOut(EventInDays(-1)));
            } finally {
                Billing.Instance.ClearPurchases();
            }
        }

        [Fact]
        public void OfferRunsOutAfterItsPeriod() {
            string config = Path.Combine(Application.persistentDataPath, LimitedTimeOfferEngine.ConfigFileName);
            // The config enables the offer with a one-day period, and the start key is seeded
            // before Init reads it.
            File.WriteAllText(config, "{\"enabled\": true, \"periodDays\": 1, \"intervalDays\": 7}");
            PlayerPrefs.SetString(LimitedTimeOfferEngine.StartKey, "0");
            try {
                var bought = new List<string>();
                // bought.Add captures the product id that BuyProductWithSale hands to the purchase
                // callback, and the closed port keeps the offer from reaching any server.
                LimitedTimeOfferEngine.Init("test-app", ClosedPort + "time-offer", () => true, () => true, bought.Add, StoreManager.Instance.PriceForProduct);
                var offer = LimitedTimeOfferEngine.Instance;
                Assert.True(offer.IsOfferActive);
                Assert.True(offer.ShouldShowInterfaceElement("TOPBAR"));
                // The base price and the sale price must give a 50% discount string.
                Assert.Equal("$4.99", offer.BasePrice);
                Assert.Equal("50%", StoreUtils.GetDiscountString(offer.BasePrice, offer.SalePrice));
                offer.BuyProductWithSale();
                Assert.Equal(new[] { StoreManager.UnlockPremiumSaleID }, bought);

                int changes = 0;
                // The handler is attached only after Init, so only the change caused by Refresh is
                // counted.
                offer.OfferActiveChanged += () => changes++;
                // A start 1.01 days ago is just past the one-day period, so Refresh must end the
                // offer and raise OfferActiveChanged exactly once.
                double started = TimeUtils.GetNowJD() - 1.01;
                PlayerPrefs.SetString(LimitedTimeOfferEngine.StartKey, started.ToString("R", CultureInfo.InvariantCulture));
                offer.Refresh();
                Assert.False(offer.IsOfferActive);
                Assert.False(offer.ShouldShowInterfaceElement("TOPBAR"));
                Assert.Equal(1, changes);
            } finally {
                File.Delete(config);
            }
        }

        [Fact]
        public void CachedDownloadOlderThanItsExpiryIsFetchedAgain() {
            string path = FileCache.PathFor("ServicesTests", Guid.NewGuid() + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "old");
            string got = null;

            // Fresh: used as it is, nothing is asked of the (closed) server.
            CachedDownload.Get(new Uri(ClosedPort + "file.txt"), path, TimeSpan.FromDays(1), p => got = p);
            Pump(() => got != null);
            Assert.Equal("old", File.ReadAllText(got));

            // Stale: fetched again from a one-answer server on this machine.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-2));
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
            // below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var serve = listener.AcceptTcpClientAsync().ContinueWith(t => {
                using (var client = t.Result)
                using (var stream = client.GetStream()) {
                    // The server reads one request of up to 4096 bytes and then writes a fixed 200
                    // response, whose Content-Length of 3 matches the body "new".
                    stream.Read(new byte[4096], 0, 4096);
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 3\r\nConnection: close\r\n\r\nnew");
                    stream.Write(answer, 0, answer.Length);
                }
            });
            got = null;
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            CachedDownload.Get(new Uri("http://127.0.0.1:" + port + "/file.txt"), path, TimeSpan.FromDays(1), p => got = p);
            Pump(() => got != null);
            listener.Stop();
            // The server task must have run without an exception, which shows the request really
            // reached it.
            Assert.True(serve.IsCompletedSuccessfully);
            Assert.Equal("new", File.ReadAllText(path));
        }

        [Fact]
        public void FailedDownloadReportsLoadingError() {
            string path = Path.Combine(Application.temporaryCachePath, "ServicesTests", Guid.NewGuid() + ".zip");
            DownloadFile.DownloadStatus? status = null;
            // The closed port refuses at once, so the status callback should report an error
            // quickly.
            DownloadFile.Load(new Uri(ClosedPort + "Infographics/version.txt"), path, s => status = s, false);
            Pump(() => status != null);
            // The value InfographicsProvider.Download and AdCenter treat as a failure.
            Assert.Equal(DownloadFile.DownloadStatus.LoadingError, status);
            Assert.NotEqual(DownloadFile.DownloadStatus.Complete, status);
            // A failed download must leave no file at the target path.
            Assert.False(File.Exists(path));
        }
    }
}
