// Stand-in for UnityEngine (headless): Random
using System;

namespace UnityEngine {
    public static class Random {
        static System.Random random = new System.Random();

        public static void InitState(int seed) {
            random = new System.Random(seed);
        }

        // [0, 1]
        public static float value { get { return (float)random.NextDouble(); } }

        // Both ends inclusive.
        public static float Range(float min, float max) {
            return min + (max - min) * value;
        }

        // max is exclusive (unless min == max); with min > max the result is in (max, min].
        public static int Range(int min, int max) {
            if (min < max)
                return min + random.Next(max - min);
            if (min > max)
                return min - random.Next(min - max);
            return min;
        }

        // Uniformly distributed rotation.
        public static Quaternion rotationUniform {
            get {
                double u1 = random.NextDouble(), u2 = random.NextDouble() * 2 * Math.PI, u3 = random.NextDouble() * 2 * Math.PI;
                double s1 = Math.Sqrt(1 - u1), s2 = Math.Sqrt(u1);
                return new Quaternion((float)(s1 * Math.Sin(u2)), (float)(s1 * Math.Cos(u2)),
                                      (float)(s2 * Math.Sin(u3)), (float)(s2 * Math.Cos(u3)));
            }
        }
    }
}
