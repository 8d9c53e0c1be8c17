/*
 * Drives the interface code headlessly. Controls are built as GameObjects with components, laid
 * out by calling Layout on a root control, and poked with synthetic mouse input, where each
 * Input.SetMouse is followed by MouseManager.Update so the manager sees that state as a frame. The
 * tests check that a tap reaches a button only inside its bounds, that anchors place a control
 * correctly on two screen sizes, that a list builds rows from its text and scrolls them when
 * dragged, and that a panel opened through PanelManager runs its callbacks in order as
 * EngineLoop.Frame steps frames. Screen size, mouse state and Resources.root are static, so tests
 * put back what they change.
 */
using System.Collections.Generic;
using System.IO;
using Evrerel.Interface;
using Evrerel.SolarWalk;
using UnityEngine;
using Xunit;

namespace App.Tests {
    // A panel that writes down its lifecycle.
    public class InterfaceTestPanel : Panel {
        /// <summary>
        /// Callback names in the order they were called, which the lifecycle test compares against.
        /// </summary>
        public List<string> log = new List<string>();
        public override void WillOpen() { log.Add("WillOpen"); }
        public override void DidOpen() { log.Add("DidOpen"); }
        public override void WillClose() { log.Add("WillClose"); }
        public override void DidClose() { log.Add("DidClose"); }
    }

    public class InterfaceTests {
        /// <summary>
        /// Creates a child GameObject under parent with a T component, a design size, and an Anchor
        /// array holding the horizontal anchor first and the vertical one second.
        /// </summary>
        static T Add<T>(Transform parent, string name, float w, float h, Control.anchor x, Control.anchor y) where T : Control {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            T c = go.AddComponent<T>();
            c.DesignSize = new Vector2(w, h);
            c.Anchor = new Control.anchor[] { x, y };
            return c;
        }

        static Control Root(string name) {
            Control root = new GameObject(name).AddComponent<Control>();
            // Anchored BOTH_SIDE in both directions, so the root spans the whole screen. The
            // expected positions in the anchor test depend on this.
            root.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
            return root;
        }

        // The speed control of the first commit, built as its prefab would be, on the right edge.
        static SpeedControl Speed(Control root) {
            GameObject go = new GameObject("SpeedControl");
            // The object stays inactive while its component and children are wired, and becomes
            // active only once every field is set.
            go.SetActive(false);
            go.transform.parent = root.transform;
            SpeedControl s = go.AddComponent<SpeedControl>();
            s.DesignSize = new Vector2(60, 300);
            s.Anchor = new Control.anchor[] { Control.anchor.MAX_SIDE, Control.anchor.CENTER };
            // An 8-unit border on the max side. It keeps the control 8 units in from the right
            // edge, which the anchor test subtracts.
            s.BorderMax.x = 8;
            // Short aliases for the anchors used below.
            Control.anchor C = Control.anchor.CENTER, MIN = Control.anchor.MIN_SIDE, MAX = Control.anchor.MAX_SIDE, BOTH = Control.anchor.BOTH_SIDE;
            s.upperButton = Add<Button>(go.transform, "Upper", 60, 60, C, MAX);
            s.lowerButton = Add<Button>(go.transform, "Lower", 60, 60, C, MIN);
            s.pauseButton = Add<Button>(go.transform, "Pause", 60, 60, C, MIN);
            s.upperButtonIcon = Add<Control>(s.upperButton.transform, "Icon", 20, 20, C, C);
            s.lowerButtonIcon = Add<Control>(s.lowerButton.transform, "Icon", 20, 20, C, C);
            s.pauseButtonIcon = Add<Control>(s.pauseButton.transform, "Icon", 20, 20, C, C);
            s.upperTrack = Add<Control>(go.transform, "UpperTrack", 8, 0, C, BOTH);
            s.lowerTrack = Add<Control>(go.transform, "LowerTrack", 8, 0, C, BOTH);
            s.playIcon = Add<Control>(go.transform, "Play", 20, 20, C, MIN);
            s.normal = Add<Control>(go.transform, "Normal", 30, 30, C, MIN);
            s.pressed = Add<Control>(go.transform, "Pressed", 30, 30, C, MIN);
            go.SetActive(true);
            return s;
        }

        static Vector2 Centre(Control c) {
            // get_position is measured from the screen centre, so half the screen size is added to
            // get pixel coordinates. For example, the speed control at (474, 0) on a 1024×768
            // screen maps to (986, 384).
            return new Vector2(Screen.width, Screen.height) / 2 + c.get_position();
        }

        static void Tap(Vector2 p) {
            // A press followed by a release at the same point, each with its own Update, so the
            // manager sees a down frame and then an up frame.
            Input.SetMouse(p, true, false);
            MouseManager.Update();
            Input.SetMouse(p, false, false);
            MouseManager.Update();
        }

        [Fact]
        public void TapAtButtonCentreReachesHandlerAndTapBesideDoesNot() {
            Control root = Root("TapRoot");
            SpeedControl speed = Speed(root);
            int changes = 0;
            // Counts OnChanged calls and ignores their arguments.
            speed.OnChanged = (who, progress, final) => changes++;
            // Positions are only valid after Layout, and Centre reads them.
            root.Layout();

            Vector2 pause = Centre(speed.pauseButton);
            // 200 units left of the pause button lies outside both the 60-wide button and the
            // 60-wide speed control.
            Tap(pause + new Vector2(-200, 0));
            Assert.Equal(0, changes);

            Tap(pause);
            Assert.Equal(1, changes);
            // A tap on pause sets Progress to SliderZero, compared to three decimals.
            Assert.Equal(speed.SliderZero, speed.Progress, 3);
            // Removes the whole hierarchy so these controls do not stay around for later tests.
            Object.DestroyImmediate(root.gameObject);
        }

        [Fact]
        public void AnchoredControlLandsAtItsAnchorOnTwoScreenSizes() {
            // The static screen size is saved here and restored after the loop.
            int w = Screen.width, h = Screen.height;
            Control root = Root("AnchorRoot");
            SpeedControl speed = Speed(root);
            // For 1024×768 the expected x is 512 − 8 − 30 = 474. For 480×800 it is 240 − 8 − 30 =
            // 202.
            foreach (int[] s in new[] { new[] { 1024, 768 }, new[] { 480, 800 } }) {
                Screen.width = s[0];
                Screen.height = s[1];
                root.Layout();
                // Right edge less the border and half the width; centred vertically.
                Assert.Equal(new Vector2(s[0] / 2f - 8 - 30, 0), speed.get_position());
                // The size stays at the 60 × 300 design size on both screens, so the anchors move
                // the control without scaling it.
                Assert.Equal(new Vector2(60, 300), speed.size);
                // The lower button sits on the bottom edge of the control.
                Assert.Equal(-150 + 30, speed.lowerButton.get_position().y, 3);
            }
            Screen.width = w;
            Screen.height = h;
            Object.DestroyImmediate(root.gameObject);
        }

        [Fact]
        public void ListCreatesRowsFromItsDataAndScrollsThemWithADrag() {
            Control root = Root("ListRoot");
            // Stretched in both directions, so the list fills the root.
            TextList list = Add<TextList>(root.transform, "TextList", 0, 0, Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE);
            List<string> lines = new List<string>();
            for (int i = 0; i < 100; i++)
                lines.Add("Line " + i);
            // One row per line, giving 100 rows.
            list.Text = string.Join("\n", lines);
            root.Layout();
            // Only rows in view get an item. Row 0 has one, and row 60, 1200 units down, has none.
            Assert.NotNull(list.GetItem(0, 0));
            Assert.Null(list.GetItem(0, 60));
            Assert.Equal("Line 0", ((SpriteText)list.GetItem(0, 0)).Text);

            // Drag up 400 pixels: rows are 20 units high, so 20 rows leave at the top.
            Vector2 p = Centre(list);
            Input.SetMouse(p, true, false);
            MouseManager.Update();
            // The mouse stays pressed while moving up in four steps of 100. Update and Layout run
            // after each step, as they would in a frame.
            for (int i = 1; i <= 4; i++) {
                Input.SetMouse(p + new Vector2(0, 100 * i), true, false);
                MouseManager.Update();
                root.Layout();
            }
            // The drag was taken as a scroll of the list.
            Assert.Same(list, MouseManager.ScrolledControl);
            Assert.Equal(400, list.ScrollPosition, 3);
            // Row 0 has scrolled out of view, so it no longer has an item.
            Assert.Null(list.GetItem(0, 0));
            Assert.Equal(20, list.FirstVisibleItem.Value);
            Assert.Equal("Line 20", ((SpriteText)list.GetItem(0, 20)).Text);
            // Releases the mouse so later tests start with the button up.
            Input.SetMouse(p, false, false);
            MouseManager.Update();
            Object.DestroyImmediate(root.gameObject);
        }

        [Fact]
        public void OpeningAndClosingAPanelRunsItsLifecycleInOrder() {
            // Resources.root is static, and the finally block restores it.
            string saved = Resources.root;
            // A GUID in the folder name keeps repeated or parallel runs from sharing a folder.
            string dir = Path.Combine(Path.GetTempPath(), "interface-tests-" + System.Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(dir, "Prefabs/Interface/Test"));
            // The prefab file sits where the registered path Test/TestPanel resolves, under
            // Prefabs/Interface, and it names its component type as InterfaceTestPanel.
            File.WriteAllText(Path.Combine(dir, "Prefabs/Interface/Test/TestPanel.prefab.json"),
                "{ \"name\": \"TestPanel\", \"components\": [ { \"type\": \"InterfaceTestPanel\" } ] }");
            Resources.root = dir;
            try {
                PanelManager manager = new GameObject("TestPanelManager").AddComponent<PanelManager>();
                manager.RegisterPanel<InterfaceTestPanel>("Test/TestPanel");
                List<string> closed = new List<string>();
                // Records the name of each panel that finishes closing.
                manager.OnPanelDidClose += p => closed.Add(p.name);

                // Open calls WillOpen at once. DidOpen waits for the opening animation, which is
                // why IsAnyAnimating is true here.
                InterfaceTestPanel panel = manager.Open<InterfaceTestPanel>();
                Assert.Equal(new[] { "WillOpen" }, panel.log);
                Assert.True(manager.IsAnyAnimating);
                // Thirty frames let the opening animation finish, as the assertions that follow
                // require.
                for (int i = 0; i < 30; i++)
                    EngineLoop.Frame();
                Assert.Equal(new[] { "WillOpen", "DidOpen" }, panel.log);
                Assert.True(panel.IsOpened && manager.IsOpen<InterfaceTestPanel>());
                // An opened panel fills the screen.
                Assert.Equal(new Vector2(Screen.width, Screen.height), panel.size);

                // Closing mirrors opening: WillClose comes at once, and DidClose follows only
                // after further frames.
                panel.Close();
                for (int i = 0; i < 30; i++)
                    EngineLoop.Frame();
                Assert.Equal(new[] { "WillOpen", "DidOpen", "WillClose", "DidClose" }, panel.log);
                // After closing, nothing is open and the panel's GameObject is inactive.
                Assert.False(manager.IsAnyOpened || panel.gameObject.activeSelf);
                Assert.Equal(new[] { "InterfaceTestPanel" }, closed);
                Object.DestroyImmediate(manager.gameObject);
            } finally {
                Resources.root = saved;
                // The temporary folder is deleted recursively, and Resources.root is restored
                // before it.
                Directory.Delete(dir, true);
            }
        }
    }
}
