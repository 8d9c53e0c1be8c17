/*
 * Builds the chain of SolarOrbit segments for one lunar landing flight from a table of per-mission
 * timings chosen by obj.id. CreateOrbits fills an ApolloData record and shifts three of its dates
 * by their correction terms. It then links an Earth launch, an outbound spline, a lunar ellipse, a
 * descent, a surface stay and a return. In list order each segment's startJD equals the previous
 * segment's finishJD. Later segments take earlier body maths as their start or end points, so they
 * must be built in the order shown. Three ids use a short return made of two splines; the other
 * ids return through a second span on the lunar ellipse and an Earth landing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class ApolloOrbitBuilder : OrbitBuilder
    {
        /// <summary>
        /// Per-mission schedule and lunar orbit shape. Every *JD field is a Julian date in days.
        /// apocelene and pericelene are heights that get added to the scaled Moon radius.
        /// inclination is in degrees and is tested against 90 and 270 below. period is in days:
        /// 0.08333 is two hours.
        /// </summary>
        public struct ApolloData
        {
            public double translunarJD, insertionJD, moonLandingJD, backLaunchJD;
            public double transearthJD, entryJD, finishJD, apocelene, pericelene;
            public double inclination, period, epochJD;
            public Vector3D earthLandingLonLatAlt;
            /// <summary>
            /// Day offsets added only to translunarJD, insertionJD and transearthJD. moonLandingJD,
            /// backLaunchJD, entryJD and finishJD are used exactly as given.
            /// </summary>
            public double translunarJDCorrection;
            public double insertionJDCorrection;
            public double transearthJDCorrection;
        }

        /// <summary>
        /// Inclination of the first lunar ellipse before it turns toward the mission's own
        /// inclination. It is a public non-readonly static, so a change affects every orbit built
        /// after it.
        /// </summary>
        public static double MoonInclination = 5.145;
        public ApolloOrbitBuilder() {}

        /// <summary>
        /// Adds an elapsed time after launch to a Julian date by dividing the total seconds by
        /// 86400. For 2 h 50 min 13.03 s that is 10213.03 s, about 0.11821 days. Minutes above 59
        /// just add on, so 0 h 70 min gives 4200 s, about 0.04861 days.
        /// </summary>
        double hms(double from, int h, int m, double sec)
        {
            return from + ((h * 3600) + m * 60 + sec) / 24 / 3600;
        }

        /// <summary>
        /// An id that is not in the table throws InvalidOperationException before any segment is
        /// created. parent is used only by CreateStationary.
        /// </summary>
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            BaseSolarObject earth = Objects.earth.baseObject;
            BaseSolarObject moon = Objects.moon.baseObject;

            IBodyMath earthMath = earth.orbits[0].bodyMath;
            IBodyMath moonMath = moon.orbits[0].bodyMath;

            ApolloData orbitData = new ApolloData();
            double lit;

            // Default value passed unchanged to the outbound ApolloTwoPointBodyMath; three ids
            // below override it.
            lit = 1;
            
            // The first six ids give every date as hours, minutes and seconds after
            // missionData.launchJD, so their schedule moves with the launch date.
            if (obj.id == 196905903)
            {
                orbitData.translunarJD = hms(missionData.launchJD, 2, 50, 13.03);
                orbitData.insertionJD = hms(missionData.launchJD, 75, 49, 50.37);
                orbitData.moonLandingJD = hms(missionData.launchJD, 102, 45, 39.9);
                orbitData.backLaunchJD = hms(missionData.launchJD, 124, 22, 0.79);
                orbitData.transearthJD = hms(missionData.launchJD, 135, 23, 42.28);
                orbitData.entryJD = hms(missionData.launchJD, 195, 3, 5.7);
                orbitData.finishJD = hms(missionData.launchJD, 195, 18, 35.0);
                orbitData.earthLandingLonLatAlt = new Vector3D(-169.15, 13.32, 1);
                orbitData.apocelene = 111;
                orbitData.pericelene = 106;
                orbitData.inclination = 178.7;
                orbitData.period = 0.08333333333333333;
                orbitData.epochJD = 2440850.4;

                orbitData.translunarJDCorrection = .003;
                orbitData.insertionJDCorrection = .03;
                orbitData.transearthJDCorrection = 0;
            }
            else if (obj.id == 196909903)
            {
                orbitData.translunarJD = hms(missionData.launchJD, 2, 53, 13.94);
                orbitData.insertionJD = hms(missionData.launchJD, 83, 25, 23.36);
                orbitData.moonLandingJD = hms(missionData.launchJD, 110, 32, 36.2);
                orbitData.backLaunchJD = hms(missionData.launchJD, 142, 3, 47.78);
                orbitData.transearthJD = hms(missionData.launchJD, 172, 27, 16.81);
                orbitData.entryJD = hms(missionData.launchJD, 244, 22, 19.09);
                orbitData.finishJD = hms(missionData.launchJD, 244, 36, 25.0);
                orbitData.earthLandingLonLatAlt = new Vector3D(-165.15, -15.78, 1);
                orbitData.apocelene = 111;
                orbitData.pericelene = 109;
                orbitData.inclination = 165.6;
                orbitData.period = 0.08333333333333333;
                orbitData.epochJD = 2440546.25;
                
                orbitData.translunarJDCorrection = .005;
                orbitData.insertionJDCorrection = -.007;
                orbitData.transearthJDCorrection = -.02;
            }
            else if (obj.id == 197100803)
            {
                orbitData.translunarJD = hms(missionData.launchJD, 2, 34, 33.24);
                orbitData.insertionJD = hms(missionData.launchJD, 81, 56, 40.7);
                orbitData.moonLandingJD = hms(missionData.launchJD, 108, 15, 9.3);
                orbitData.backLaunchJD = hms(missionData.launchJD, 141, 45, 40.0);
                orbitData.transearthJD = hms(missionData.launchJD, 148, 36, 2.3);
                orbitData.entryJD = hms(missionData.launchJD, 215, 47, 45.3);
                orbitData.finishJD = hms(missionData.launchJD, 216, 1, 58.1);
                orbitData.earthLandingLonLatAlt = new Vector3D(-172.65, -27.02, 1);
                orbitData.apocelene = 114;
                orbitData.pericelene = 104;
                orbitData.inclination = 166;
                orbitData.period = 0.08222222222222222;
                orbitData.epochJD = 2440989.36;
                
                orbitData.translunarJDCorrection = .004;
                orbitData.insertionJDCorrection = -.015;
                orbitData.transearthJDCorrection = .037;
            }
            else if (obj.id == 197106303)
            {
                orbitData.translunarJD = hms(missionData.launchJD, 2, 56, 3.61);
                orbitData.insertionJD = hms(missionData.launchJD, 78, 31, 46.7);
                orbitData.moonLandingJD = hms(missionData.launchJD, 104, 42, 29.3);
                orbitData.backLaunchJD = hms(missionData.launchJD, 171, 37, 23.2);
                orbitData.transearthJD = hms(missionData.launchJD, 223, 48, 45.84);
                orbitData.entryJD = hms(missionData.launchJD, 294, 58, 54.7);
                orbitData.finishJD = hms(missionData.launchJD, 295, 11, 53.0);
                orbitData.earthLandingLonLatAlt = new Vector3D(-158.13, 26.12, 1);
                orbitData.apocelene = 123;
                orbitData.pericelene = 103;
                orbitData.inclination = 151.28;
                orbitData.period = 0.08333333333333333;
                orbitData.epochJD = 2441166.3;
                
                orbitData.translunarJDCorrection = .004;
                orbitData.insertionJDCorrection = -.025;
                orbitData.transearthJDCorrection = .03;
            }
            else if (obj.id == 197203103)
            {
                orbitData.translunarJD = hms(missionData.launchJD, 2, 39, 28.42);
                orbitData.insertionJD = hms(missionData.launchJD, 74, 28, 27.87);
                orbitData.moonLandingJD = hms(missionData.launchJD, 104, 29, 35.0);
                orbitData.backLaunchJD = hms(missionData.launchJD, 175, 31, 47.9);
                orbitData.transearthJD = hms(missionData.launchJD, 200, 21, 33.07);
                orbitData.entryJD = hms(missionData.launchJD, 265, 37, 31.0);
                orbitData.finishJD = hms(missionData.launchJD, 265, 51, 5.0);
                orbitData.earthLandingLonLatAlt = new Vector3D(-156.22, -0.72, 1);
                orbitData.apocelene = 126;
                orbitData.pericelene = 96;
                orbitData.inclination = 169.3;
                orbitData.period = 0.0825;
                orbitData.epochJD = 2441431.64;
                
                orbitData.translunarJDCorrection = .003;
                orbitData.insertionJDCorrection = .037;
                orbitData.transearthJDCorrection = .018;
            }
            else if (obj.id == 197209603)
            {
                orbitData.translunarJD = hms(missionData.launchJD, 3, 18, 37.64);
                orbitData.insertionJD = hms(missionData.launchJD, 86, 14, 22.6);
                orbitData.moonLandingJD = hms(missionData.launchJD, 110, 21, 58.0);
                orbitData.backLaunchJD = hms(missionData.launchJD, 185, 21, 37.0);
                orbitData.transearthJD = hms(missionData.launchJD, 234, 2, 9.18);
                orbitData.entryJD = hms(missionData.launchJD, 301, 38, 38.0);
                orbitData.finishJD = hms(missionData.launchJD, 301, 51, 59.0);
                orbitData.earthLandingLonLatAlt = new Vector3D(-166.11, -17.88, 1);
                orbitData.apocelene = 126;
                orbitData.pericelene = 96;
                orbitData.inclination = 159.9;
                orbitData.period = 0.0825;
                orbitData.epochJD = 2441666.54;
                
                orbitData.translunarJDCorrection = .003;
                orbitData.insertionJDCorrection = -.003;
                orbitData.transearthJDCorrection = -.035;
            }
            else if (obj.id == 197007201)
            {
                orbitData.translunarJD = hms(missionData.launchJD, 0, 70, 0);
                orbitData.insertionJD = 2440846.609722222;
                orbitData.moonLandingJD = 2440849.720833333;
                orbitData.backLaunchJD = 2440850.8215277777;
                orbitData.transearthJD = orbitData.backLaunchJD;
                orbitData.entryJD = 2440853.840277778;
                orbitData.finishJD = 2440853.851388889;
                orbitData.earthLandingLonLatAlt = new Vector3D(68, 47, 1);
                orbitData.apocelene = 111;
                orbitData.pericelene = 111;
                orbitData.inclination = 70;
                orbitData.period = 0.08263888888888889;
                orbitData.epochJD = 2440846.5;

                orbitData.translunarJDCorrection = .009;
                orbitData.insertionJDCorrection = .04;
                orbitData.transearthJDCorrection = .014;
                lit = 0.6;
            }
            else if (obj.id == 197200701)
            {
                orbitData.translunarJD = missionData.launchJD;
                orbitData.insertionJD = 2441365.5;
                orbitData.moonLandingJD = 2441369.304861111;
                orbitData.backLaunchJD = 2441370.456944444;
                orbitData.transearthJD = orbitData.backLaunchJD;
                orbitData.finishJD = 2441373.304861111;
                // Entry is placed 0.0104166 day, which is 15 minutes, before finish.
                orbitData.entryJD = orbitData.finishJD - 0.010416666666666666;
                orbitData.earthLandingLonLatAlt = new Vector3D(67, 48, 1);
                orbitData.apocelene = 100;
                orbitData.pericelene = 100;
                orbitData.inclination = 65;
                orbitData.period = 0.08263888888888889;
                orbitData.epochJD = 2441365.5;

                orbitData.translunarJDCorrection = .055;
                orbitData.insertionJDCorrection = -.017;
                orbitData.transearthJDCorrection = .014;
                lit = 0.7;
            }
            else if (obj.id == 197608101)
            {
                orbitData.translunarJD = missionData.launchJD;
                orbitData.insertionJD = 2443004.4659722224;
                orbitData.moonLandingJD = 2443008.775;
                orbitData.backLaunchJD = 2443009.7256944445;
                orbitData.transearthJD = orbitData.backLaunchJD;
                orbitData.finishJD = 2443013.246527778;
                orbitData.entryJD = orbitData.finishJD - 0.010416666666666666;
                orbitData.earthLandingLonLatAlt = new Vector3D(75, 60, 1);
                orbitData.apocelene = 115;
                orbitData.pericelene = 115;
                orbitData.inclination = 120;
                orbitData.period = 0.08263888888888889;
                orbitData.epochJD = 2443004.5;

                orbitData.translunarJDCorrection = .058;
                orbitData.insertionJDCorrection = .012;
                orbitData.transearthJDCorrection = .014;
                lit = 0.8;
            }
            else
                throw new InvalidOperationException("Unknown Apollo Lander");

            // The corrected values bound the Earth launch, the outbound spline, seleno1 and the
            // inclination ramp. The raw values are not used after this point.
            double translunarJD = orbitData.translunarJD + orbitData.translunarJDCorrection;
            double transearthJD = orbitData.transearthJD + orbitData.transearthJDCorrection;
            double insertionJD = orbitData.insertionJD + orbitData.insertionJDCorrection;

            // Descent starts three periods before landing, but never before insertion. With period
            // 0.08333 the lead is 0.25 day. If insertion falls later than that, mJD1 equals
            // insertionJD and seleno1Orbit has zero length.
            double mJD1 = Math.Max(insertionJD, orbitData.moonLandingJD - 3 * orbitData.period);
            // Mirror of mJD1: the ascent ends three periods after lift-off, but no later than
            // transearthJD. Only the second-ellipse branch reads it.
            double mJD2 = Math.Min(transearthJD, orbitData.backLaunchJD + 3 * orbitData.period);
            // Scales moon.Radius by 6371 into the units of apocelene and pericelene, so aa and pp
            // are measured from the Moon's centre.
            double moonRadius = moon.Radius * 6371;
            double aa = orbitData.apocelene + moonRadius;
            double pp = orbitData.pericelene + moonRadius;
            // Equals (aa - pp) / (aa + pp). For aa = 200 and pp = 100 it is 2 / 1.5 - 1 = 1/3.
            // Equal heights give 0.
            double excentricity = 2 / (pp / aa + 1) - 1;

            // Targets strictly between 90 and 270 add 180, so the start value falls in the same
            // range as the target. A target of 178.7 starts at 185.145, while 70 starts at 5.145.
            double startInclination = MoonInclination + ((orbitData.inclination > 90 && orbitData.inclination < 270) ? 180 : 0);
            // Start altitude is 56.1 only for launch site id 1, and 0 for every other site.
            double startAlt = missionData.launchSiteID == 1 ? 56.1 : 0;
            // Earth launch leg from the site given by LaunchLonLatAlt, running from launch to the
            // corrected translunarJD. Its end is the start point of spline1.
            var launchBodyMath = new LaunchBodyMath(
                earthMath, null,
                missionData.launchJD, translunarJD,
                LaunchLonLatAlt(missionData), startAlt);
            launchBodyMath.SetAxisCorrection(moonMath);
            var launch1 = new SolarOrbit(obj.name + " launch1", earth, SolarOrbit.OrbitType.Orbiting, launchBodyMath);
            launch1.startJD = missionData.launchJD;
            launch1.finishJD = translunarJD;

            // First lunar ellipse in the ecliptic frame, with its period and epoch taken from the
            // table. GetInclination is then set to make its inclination depend on the date.
            var seleno1 = new DynamicEllipseBodyMath(new EllipticalOrbit(pp, excentricity, startInclination, 0, 0, 0, orbitData.period, orbitData.epochJD, false), BodyMath.EclipticFrame);

            seleno1.GetInclination = (double jd) =>
            {
                // Distance in periods to the nearer end of insertionJD..transearthJD, clamped to
                // 0..1. It reaches 1 one period after insertion and falls back to 0 at
                // transearthJD.
                double ell = MathEx.clamp01(Math.Min(jd - insertionJD, transearthJD - jd) / orbitData.period);
                // Cosine ease: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends.
                ell = Math.Cos(Math.PI * (ell - 1)) * 0.5 + 0.5;
                // Half a period after insertion, a target of 178.7 with a start of 185.145 gives
                // 0.5 * 178.7 + 0.5 * 185.145 = 181.9225.
                return orbitData.inclination * ell + startInclination * (1 - ell);
            };

            var seleno1Orbit = new SolarOrbit(obj.name + " seleno1", moon, SolarOrbit.OrbitType.Orbiting, seleno1, IsRegular(excentricity));
            seleno1Orbit.startJD = insertionJD;
            seleno1Orbit.finishJD = mJD1;

            // Surface stay built by CreateStationary on parent, from landing to lift-off. Its body
            // math is the end of landing1 and the start of both return variants, so it must exist
            // before them.
            var stOrbit = CreateStationary(missionData, parent);
            stOrbit.startJD = orbitData.moonLandingJD;
            stOrbit.finishJD = orbitData.backLaunchJD;

            // Descent from seleno1 down to the surface body math, from mJD1 to moonLandingJD.
            var landing1 = new LandingBodyMath(moonMath, seleno1, stOrbit.bodyMath, mJD1, orbitData.moonLandingJD);
            var landing1Orbit = new SolarOrbit(obj.name + " landing1", moon, SolarOrbit.OrbitType.Orbiting, landing1, false);
            landing1Orbit.startJD = mJD1;
            landing1Orbit.finishJD = orbitData.moonLandingJD;

            // Outbound spline from the end of launchBodyMath at translunarJD to seleno1 at
            // insertionJD. lit is passed through without change.
            var spline1 = new ApolloTwoPointBodyMath(earthMath, launchBodyMath, seleno1, translunarJD, insertionJD, lit);
            var spline1Orbit = new SolarOrbit(obj.name + " spline1", earth, SolarOrbit.OrbitType.Passing, spline1, false);
            spline1Orbit.startJD = translunarJD;
            spline1Orbit.finishJD = insertionJD;
            

            // Negated unit vector of moonMath's position at the uncorrected entryJD. Both return
            // variants use it.
            Vector3D entryDirection = -moonMath.GetPosition(orbitData.entryJD).normalized;

            // These three ids skip the second lunar span: a 0.1-day climb from the surface, then
            // one spline down to a point over the landing site.
            if (obj.id == 197007201 || obj.id == 197200701 || obj.id == 197608101)
            {
                Vector3D tanMoon, norMoon;
                TwoPointSplineBodyMath.SetStartXS(earthMath, moonMath, orbitData.backLaunchJD, out tanMoon, out norMoon);
                Vector3D backLaunchPosition = stOrbit.bodyMath.GetPosition(orbitData.backLaunchJD);
                // Turns the landing longitude and latitude in degrees into a direction. It is
                // rotated by the Earth's local rotation at finishJD and scaled by
                // MagicStationaryLift to give finishNormal.
                Vector3D landingNormal = MathEx.LonLatDegToDecart(orbitData.earthLandingLonLatAlt.x,
                    orbitData.earthLandingLonLatAlt.y);
                QuaternionD localRot = LaunchBodyMath.LocalRotation(earthMath, orbitData.finishJD);
                Vector3D finishNormal = localRot * landingNormal *
                    OrbitBuilder.MagicStationaryLift;

                // The climb lasts 0.1 day, which is 2.4 hours.
                double secondStart = orbitData.backLaunchJD + 0.1;

                // Spline relative to moonMath that starts at the surface point. Its other points
                // are that position scaled by 1.5 and by 10, so all of them lie on one line
                // through the Moon's centre.
                var backLaunchBodyMath = new TwoPointSplineBodyMath(moonMath, backLaunchPosition,
                    backLaunchPosition, backLaunchPosition * 1.5,
                    backLaunchPosition * 10,
                    orbitData.backLaunchJD, secondStart);
                var backLaunch = new SolarOrbit(obj.name + " launch2", moon, SolarOrbit.OrbitType.Passing, backLaunchBodyMath);
                backLaunch.startJD = orbitData.backLaunchJD;
                backLaunch.finishJD = secondStart;

                // Return spline from the end of the climb at secondStart to finishNormal at
                // finishJD, shaped by entryDirection * 10 - finishNormal * 5. MaxValidDate caps it
                // at finishJD.
                var returnSpline = new ApolloTwoPointBodyMath(earthMath, backLaunchBodyMath, finishNormal,
                    entryDirection * 10 - finishNormal * 5, secondStart, orbitData.finishJD, 1);
                var returnSplineOrbit = new SolarOrbit(obj.name + " spline2", earth, SolarOrbit.OrbitType.Passing, returnSpline);
                returnSplineOrbit.startJD = secondStart;
                returnSplineOrbit.finishJD = orbitData.finishJD;
                returnSpline.MaxValidDate = orbitData.finishJD;

                // Seven segments in time order, ending with the return spline.
                List<SolarOrbit> lst = new List<SolarOrbit>();
                lst.Add(launch1);
                lst.Add(spline1Orbit);
                lst.Add(seleno1Orbit);
                lst.Add(landing1Orbit);
                lst.Add(stOrbit);
                lst.Add(backLaunch);
                lst.Add(returnSplineOrbit);
                return lst;
            }

            // Second span on the first lunar ellipse, built from seleno1Orbit, running from mJD2
            // to transearthJD.
            var seleno2Orbit = new SolarOrbit(obj.name + " seleno2", seleno1Orbit);
            seleno2Orbit.startJD = mJD2;
            seleno2Orbit.finishJD = transearthJD;

            // Ascent from the surface body math onto seleno1, from backLaunchJD to mJD2.
            var launchBodyMath2 = new LaunchBodyMath(moonMath, stOrbit.bodyMath, seleno1,
                orbitData.backLaunchJD, mJD2);
            var launch2 = new SolarOrbit(obj.name + " launch2", moon, SolarOrbit.OrbitType.Orbiting, launchBodyMath2);
            launch2.startJD = orbitData.backLaunchJD;
            launch2.finishJD = mJD2;

            // Earth landing toward earthLandingLonLatAlt along entryDirection, from entryJD to
            // finishJD. It is built before spline2 because spline2 ends on it.
            var landing2 = new LandingBodyMath(earthMath, orbitData.earthLandingLonLatAlt, entryDirection, orbitData.entryJD, orbitData.finishJD);
            var landing2Orbit = new SolarOrbit(obj.name + " landing2", earth, SolarOrbit.OrbitType.Orbiting, landing2, false);
            landing2Orbit.startJD = orbitData.entryJD;
            landing2Orbit.finishJD = orbitData.finishJD;

            // Return spline from seleno1 at the corrected transearthJD to the start of landing2 at
            // entryJD.
            var spline2 = new ApolloTwoPointBodyMath(earthMath, seleno1, landing2, transearthJD, orbitData.entryJD, 1);
            var spline2Orbit = new SolarOrbit(obj.name + " spline2", earth, SolarOrbit.OrbitType.Passing, spline2, false);
            spline2Orbit.startJD = transearthJD;
            spline2Orbit.finishJD = orbitData.entryJD;

            // Nine segments in time order, from Earth launch to Earth landing.
            List<SolarOrbit> lst2 = new List<SolarOrbit>();
            lst2.Add(launch1);
            lst2.Add(spline1Orbit);
            lst2.Add(seleno1Orbit);
            lst2.Add(landing1Orbit);
            lst2.Add(stOrbit);
            lst2.Add(launch2);
            lst2.Add(seleno2Orbit);
            lst2.Add(spline2Orbit);
            lst2.Add(landing2Orbit);
            return lst2;
        }
    }
}
