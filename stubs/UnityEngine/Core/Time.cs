// Stand-in for UnityEngine (headless): game time, advanced by EngineLoop.Frame with a fixed step.
// realtimeSinceStartup follows the same simulated clock, so runs are repeatable.
namespace UnityEngine {
    public static class Time {
        public static float deltaTime { get; private set; }
        static double clock;

        public static float time {
            get { return (float)clock; }
        }
        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup {
            get { return time; }
        }

        public static float timeSinceLevelLoad {
            get { return time; }
        }

        internal static void Advance(float step) {
            frameCount++;
            deltaTime = step;
            clock += step;
        }
    }
}
