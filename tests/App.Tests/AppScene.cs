using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;

namespace App.Tests {
    // What every test that starts the app's scene does first: the previous test's scene taken down
    // (it would take the taps meant for the new one), the clock of the time manager dropped and the info mode left, and the
    // app's own saved state, with the tutorial already seen unless the test tries a first start.
    static class AppScene {
        public static void NewScene(bool tutorialSeen = true, string folder = null) {
            foreach (GameObject root in EngineLoop.GetRootGameObjects())
                UnityEngine.Object.DestroyImmediate(root);
            TimeManager.Instance = null;
            InfoState.isInfoMode = false;
            // What the process keeps beyond the scene starts anew, as in a new process: the search
            // index (it names objects of catalogues that tests dropped), the info item last shown
            // (info would open on it) and the back key's listeners (panels of the scenes taken down).
            typeof(Evrerel.Interface.SearchIndex).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            InfoProvider.Instance.InfoMode = null;
            ((System.Collections.IList)typeof(Evrerel.Interface.HardwareInputManager).GetField("backHandlers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            Application.persistentDataPath = folder ?? Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
            if (tutorialSeen)
                PlayerPrefs.SetInt("ShouldShowTutorial", 0);
        }

        // A fixed time (2026-12-14 04:00 UTC) for the tests whose result depends on where the bodies
        // and craft are: at that time Venus and its craft, and some of the catalogue's satellites, are
        // in the views those tests look at.
        public const double FixedJD = 2461388.6667;

        // The start's own scene, after the opening flight.
        public static void StartApp() {
            NewScene();
            StartScene.Build();
            Run("frames 300");
        }

        // Runs the commands, then returns the screen.
        public static string[] Run(string commands) {
            StringWriter output = new StringWriter();
            Program.Run(new StringReader(commands + "\nscreen\nquit\n"), output);
            return output.ToString().Split('\n');
        }

        // Runs the commands; returns the screens they asked for and, in log, what the app logged.
        public static string[][] Run(string commands, out string log) {
            StringWriter output = new StringWriter(), logged = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(logged);
            try {
                Program.Run(new StringReader(commands + "quit\n"), output);
            } finally {
                Console.SetOut(console);
            }
            log = logged.ToString();
            return output.ToString().Split("> screen").Select(s => s.Split('\n')).ToArray();
        }

        // Typed text also starts the online satellite search (it fails here), whose end makes the
        // list's rows again and would lose a tap on a row landing meanwhile: a tap waits for it.
        public static void WaitForOnlineSearch() {
            for (int i = 0; i < 100 && SatellitesCollection.IsSearching(); i++) {
                Thread.Sleep(20);
                Run("frames 1");
            }
        }

        // "tap X Y" at the centre of the caption (or of the control at path) showing that name.
        public static string TapCaption(string[] screen, string name, string path = "Captions/CaptionText") {
            string line = screen.Last(l => l.StartsWith(path) && l.EndsWith("\"" + name + "\""));
            string[] r = line.Substring(line.IndexOf('[') + 1, line.IndexOf(']') - line.IndexOf('[') - 1).Split(' ');
            float x = float.Parse(r[0], CultureInfo.InvariantCulture) + float.Parse(r[2], CultureInfo.InvariantCulture) / 2;
            float y = float.Parse(r[1], CultureInfo.InvariantCulture) + float.Parse(r[3], CultureInfo.InvariantCulture) / 2;
            return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}\n", x, y);
        }

        // What the screen shows at that path (the text in quotes), or null.
        public static string Text(string[] lines, string path) {
            return lines.Where(l => l.StartsWith(path + "  ")).Select(l => l.Substring(l.IndexOf(']') + 1).Trim()).FirstOrDefault();
        }
    }
}
