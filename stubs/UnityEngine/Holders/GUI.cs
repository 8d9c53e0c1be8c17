// Stand-in for UnityEngine.GUI (headless): immediate-mode GUI keeps what the last OnGUI pass drew (Drawn, for
// printing the screen); a button is pressed when the left mouse button is released over it. Rectangles are
// GUI pixels from the top-left corner.
using System.Collections.Generic;

namespace UnityEngine {
    public static class GUI {
        public static readonly List<KeyValuePair<Rect, string>> Drawn = new List<KeyValuePair<Rect, string>>();

        internal static void BeginFrame() {
            Drawn.Clear();
        }

        public static void Box(Rect position, string text) {
            Drawn.Add(new KeyValuePair<Rect, string>(position, text));
        }

        public static bool Button(Rect position, string text) {
            Drawn.Add(new KeyValuePair<Rect, string>(position, text));
            Vector3 mouse = Input.mousePosition;
            return Input.GetMouseButtonUp(0) && position.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
        }
    }
}
