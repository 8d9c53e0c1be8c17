/*
 * Builds the orbit chain for a lunar flight from three data files named after obj.name: Earth
 * ellipses, a trajectory spline around the Earth, and lunar ellipses. A launch leg ends on a start
 * ellipse whose mean anomaly begins shifted by epochAngle and eases back to the first recorded
 * Earth ellipse. The spline's end is corrected against the lunar ellipses, so those must be loaded
 * before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class ArtemisOrbitBuilder : OrbitBuilder
    {
        public ArtemisOrbitBuilder() { }

        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            BaseSolarObject earth = Objects.earth.baseObject;
            BaseSolarObject moon = Objects.moon.baseObject;

            IBodyMath earthMath = earth.orbits[0].bodyMath;
            IBodyMath moonMath = moon.orbits[0].bodyMath;

            // Launch lasts 0.06 day, which is 86.4 minutes. Id 200700403 keeps that length but
            // uses a shift of 48 instead of -18.
            double launchFinish = missionData.launchJD + 0.06;
            double epochAngle = -18;
            if (obj.id == 200700403)
            {
                launchFinish = missionData.launchJD + 0.06;
                epochAngle = 48;
            }

            // The spline's FirstJD and LastJD set where the Earth ellipses and the lunar ellipses
            // hand over.
            var spline = new SplineBodyMath("MissionOrbits/" + obj.name + ".bin");
            var splineOrbit = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing, spline);
            splineOrbit.startJD = spline.FirstJD;
            splineOrbit.finishJD = spline.LastJD;

            var ellEarth = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "EarthElements.txt");
            var ellEarthOrbit = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, ellEarth, IsRegular(ellEarth.MaxEccentricity));
            // Covers the time from the end of launch up to the start of the spline.
            ellEarthOrbit.startJD = launchFinish;
            ellEarthOrbit.finishJD = spline.FirstJD;

            double earthEllipsesJD = ellEarth.FirstJD;
            var ellEarthBegin = ellEarth.FirstOrbit;
            // Copy of the first recorded Earth ellipse with its mean anomaly at epoch moved by
            // epochAngle.
            var ellEarthBegin2 = new EllipticalOrbit(ellEarthBegin);
            ellEarthBegin2.meanAnomalyAtEpoch += epochAngle;
            var ellEarthBeginMath = new DynamicEllipseBodyMath(ellEarthBegin2, BodyMath.EclipticFrame);
            ellEarthBeginMath.GetMeanAnomalyInEpoch = (jd) =>
            {
                // k runs linearly from 0 at launchFinish to 1 at earthEllipsesJD and is clamped
                // outside that span. Halfway through, a shift of 48 has shrunk to 24.
                double k = MathEx.clamp01((jd - launchFinish) / (earthEllipsesJD - launchFinish));
                return ellEarthBegin2.meanAnomalyAtEpoch * (1 - k) +
                    ellEarthBegin.meanAnomalyAtEpoch * k;
            };

            // Starts together with ellEarthOrbit at launchFinish but ends at the first recorded
            // ellipse date.
            var ellEarthBeginOrbit = new SolarOrbit(obj.name + " start", earth, SolarOrbit.OrbitType.Orbiting, 
                ellEarthBeginMath, IsRegular(ellEarthBegin2.eccentricity));
            ellEarthBeginOrbit.startJD = launchFinish;
            ellEarthBeginOrbit.finishJD = earthEllipsesJD;

            var ellMoon = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "MoonElements.txt");
            var ellMoonOrbit = new SolarOrbit(obj.name + " lunar", moon, SolarOrbit.OrbitType.Orbiting, ellMoon, IsRegular(ellMoon.MaxEccentricity));
            ellMoonOrbit.startJD = spline.LastJD;
            // Stays valid until the last lunar ellipse or one year past the current time,
            // whichever is later.
            ellMoonOrbit.finishJD = Math.Max(ellMoon.LastJD, TimeManager.Instance.NowJD + 365.0);

            // Takes ellMoon and the hand-over date spline.LastJD, so it must run after ellMoon is
            // loaded.
            spline.FinishCorrection(ellMoon, spline.LastJD, 1.0);

            // Launch from the site given by LaunchLonLatAlt onto the shifted start ellipse, ending
            // at launchFinish.
            var launchBodyMath = new LaunchBodyMath(
                earthMath, 
                ellEarthBeginMath,
                missionData.launchJD, ellEarthOrbit.startJD,
                LaunchLonLatAlt(missionData), 0);
            var launch = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchBodyMath);
            launch.startJD = missionData.launchJD;
            launch.finishJD = ellEarthOrbit.startJD;

            // Five segments, launch first.
            List<SolarOrbit> lst = new List<SolarOrbit>();
            lst.Add(launch);
            lst.Add(ellEarthBeginOrbit);
            lst.Add(ellEarthOrbit);
            lst.Add(splineOrbit);
            lst.Add(ellMoonOrbit);

            return lst;
        }
    }
}
