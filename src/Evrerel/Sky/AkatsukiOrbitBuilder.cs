/*
 * Builds the chain of orbit segments for one spacecraft flight to a parent planet: an
 * Earth-relative launch leg, two Sun-centred connecting arcs, a Sun-centred spline loaded from a
 * binary file, and planet-centred ellipses loaded from an elements file. Each leg starts on the
 * date the previous one finishes. The arcs are fitted between sampled positions and velocities, so
 * the path stays continuous where legs meet. The list is returned in time order.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class AkatsukiOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var planet = parent.baseObject;
            var launchEndJD = missionData.launchJD + 0.043;
            var opportunityJD = 2455537.492361111;
            // Target distance from the planet's centre: its radius plus a fixed margin, in the
            // same length unit as Radius.
            var desiredDistance = planet.Radius + 0.08632867681682624;

            // The launch leg spans launchJD to launchEndJD, which is 0.043 days later, and is also
            // given the planet's body math for axis correction.
            var launchBody = new LaunchBodyMath(earth.orbits[0].bodyMath, null, missionData.launchJD, launchEndJD, LaunchLonLatAlt(missionData));
            launchBody.SetAxisCorrection(planet.orbits[0].bodyMath);
			var launch = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchBody, false);
            launch.startJD = missionData.launchJD;
            launch.finishJD = launchEndJD;

            var splineBody = new SplineBodyMath("MissionOrbits/" + obj.name + ".bin");
            var spline = new SolarOrbit(obj.name + " spline", sun, SolarOrbit.OrbitType.Passing, splineBody);
            spline.startJD = splineBody.FirstJD;
            spline.finishJD = splineBody.LastJD;

            //now find start and finish pos on these bodies
            Vector3D sunToLaunchPos, initSP;

            // Sun-relative position and velocity at the end of the launch leg; these become the
            // start state of the first arc.
            TwoPointSplineBodyMath.SetStartXS(sun.orbits[0].bodyMath, launchBody, launchEndJD, out sunToLaunchPos, out initSP);

            Vector3D sunToPlanetPos, sunToPlanetVel;
            // The planet's Sun-relative state at the encounter date. The position is then moved
            // back toward the Sun by desiredDistance along the Sun–planet direction, so the arc
            // ends short of the planet's centre instead of inside it.
            TwoPointSplineBodyMath.SetFinishXS(sun.orbits[0].bodyMath, planet.orbits[0].bodyMath, opportunityJD, out sunToPlanetPos, out sunToPlanetVel);
            //adjust approach distance
            sunToPlanetPos = sunToPlanetPos - (sunToPlanetPos.normalized * desiredDistance);
            // Scaling keeps the direction and shortens the vector, e.g. a speed of 1.0 becomes
            // 0.99.
            sunToPlanetVel = sunToPlanetVel * 0.99; //need to adjust speed just a bit

            Vector3D sunToSplinePos, sunToSplineVel;
            TwoPointSplineBodyMath.SetStartXS(sun.orbits[0].bodyMath, splineBody, splineBody.FirstJD, out sunToSplinePos, out sunToSplineVel);

            // The first arc ends and the second begins at the same adjusted state at
            // opportunityJD, so they join there. The second arc ends at the spline's first sampled
            // state, so it hands over to the spline without a jump.
            var firstCircle = new TwoPointCircleBodyMath(sunToLaunchPos, sunToPlanetPos, initSP, sunToPlanetVel, launchEndJD, opportunityJD);
            var secondCircle = new TwoPointCircleBodyMath(sunToPlanetPos, sunToSplinePos, sunToPlanetVel, sunToSplineVel, opportunityJD, splineBody.FirstJD);
			var firstCircleOrbit = new SolarOrbit(obj.name + " circle1", sun, SolarOrbit.OrbitType.Orbiting, firstCircle);
			var secondCircleOrbit = new SolarOrbit(obj.name + " circle2", sun, SolarOrbit.OrbitType.Orbiting, secondCircle);
            firstCircleOrbit.startJD = launchEndJD;
            firstCircleOrbit.finishJD = opportunityJD;
            secondCircleOrbit.startJD = opportunityJD;
            secondCircleOrbit.finishJD = splineBody.FirstJD;
            var ellipsesBody = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "Elements.txt");
			var ellipses = new SolarOrbit(obj.name + " ellipses", planet, SolarOrbit.OrbitType.Orbiting, ellipsesBody, IsRegular(ellipsesBody.MaxEccentricity));
            ellipses.startJD = splineBody.LastJD;
            // The ellipses start where the spline's data ends and stay valid for 365 days past the
            // last element date.
            ellipses.finishJD = ellipsesBody.LastJD + 365;

            // This runs only after ellipsesBody exists, so the spline's end can be matched to the
            // ellipses at the spline's last date.
            splineBody.FinishCorrection(ellipsesBody, splineBody.LastJD, 0.1);

            var result = new List<SolarOrbit>();
            result.Add(launch);
            result.Add(firstCircleOrbit);
            result.Add(secondCircleOrbit);
            result.Add(spline);
            result.Add(ellipses);
            return result;
        }
    }
}
