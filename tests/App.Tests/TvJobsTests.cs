using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace App.Tests {
    public class TvJobsTests {
        // The TV dock scene (the start's --tv), in place of an earlier test's scene.
        static void StartTv() {
            AppScene.NewScene(false);
            StartScene.BuildTv();
        }

        static string[] Run(string commands) {
            StringWriter output = new StringWriter();
            Program.Run(new StringReader(commands), output);
            return output.ToString().Split('\n');
        }

        // The rectangle `screen` shows for that path.
        static string Rect(string[] screen, string path) {
            string line = screen.Last(l => l.StartsWith(path + "  "));
            return line.Substring(line.IndexOf('[')).Trim();
        }

        const string Dock = "TestInterface/Selection/";

        // Job 26: the remote's right key moves the dock to the next section (enlarged, its column of
        // items shown beside it), a drag up on the D-pad emulation picks the column's first item,
        // and key C closes the column.
        [Fact]
        public void DPadMovesTheDock() {
            StartTv();
            string[] first = Run("frames 5\nscreen\n");
            Assert.Equal("[50 0 50 50]", Rect(first, Dock + "Horizontal/0"));
            Assert.Contains(first, l => l.StartsWith(Dock + "Vertical/0/0  "));

            string[] next = Run("key rightarrow\nframes 60\nscreen\n");
            Assert.Equal("[100 0 100 100]", Rect(next, Dock + "Horizontal/1"));
            Assert.DoesNotContain(next, l => l.StartsWith(Dock + "Vertical/0/"));
            Assert.Equal("[125 100 50 50]", Rect(next, Dock + "Vertical/1/0"));

            string[] picked = Run("drag 500 300 500 600\nframes 60\nscreen\n");
            Assert.Equal("[100 0 50 50]", Rect(picked, Dock + "Horizontal/1"));
            Assert.Equal("[75 50 100 100]", Rect(picked, Dock + "Vertical/1/0"));

            string[] closed = Run("key c\nframes 30\nscreen\n");
            Assert.DoesNotContain(closed, l => l.StartsWith(Dock + "Vertical/1/"));
        }
    }
}
