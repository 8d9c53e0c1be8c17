// Stand-in for UnityEngine (headless): input state, set by the start before each EngineLoop.Frame().
//   Input.SetMouse(Vector3 position, bool left, bool right)  mouse position (pixels, origin bottom-left) and
//                                                            buttons 0 and 1 held
//   Input.SetTouches(params Touch[] touches)                 the touches of this frame, phase set by the caller
//                                                            (Began, Moved, Ended); Input.SetTouches() = none
//   Input.SetKey(KeyCode key, bool held)                     a key held or released (KeyCode.Escape = back key)
//   Input.SetAxis(string axisName, float value)              an axis ("Mouse ScrollWheel", "Horizontal", "Vertical");
//                                                            it keeps its value until set again
// GetMouseButtonUp and GetKeyUp compare with the state at the end of the previous frame.
using System.Collections.Generic;

namespace UnityEngine {
    public enum KeyCode {
        Return = 13,
        Escape = 27,
        Space = 32,
        C = 99,
        O = 111,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Menu = 319
    }

    public enum TouchPhase {
        Began = 0,
        Moved = 1,
        Ended = 3
    }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input {
        static bool[] buttons = new bool[3];
        static bool[] previousButtons = new bool[3];
        static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static HashSet<KeyCode> previousKeys = new HashSet<KeyCode>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }

        public static void SetMouse(Vector3 position, bool left, bool right) {
            mousePosition = position;
            buttons[0] = left;
            buttons[1] = right;
        }

        public static void SetTouches(params Touch[] current) {
            touches = current;
        }

        public static void SetKey(KeyCode key, bool held) {
            if (held) {
                keys.Add(key);
            } else {
                keys.Remove(key);
            }
        }

        public static void SetAxis(string axisName, float value) {
            axes[axisName] = value;
        }

        internal static void EndFrame() {
            buttons.CopyTo(previousButtons, 0);
            previousKeys = new HashSet<KeyCode>(keys);
        }

        public static int touchCount {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index) {
            return touches[index];
        }

        public static bool GetMouseButton(int button) {
            return buttons[button];
        }

        public static bool GetMouseButtonUp(int button) {
            return !buttons[button] && previousButtons[button];
        }

        public static bool GetKeyUp(KeyCode key) {
            return !keys.Contains(key) && previousKeys.Contains(key);
        }

        public static float GetAxis(string axisName) {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static float GetAxisRaw(string axisName) {
            return GetAxis(axisName);
        }
    }
}
