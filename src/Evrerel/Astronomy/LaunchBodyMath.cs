using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy {
    /// <summary>
    /// Ascent from a site on the turning parent to the state of the next leg (or, without one,
    /// to a low circular orbit): a Hermite leg that leaves the ground vertically.
    /// lonLatAlt = (longitude, latitude in degrees, distance from the centre in world units);
    /// inclination (degrees, 0 = due east) sets the launch azimuth when no next leg is given.
    /// </summary>
    public class LaunchBodyMath : TwoPointSplineBodyMath {
        // Gravitational parameters (km^3/s^2).
        const double EarthGM = 398600.4418;
        const double MoonGM = 4902.800;

        Vector3D lonLatAlt;
        double inclination;
        IBodyMath surfaceStart;
        IBodyMath axisTarget;
        Vector3D launchUp;
        bool directed;

        public LaunchBodyMath(IBodyMath parent, IBodyMath next, double startJD, double finishJD, Vector3D lonLatAlt, double inclination = 0)
            : base(parent, startJD, finishJD) {
            this.toBody = next;
            this.lonLatAlt = lonLatAlt;
            this.inclination = inclination;
        }

        public LaunchBodyMath(IBodyMath parent, IBodyMath surfaceStart, IBodyMath next, double startJD, double finishJD)
            : base(parent, startJD, finishJD) {
            this.surfaceStart = surfaceStart;
            this.toBody = next;
        }

        public LaunchBodyMath(IBodyMath parent, Vector3D lonLatAlt, Vector3D launchUp, Vector3D up, double startJD, double finishJD)
            : base(parent, startJD, finishJD) {
            this.lonLatAlt = lonLatAlt;
            this.launchUp = launchUp;
            directed = true;
        }

        /// <summary>
        /// Aims the ascent along the motion of target.
        /// </summary>
        public void SetAxisCorrection(IBodyMath target) {
            axisTarget = target;
        }

        /// <summary>
        /// Body-fixed to world rotation of body at jd (surface points: q * LonLatDegToDecart).
        /// </summary>
        public static QuaternionD LocalRotation(IBodyMath body, double jd) {
            return BodyRotation(body, jd);
        }

        Vector3D SitePosition(double jd) {
            if (surfaceStart != null)
                return surfaceStart.GetPosition(jd);
            return LocalRotation(parent, jd) * MathEx.LonLatDegToDecart(lonLatAlt.x, lonLatAlt.y) * lonLatAlt.z;
        }

        protected override void Prepare() {
            double T = jd1 - jd0;
            p0 = SitePosition(jd0);
            double r0 = p0.magnitude;
            Vector3D up = p0.normalized;
            if (toBody != null) {
                SetStartXS(parent, toBody, jd1, out p1, out v1);
            } else if (directed) {
                double speed = 11.0 * 86400 / AstroConstants.EarthRadiusKM;
                v1 = launchUp.normalized * speed;
                p1 = p0 + (up + launchUp.normalized) * (0.5 * speed * T);
            } else {
                double gm = r0 > 0.5 ? EarthGM : MoonGM;
                double r1 = r0 + 200.0 / AstroConstants.EarthRadiusKM;
                double speed = Math.Sqrt(gm / (r1 * AstroConstants.EarthRadiusKM)) * 86400 / AstroConstants.EarthRadiusKM;
                Vector3D heading = Heading(up);
                // Half of the arc an orbit would cover in the ascent time.
                double arc = 0.5 * speed * T / r1;
                p1 = (up * Math.Cos(arc) + heading * Math.Sin(arc)) * r1;
                v1 = (heading * Math.Cos(arc) - up * Math.Sin(arc)) * speed;
            }
            double climb = (p1.magnitude - r0) / Math.Max(T, 1e-9);
            v0 = up * (1.5 * Math.Max(climb, 0)) + (SitePosition(jd0 + 1e-3) - p0) / 1e-3;
        }

        /// <summary>
        /// Launch direction: along the target's motion when one is set, else the azimuth that
        /// gives the inclination (east for 0 or for sites above it).
        /// </summary>
        Vector3D Heading(Vector3D up) {
            if (axisTarget != null) {
                Vector3D tp, tv;
                SetStartXS(parent, axisTarget, jd1, out tp, out tv);
                Vector3D h = tv - up * Vector3D.Dot(tv, up);
                if (h.magnitude > 0)
                    return h.normalized;
            }
            Vector3D pole = LocalRotation(parent, jd0) * Vector3D.up;
            Vector3D east = SitePosition(jd0 + 1e-3) - SitePosition(jd0);
            east = (east - up * Vector3D.Dot(east, up));
            if (east.magnitude == 0)
                return (pole - up * Vector3D.Dot(pole, up)).normalized;
            east = east.normalized;
            Vector3D north = (pole - up * Vector3D.Dot(pole, up)).normalized;
            double cosLat = Math.Sqrt(Math.Max(0, 1 - Vector3D.Dot(pole, up) * Vector3D.Dot(pole, up)));
            double sinAz = cosLat > 0 ? MathEx.clamp(Math.Cos(inclination * MathEx.deg2rad) / cosLat, -1, 1) : 1;
            if (inclination == 0)
                sinAz = 1;
            double cosAz = Math.Sqrt(1 - sinAz * sinAz);
            return (north * cosAz + east * sinAz).normalized;
        }
    }

    /// <summary>
    /// Descent onto the turning parent: from a leg's state (or from a direction) down to a surface
    /// point given by lonLatAlt or by a surface body.
    /// </summary>
    public class LandingBodyMath : TwoPointSplineBodyMath {
        Vector3D lonLatAlt;
        IBodyMath surfaceTarget;
        Vector3D entryDirection;
        bool fromDirection;

        public LandingBodyMath(IBodyMath parent, IBodyMath fromOrbit, IBodyMath surfaceTarget, double jd0, double jd1)
            : base(parent, jd0, jd1) {
            this.fromBody = fromOrbit;
            this.surfaceTarget = surfaceTarget;
        }

        public LandingBodyMath(IBodyMath parent, IBodyMath fromOrbit, Vector3D lonLatAlt, double jd0, double jd1)
            : base(parent, jd0, jd1) {
            this.fromBody = fromOrbit;
            this.lonLatAlt = lonLatAlt;
        }

        public LandingBodyMath(IBodyMath parent, Vector3D lonLatAlt, Vector3D entryDirection, double jd0, double jd1)
            : base(parent, jd0, jd1) {
            this.lonLatAlt = lonLatAlt;
            this.entryDirection = entryDirection;
            fromDirection = true;
        }

        Vector3D Site(double jd) {
            if (surfaceTarget != null)
                return surfaceTarget.GetPosition(jd);
            return LaunchBodyMath.LocalRotation(parent, jd) * MathEx.LonLatDegToDecart(lonLatAlt.x, lonLatAlt.y) * lonLatAlt.z;
        }

        protected override void Prepare() {
            double T = jd1 - jd0;
            p1 = Site(jd1);
            v1 = (Site(jd1) - Site(jd1 - 1e-3)) / 1e-3;
            if (fromDirection) {
                // Enters from entryDirection at a tenth of the site's distance above it.
                Vector3D dir = entryDirection.normalized;
                double h = 0.1 * p1.magnitude;
                p0 = Site(jd0) + dir * h;
                v0 = -dir * (2 * h / Math.Max(T, 1e-9));
            } else {
                SetFinishXS(parent, fromBody, jd0, out p0, out v0);
            }
        }
    }
}
