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
    // Job 16, deep-sky objects, and the constellation figures of job 15. Nothing lists them for tap,
    // caption or search; a link or push by type and id reaches them through the sky model.
    public class DeepSkyJobsTests {
        // A link selects the Andromeda galaxy: with the unpaid store a deep-sky object is not a locked
        // kind, so it is selected (no store), named in the top bar, and its info view opens.
        [Fact]
        public void LinkSelectsAGalaxyWithTheUnpaidStore() {
            StartApp();
            Assert.False(Unlocker.PremiumAccessEnabled());
            string[] lines = Run("url solarwalk2://select/typeID=5&objectID=31\nframes 300");
            DeepSpaceObject m31 = Assert.IsType<DeepSpaceObject>(SkyCore.selection.SelectedObject);
            Assert.Equal(31, m31.id);
            Assert.Equal("\"M31\"", Text(lines, "Interface/TopBar(Clone)/Title"));
            Assert.DoesNotContain(lines, l => l.StartsWith("PanelManager/PremiumView  "));

            lines = Run("tap Interface/TopBar(Clone)/InfoButton\nframes 200");
            Assert.Contains(lines, l => l.StartsWith("PanelManager/InfoView/PanelMenu/MenuScrollView/MenuObject  "));
        }

        // The program makes a game object for each deep-sky object of the database under the sky's
        // Gala layer, of the kind its data names, at its place on the sky. With the Orion nebula selected
        // by a link and its info open, the nebula renders its tomography and shows it over the flat
        // image; closing the info fades the tomography out and tears it down, and reopening it before
        // the fade has ended fades it in again.
        [Fact]
        public void DeepSkyObjectsAreMadeAndTheNebulaShowsItsTomographyInInfo() {
            StartApp();
            Run("url solarwalk2://select/typeID=5&objectID=42\nframes 300");
            Transform gala = GameObject.Find("Sky/Gala").transform;
            Assert.Equal(Objects.Instance.map[SkyObjectType.DSO].Count, gala.childCount);
            foreach (SkyObject dso in Objects.Instance.map[SkyObjectType.DSO]) {
                DeepSpaceGameObject go = gala.Find(dso.name).GetComponent<DeepSpaceGameObject>();
                Assert.Same(dso, go.dso);
                Assert.True((go.transform.position - ((Vector3)dso.position).normalized).magnitude < 1e-5f);
            }
            Assert.IsType<GalaxyGameObject>(gala.Find("M31").GetComponent<DeepSpaceGameObject>());
            Assert.IsType<GlobularGameObject>(gala.Find("M13").GetComponent<DeepSpaceGameObject>());
            TomographyGameObject nebula = Assert.IsType<TomographyGameObject>(gala.Find("M42").GetComponent<DeepSpaceGameObject>());
            Assert.False(nebula.infoBody.activeSelf);

            Run("tap Interface/TopBar(Clone)/InfoButton\nframes 200");
            Assert.True(nebula.tomographyCamera.isReady);
            Assert.True(nebula.infoBody.activeSelf);
            Assert.Equal(1f, nebula.fade);
            Assert.Same(nebula.renderTexture, nebula.infoBodyRenderer.material.mainTexture);

            // Reopened before it has faded out, the tomography fades in again.
            Run("key escape\nframes 30");
            Assert.InRange(nebula.fade, 0.01f, 0.99f);
            Run("tap Interface/TopBar(Clone)/InfoButton\nframes 200");
            Assert.Equal(1f, nebula.fade);

            Run("key escape\nframes 200");
            Assert.Equal(0f, nebula.fade);
            Assert.False(nebula.infoBody.activeSelf);
            Assert.False(nebula.tomographyCamera.gameObject.activeSelf);
        }

        // A link selects Cassiopeia: the program made a figure (StarGraph) for each constellation of
        // the database at start; Cassiopeia's is set from its stars and fully shown, the others are
        // faded out, and drawing them throws nothing.
        [Fact]
        public void LinkedConstellationShowsItsFigureAndFadesTheOthers() {
            StartApp();
            StringWriter log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try {
                Run("url solarwalk2://select/typeID=1&objectID=3\nframes 300");
            } finally {
                Console.SetOut(console);
            }
            Assert.Equal("Cassiopeia", SkyCore.selection.SelectedObject.name);
            foreach (SkyObject constellation in Objects.Instance.map[SkyObjectType.Constellation]) {
                StarGraph graph = GameObject.Find("Sky/Stars/" + constellation.name).GetComponent<StarGraph>();
                Assert.Equal(constellation.name == "Cassiopeia" ? 1f : 0f, graph.alpha);
            }
            Assert.Equal(5, GameObject.Find("Sky/Stars/Cassiopeia").GetComponent<StarGraph>().GetStars().Count);
            Assert.DoesNotContain("Exception", log.ToString());
        }
    }
}
