using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy {
    /// <summary>
    /// A chain of osculating ellipses, oldest first: each one holds from halfway after the
    /// previous epoch to halfway before the next. The element file has one ellipse a line:
    /// epoch (JD), pericentre (km), eccentricity, inclination, ascending node, argument of
    /// pericentre, mean anomaly (degrees), period (days), on the J2000 ecliptic.
    /// </summary>
    public class MultiEllipseBodyMath : BodyMath {
        List<EllipticalOrbit> orbits;

        public MultiEllipseBodyMath(string path) : base(null, null, EclipticFrame) {
            orbits = new List<EllipticalOrbit>();
            foreach (double[] r in MissionOrbitData.Read(path))
                orbits.Add(new EllipticalOrbit(r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[0], false));
            Init();
        }

        public MultiEllipseBodyMath(List<EllipticalOrbit> orbits, RotationModel rotationModel, ReferenceFrame frame, IBodyMath parent)
            : base(null, rotationModel, frame) {
            this.orbits = orbits;
            Init();
        }

        void Init() {
            orbit = orbits.Count > 0 ? orbits[0] : null;
        }

        public double FirstJD {
            get { return orbits.Count > 0 ? orbits[0].epoch : 0; }
        }

        public double LastJD {
            get { return orbits.Count > 0 ? orbits[orbits.Count - 1].epoch : 0; }
        }

        public EllipticalOrbit FirstOrbit {
            get { return orbits.Count > 0 ? orbits[0] : null; }
        }

        public double MaxEccentricity {
            get {
                double e = 0;
                foreach (EllipticalOrbit o in orbits)
                    e = Math.Max(e, o.eccentricity);
                return e;
            }
        }

        EllipticalOrbit OrbitAt(double jd) {
            int i = 0;
            while (i + 1 < orbits.Count && jd >= (orbits[i].epoch + orbits[i + 1].epoch) / 2)
                i++;
            return orbits[i];
        }

        public override Vector3D GetPosition(double jd) {
            if (orbits.Count == 0)
                return Vector3D.zero;
            return orbitFrame.Orientation(jd) * (OrbitAt(jd).PositionAtTime(jd) * AstroConstants.kAU);
        }

        public override double OrbitPeriod(double jd) {
            return orbits.Count > 0 ? OrbitAt(jd).Period : 0;
        }

        public override double OrbitSize(double jd) {
            return orbits.Count > 0 ? OrbitAt(jd).BoundingRadius * AstroConstants.kAU : 0;
        }
    }
}
