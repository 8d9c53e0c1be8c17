/*
 * One orbit segment of a solar body: its body math, the parent it orbits and the Julian-day range
 * it covers. Its OrbitCache gets GetRealParentPosition as a callback, so positions are taken
 * relative to the parent's own orbit at that day, recursively up to a parentless body at the
 * origin.
 */
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky {
    public class SolarOrbit {
        public enum OrbitType { Orbiting, Stationary, Passing }

        public OrbitType orbitType;
        public bool regularOrbit;
        public IBodyMath bodyMath;
        public OrbitCache orbit;
        public BaseSolarObject parent;
        public string name;

        /// <summary>
        /// These defaults cover all time, so IsInside is true for any finite JD until a range is
        /// set.
        /// </summary>
        public double startJD = double.NegativeInfinity;
        public double finishJD = double.PositiveInfinity;

        public SolarOrbit(string name, BaseSolarObject parent, 
			IBodyMath bodyMath, 
            bool regularOrbit, 
            double accuracy = 1) : this(name, parent, OrbitType.Orbiting, bodyMath, regularOrbit, accuracy) {
        }

        public SolarOrbit(string name, 
            BaseSolarObject parent, 
            OrbitType orbitType, 
            IBodyMath bodyMath, 
            bool regularOrbit, 
            double accuracy = 1) {

            this.name = name;
            this.parent = parent;

            // parent is already assigned here, so any callback from the cache sees it.
            this.orbit = new OrbitCache(
                name, bodyMath, GetRealParentPosition, regularOrbit, accuracy
            );

            this.bodyMath = bodyMath;
            // Links the body math back to this cache. Body math passed to two SolarOrbits ends up
            // linked to the later one.
            this.bodyMath.Cache = this.orbit;

            this.orbitType = orbitType;
            this.regularOrbit = regularOrbit;
        }

        public SolarOrbit(string name, BaseSolarObject parent, OrbitType orbitType, IBodyMath bodyMath) : this(name, parent, orbitType, bodyMath, false) {
        }

        /// <summary>
        /// Shares the other orbit's cache and body math rather than copying them, and leaves
        /// startJD and finishJD at their unbounded defaults.
        /// </summary>
        public SolarOrbit(string name, SolarOrbit other) {
            this.name = name;
            this.parent = other.parent;
            this.orbit = other.orbit;
            this.bodyMath = other.bodyMath;
            this.orbitType = other.orbitType;
            this.regularOrbit = other.regularOrbit;
        }

        public string LogString {
            get {
                string str = string.Empty;
                str += bodyMath
                    + "("
                    + (parent != null ? parent.Name : "null")
                    + "), type = "
                    + orbitType;
                return str;
            }
        }

        /// <summary>
        /// Returns the origin for a parentless orbit. Otherwise it asks the parent for its orbit at
        /// jd and reads the cached position, which may in turn climb to the parent's own parent.
        /// </summary>
        public Vector3D GetRealParentPosition(double jd) {
            if (parent == null) {
                return Vector3D.zero;
            }
            return parent.OrbitByJD(jd).orbit.GetRealPositionFromCache(jd);
        }

        public bool IsInside(double JD) {
            // The range is half-open, so a JD equal to finishJD is outside it.
            return startJD <= JD && JD < finishJD;
        }

        /// <summary>
        /// Returns null when the body math has no rotation. Otherwise the spin is multiplied with
        /// the axis orientation, and the product is conjugated and passed through
        /// QuaternionD.Rh2Lh2.
        /// </summary>
        public QuaternionD? GetSelfRotation(double JD) {
            if (bodyMath.HasRotation()) {
                var axisOrientation = bodyMath.GetEquatorOrientation(JD);
                var spinOrientation = bodyMath.GetSpin(JD);
                return QuaternionD.Rh2Lh2(QuaternionD.Conjugate(spinOrientation * axisOrientation));
            }

            return null;
        }
    }
}
