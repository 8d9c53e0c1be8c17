using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Evrerel;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using Xunit;

using static App.Tests.AppScene;

namespace App.Tests {
    // Job 9 and 14: the search view's satellite categories, the online satellites search and the ninth planet,
    // through the start's scene.
    public class SearchJobsTests {
        const string OpenSearch = "tap Interface/SearchButton\nframes 60";
        const string List = "PanelManager/SearchView/SearchList/";

        // The app's downloads reach the placeholder hosts through a proxy on this machine, as from the start
        // with the stand-in server; here it is a port that only the online search test answers on (closed
        // otherwise: every other download fails at once, as with no server).
        static readonly int ProxyPort = FreePort();

        [ModuleInitializer]
        internal static void UseProxy() {
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ProxyPort, true);
        }

        static int FreePort() {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Runs frames until the screen has a search row with that text (the loads finish off the frame loop).
        static string[] RunUntilRow(string commands, string text) {
            string[] lines = Run(commands);
            for (int i = 0; i < 200 && RowLine(lines, text) == null; i++) {
                Thread.Sleep(20);
                lines = Run("frames 5");
            }
            Assert.NotNull(RowLine(lines, text));
            return lines;
        }

        static string RowLine(string[] lines, string text) {
            return lines.FirstOrDefault(l => l.StartsWith(List) && l.Contains("/Text  [") && l.EndsWith("\"" + text + "\""));
        }

        // The row (its path) whose text that is.
        static string Row(string[] lines, string text) {
            string line = RowLine(lines, text);
            return line.Substring(0, line.IndexOf("/Text  "));
        }

        // A category tab lists its category's satellites (the bundled copy); named sections show their names.
        [Fact]
        public void SatelliteCategoryTabListsItsSatellites() {
            StartApp();
            string[] lines = Run(OpenSearch);
            string tab = lines.First(l => l.StartsWith("PanelManager/SearchView/Tabs/") && l.EndsWith("\"Weather satellites\""));
            lines = RunUntilRow("tap " + tab.Substring(0, tab.IndexOf("/Text  ")) + "\nframes 30", "METOP-B");
            Assert.NotNull(RowLine(lines, "NOAA 15"));
            Assert.NotNull(RowLine(lines, "GOES 18"));

            // The satellites tab names each body's section: the first ones on screen are Mercury's and Venus's.
            lines = Run("tap PanelManager/SearchView/Tabs/Tab2\nframes 30");
            Assert.Contains(lines, l => l.StartsWith(List + "Section ") && l.EndsWith("\"Mercury\""));
            Assert.Contains(lines, l => l.StartsWith(List + "Section ") && l.EndsWith("\"Venus\""));
        }

        // A name the catalogue lacks is searched online: pages of 25 end with "load more", the last with "no more";
        // a found satellite is locked while unpaid (the store opens); a name found nowhere ends cleanly.
        [Fact]
        public void OnlineSearchFindsSatellitesPageByPage() {
            JsonArray starlinks = new JsonArray(((JsonArray)JsonNode.Parse(File.ReadAllText(ServerSearchFile()))["rows"])
                .Where(r => ((string)r["key"]).StartsWith("STARLINK")).Select(r => r.DeepClone()).ToArray());
            Assert.Equal(30, starlinks.Count);
            var listener = new TcpListener(IPAddress.Loopback, ProxyPort);
            listener.Start();
            var queries = new List<string>();
            Task serving = Task.Run(() => Serve(listener, starlinks, queries));
            try {
                StartApp();
                string[] lines = RunUntilRow(OpenSearch + "\ntype starlink\nframes 10", "STARLINK-1007");
                Assert.Equal("\"STARLINK-1007\"", Text(lines, List + "Row 0 0/Text"));
                Assert.Null(RowLine(lines, "Nothing found"));

                // The page's last row, scrolled into view.
                lines = Run("drag 512 100 512 700\nframes 30\ndrag 512 100 512 700\nframes 30\ndrag 512 100 512 700\nframes 30\ndrag 512 100 512 700\nframes 30");
                Assert.Equal("\"Load more satellites\"", Text(lines, List + "Row 0 25/Text"));
                // The next page takes its place, then the end of the list.
                RunUntilRow("tap " + Row(lines, "Load more satellites") + "\nframes 10", "STARLINK-1032");
                lines = Run("drag 512 100 512 700\nframes 30\ndrag 512 100 512 700\nframes 30");
                Assert.Equal("\"No more satellites\"", Text(lines, List + "Row 0 30/Text"));
                Assert.Null(RowLine(lines, "Load more satellites"));
                Assert.Contains("start_key=\"STARLINK\"&end_key=\"STARLINL\"&include_docs=true&limit=25&skip=0", queries[0]);
                Assert.EndsWith("skip=25", queries[1]);

                lines = RunUntilRow("type zzzz\nframes 10", "No more satellites");
                Assert.Equal("\"Nothing found\"", Text(lines, List + "Row 0 0/Text"));

                lines = RunUntilRow("type starlink-1036\nframes 10", "No more satellites");
                lines = Run("tap " + Row(lines, "STARLINK-1036") + "\nframes 60");
                Assert.Contains(lines, l => l.StartsWith("PanelManager/PremiumView ") || l.StartsWith("PanelManager/LTOScreen "));
                Assert.Contains(Objects.Instance.satellitesObj, s => s.id == 44742);
            } finally {
                listener.Stop();
            }
        }

        // A satellite that the text filter lists is not listed again by the online search, which finds it too.
        [Fact]
        public void OnlineSearchListsEachSatelliteOnce() {
            var listener = new TcpListener(IPAddress.Loopback, ProxyPort);
            listener.Start();
            Task serving = Task.Run(() => Serve(listener, (JsonArray)JsonNode.Parse(File.ReadAllText(ServerSearchFile()))["rows"], new List<string>()));
            try {
                StartApp();
                string[] lines = RunUntilRow(OpenSearch + "\ntype noaa\nframes 10", "No more satellites");
                Assert.All(new[] { "NOAA 15", "NOAA 18", "NOAA 19" }, name => Assert.Single(lines, l => l.StartsWith(List) && l.EndsWith("\"" + name + "\"")));
                lines = RunUntilRow("type iss\nframes 10", "No more satellites");
                Assert.Single(lines, l => l.StartsWith(List) && l.EndsWith("\"ISS (ZARYA)\""));
            } finally {
                listener.Stop();
            }
        }

        static string ServerSearchFile() {
            for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir)) {
                string file = Path.Combine(dir, "stubs", "Server", "www", "satellites.couchdb.starchart.example", "-", "search");
                if (File.Exists(file))
                    return file;
            }
            throw new FileNotFoundException("the stand-in server's satellite search file");
        }

        // Answers each proxied search with the page of the rows whose names start with its start_key that its skip
        // and limit ask for; other downloads find nothing.
        static void Serve(TcpListener listener, JsonArray rows, List<string> queries) {
            try {
                while (true) {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream()) {
                        var reader = new StreamReader(stream, Encoding.ASCII, false, 1024, true);
                        string url = Uri.UnescapeDataString(reader.ReadLine().Split(' ')[1]);
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        byte[] body = new byte[0];
                        if (url.Contains("/-/search?")) {
                            lock (queries)
                                queries.Add(url);
                            Func<string, int> arg = name => int.Parse(url.Split(name + "=")[1].Split('&')[0], CultureInfo.InvariantCulture);
                            string startKey = url.Split("start_key=\"")[1].Split('"')[0];
                            string matching = new JsonArray(rows.Where(r => ((string)r["key"]).StartsWith(startKey, StringComparison.Ordinal))
                                .Skip(arg("skip")).Take(arg("limit")).Select(r => r.DeepClone()).ToArray()).ToJsonString();
                            body = Encoding.UTF8.GetBytes("{\"rows\": " + matching + "}");
                        }
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (body.Length > 0 ? "200 OK" : "404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
            } catch (SocketException) {
                // The listener stopped.
            } catch (ObjectDisposedException) {
            }
        }

        // The ninth planet is a body of its own: picked, the camera flies to it, and its figures come from its
        // info strings.
        [Fact]
        public void NinthIsAPlanetWithItsFigures() {
            StartApp();
            string[] lines = Run(OpenSearch);
            lines = Run("tap " + Row(lines, "Ninth") + "\nframes 600");
            Assert.Equal("\"Ninth\"", Text(lines, "Interface/TopBar(Clone)/Title"));
            SolarObject ninth = (SolarObject)SkyCore.selection.SelectedObject;
            Assert.Equal(10, ninth.id);
            Assert.True(ninth.baseObject.Radius > 0);
            Assert.Contains(InfographicsProvider.GetInfographicsItems(ninth), i => i.LocalizedValue == "about 23,600 km (3.7 Earth radii)");
            Assert.DoesNotContain(ninth.baseObject, ((SolarObject)Objects.Instance.SolarObjectByTag("Pluto")).baseObject.AllParents);
        }
    }
}
