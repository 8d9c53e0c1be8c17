// Stand-in for UnityEngine (headless): screen size and dpi, set by the start.
namespace UnityEngine {
    public static class Screen {
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
        public static float dpi { get; set; } = 160f;

        public static void SetResolution(int width, int height, bool fullscreen) {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
