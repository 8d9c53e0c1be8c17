// Stand-in for UnityEngine.GUI (headless): immediate-mode GUI draws nothing and no button is ever pressed.
namespace UnityEngine {
    public static class GUI {
        public static void Box(Rect position, string text) {
        }

        public static bool Button(Rect position, string text) {
            return false;
        }
    }
}
