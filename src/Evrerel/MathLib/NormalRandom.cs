/*
 * Draws Gaussian samples from a seeded System.Random, so a given seed always replays the same
 * sequence.
 */
using System;

namespace Evrerel.MathLib {
    /// <summary>
    /// Normally distributed numbers with mean 0 (Box-Muller).
    /// </summary>
    public class NormalRandom {
        Random random;

        public NormalRandom(int seed) {
            random = new Random(seed);
        }

        public double Next(double sigma) {
            // One minus NextDouble lies in (0, 1], so Log never gets zero.
            double u1 = 1.0 - random.NextDouble();
            double u2 = random.NextDouble();
            return sigma * Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
        }
    }
}
