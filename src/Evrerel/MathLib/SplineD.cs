using System;
using System.Collections.Generic;

namespace Evrerel.MathLib {
    /// <summary>
    /// Cached cubic interpolation of a function of time (an orbit position by Julian date). The
    /// exact function CalcVal is sampled on a grid of Step days and interpolated with
    /// Catmull-Rom segments, which pass through the samples. For an irregular function a
    /// segment is halved while its midpoint misses the exact value by more than epsilon times
    /// the segment's chord. Samples are cached up to the hash limit; with a limit below 4, or
    /// no usable step, CalcVal is called directly.
    /// </summary>
    public class SplineD {
        const int MaxHalvings = 16;

        public Func<double, Vector3D> CalcVal;
        public bool Regular;
        public double Step;

        double epsilon = 0.001;
        int hashLimit = 1000;
        Dictionary<double, Vector3D> samples = new Dictionary<double, Vector3D>();

        public void SetEpsilon(double value) {
            epsilon = value;
        }

        public void SetHashLimit(int value) {
            hashLimit = value;
            samples.Clear();
        }

        public Vector3D GetValue(double t) {
            if (!(Step > 0) || double.IsInfinity(Step) || hashLimit < 4)
                return CalcVal(t);
            double h = Step;
            double a = Math.Floor(t / h) * h;
            if (!Regular) {
                for (int i = 0; i < MaxHalvings && !Fits(a, h); i++) {
                    h /= 2;
                    if (t >= a + h)
                        a += h;
                }
            }
            return Interpolate(a, h, (t - a) / h);
        }

        bool Fits(double a, double h) {
            Vector3D exact = Sample(a + h / 2);
            Vector3D approx = Interpolate(a, h, 0.5);
            double chord = (Sample(a + h) - Sample(a)).magnitude;
            return (exact - approx).magnitude <= epsilon * chord + 1e-12 * exact.magnitude;
        }

        Vector3D Interpolate(double a, double h, double u) {
            Vector3D p0 = Sample(a - h);
            Vector3D p1 = Sample(a);
            Vector3D p2 = Sample(a + h);
            Vector3D p3 = Sample(a + 2 * h);
            double u2 = u * u;
            double u3 = u2 * u;
            return 0.5 * ((2 * p1) + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * u2 + (3 * p1 - p0 - 3 * p2 + p3) * u3);
        }

        Vector3D Sample(double t) {
            Vector3D v;
            if (samples.TryGetValue(t, out v))
                return v;
            if (samples.Count >= hashLimit)
                samples.Clear();
            v = CalcVal(t);
            samples[t] = v;
            return v;
        }
    }
}
