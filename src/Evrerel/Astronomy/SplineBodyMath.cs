using System;
using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    /// <summary>
    /// Tabulated trajectory of a mission leg, relative to its parent, interpolated by cubic
    /// Hermite segments. The table file has one sample a line: JD, then x y z in km on the
    /// J2000 ecliptic axes (x to the equinox, z to the ecliptic north pole); tangents come from
    /// the neighbouring samples. Corrections bend the start or the end of the leg onto another
    /// body's path.
    /// </summary>
    public class SplineBodyMath : BaseBodyMath {
        Vector3D[] p, q;
        double[] t;

        IBodyMath finishTarget, startTarget;
        Vector3D finishPoint;
        bool finishToPoint;
        double finishJD, finishDuration, startJD, startDuration;
        Vector3D finishOffset, startOffset;
        bool finishReady, startReady;

        public SplineBodyMath(string path) {
            List<double[]> rows = MissionOrbitData.Read(path);
            int n = rows.Count;
            p = new Vector3D[n];
            q = new Vector3D[n];
            t = new double[n];
            for (int i = 0; i < n; i++) {
                double[] r = rows[i];
                t[i] = r[0];
                p[i] = new Vector3D(-r[1], r[3], -r[2]) * AstroConstants.kAU;
            }
            for (int i = 0; i < n; i++) {
                int a = Math.Max(i - 1, 0), b = Math.Min(i + 1, n - 1);
                q[i] = b > a ? (p[b] - p[a]) / (t[b] - t[a]) : Vector3D.zero;
            }
            SetRange();
        }

        /// <summary>
        /// Multi-knot Hermite spline: positions p, tangents q (world units per day), times t.
        /// </summary>
        public SplineBodyMath(Vector3D[] p, Vector3D[] q, double[] t) {
            this.p = p;
            this.q = q;
            this.t = t;
            SetRange();
        }

        void SetRange() {
            if (t.Length > 0) {
                MinValidDate = t[0];
                MaxValidDate = t[t.Length - 1];
            }
        }

        public double FirstJD {
            get { return t.Length > 0 ? t[0] : 0; }
        }

        public double LastJD {
            get { return t.Length > 0 ? t[t.Length - 1] : 0; }
        }

        Vector3D Raw(double jd) {
            int n = t.Length;
            if (n == 0)
                return Vector3D.zero;
            if (n == 1 || jd <= t[0])
                return p[0];
            if (jd >= t[n - 1])
                // Past the table the craft coasts on with its last velocity.
                return p[n - 1] + q[n - 1] * (jd - t[n - 1]);
            int lo = 0, hi = n - 1;
            while (hi - lo > 1) {
                int mid = (lo + hi) / 2;
                if (t[mid] <= jd) lo = mid; else hi = mid;
            }
            double T = t[hi] - t[lo];
            return Hermite(p[lo], q[lo], p[hi], q[hi], T, (jd - t[lo]) / T);
        }

        /// <summary>
        /// Bends the last duration days so that at jd the leg meets target (whatever its parent).
        /// </summary>
        public void FinishCorrection(IBodyMath target, double jd, double duration) {
            finishTarget = target;
            finishToPoint = false;
            finishJD = jd;
            finishDuration = duration;
            finishReady = false;
        }

        /// <summary>
        /// As above, towards a fixed point in the common (heliocentric) frame.
        /// </summary>
        public void FinishCorrection(Vector3D absolutePosition, double jd, double duration) {
            finishPoint = absolutePosition;
            finishToPoint = true;
            finishTarget = null;
            finishJD = jd;
            finishDuration = duration;
            finishReady = false;
        }

        public void StartCorrection(IBodyMath target, double jd, double duration) {
            startTarget = target;
            startJD = jd;
            startDuration = duration;
            startReady = false;
        }

        Vector3D ParentPosition(double jd) {
            return Cache != null ? Cache.ParentPosition(jd) : Vector3D.zero;
        }

        Vector3D TargetPosition(IBodyMath target, double jd) {
            if (target.Cache != null)
                return target.Cache.GetRealPositionFromCache(jd) - ParentPosition(jd);
            return target.GetPosition(jd);
        }

        public override Vector3D GetPosition(double jd) {
            Vector3D pos = Raw(jd);
            if (finishTarget != null || finishToPoint) {
                if (!finishReady) {
                    finishReady = true;
                    Vector3D goal = finishToPoint ? finishPoint - ParentPosition(finishJD) : TargetPosition(finishTarget, finishJD);
                    finishOffset = goal - Raw(finishJD);
                }
                pos += finishOffset * SmoothStep((jd - (finishJD - finishDuration)) / finishDuration);
            }
            if (startTarget != null) {
                if (!startReady) {
                    startReady = true;
                    startOffset = TargetPosition(startTarget, startJD) - Raw(startJD);
                }
                pos += startOffset * (1 - SmoothStep((jd - startJD) / startDuration));
            }
            return pos;
        }

        public override double OrbitPeriod(double jd) {
            return Math.Max(LastJD - FirstJD, 1e-3);
        }
    }
}
