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
    // Job 16, deep-sky objects. Nothing in the first commit makes their game objects or lists them for
    // tap, caption or search; a link or push by type and id reaches them through the sky model.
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

        // The Orion nebula's game object, made as a scene object with blank art under the sky's Gala
        // layer: in info mode it loads its tomography model, renders it and shows it over the flat
        // image; out of info mode it fades the tomography out and tears it down.
        [Fact]
        public void NebulaShowsItsTomographyInInfoMode() {
            StartApp();
            DeepSpaceObject m42 = (DeepSpaceObject)Objects.Instance.map[SkyObjectType.DSO].First(o => o.id == 42);
            GameObject go = new GameObject("M42");
            go.SetActive(false);
            go.transform.parent = GameObject.Find("Sky/Gala").transform;
            TomographyGameObject nebula = go.AddComponent<TomographyGameObject>();
            nebula.dso = m42;
            Body(go);
            nebula.point = Body(Child(go, "Point"));
            GameObject camera = Child(go, "TomographyCamera");
            camera.SetActive(false);
            camera.AddComponent<Camera>();
            nebula.tomographyCamera = camera.AddComponent<TomographyCamera>();
            nebula.infoBody = Body(Child(go, "InfoBody"));
            nebula.infoBody.SetActive(false);
            nebula.infoBodyRenderer = nebula.infoBody.GetComponent<Renderer>();
            go.SetActive(true);
            Run("frames 30");
            Assert.Equal(((Vector3)m42.position).normalized, go.transform.localPosition);
            Assert.False(camera.activeSelf);

            InfoState.isInfoMode = true;
            try {
                Run("frames 200");
                Assert.True(nebula.tomographyCamera.isReady);
                Assert.True(nebula.infoBody.activeSelf);
                Assert.Equal(1f, nebula.fade);
                Assert.Same(nebula.renderTexture, nebula.infoBodyRenderer.material.mainTexture);
            } finally {
                InfoState.isInfoMode = false;
            }
            Run("frames 200");
            Assert.Equal(0f, nebula.fade);
            Assert.False(nebula.infoBody.activeSelf);
            Assert.False(camera.activeSelf);
        }

        static GameObject Child(GameObject parent, string name) {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        // A mesh with a blank material, as a 3D-art prefab holds it.
        static GameObject Body(GameObject go) {
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("DSO"));
            return go;
        }
    }
}
