/*
 * Builds a Mars landing chain: an Earth launch over the first 0.055 day, then a sun-centred
 * transfer spline. A 0.01-day landing onto the mission's surface point follows, and that surface
 * point holds from landingJD on. The spline reads the launch math at its start and the landing
 * math at its end, so both are built first.
 */
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class PathfinderOrbitBuilder : OrbitBuilder
    {
        public PathfinderOrbitBuilder()
        {
        }

        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var mars = parent.baseObject;

            var jdT0 = missionData.launchJD;

            // launch to orbitEndJD
            var orbitEndJD = jdT0 + 0.055;
            var landingJD = 2450634.2061921298;
            // The landing phase lasts 0.01 day, ending at landingJD.
            var landingT0 = landingJD - 0.01;

            var launchOrbit = new LaunchBodyMath(
				earth.orbits[0].bodyMath,
				null,
				missionData.launchJD,
				orbitEndJD,
				OrbitBuilder.LaunchLonLatAlt(missionData), 0
			);
            // The launch axis is corrected against Mars' body math before the launch serves as the
            // spline start.
            launchOrbit.SetAxisCorrection(mars.orbits[0].bodyMath);

            var launchOrbitObject = new SolarOrbit(obj.name + " launch", earth,
                SolarOrbit.OrbitType.Orbiting, launchOrbit, false, 0);
			
            launchOrbitObject.startJD = missionData.launchJD;
            launchOrbitObject.finishJD = orbitEndJD;

            // landing to stop
            var parentOrbit = CreateStationary(missionData, parent);
			
            // Only startJD is set, so the surface segment runs from landingJD with no finish date.
            parentOrbit.startJD = landingJD;
			
			var landingLanding = new Vector3D();	// Mars Position based
			var landingUp = new Vector3D();			// Mars Position based
            // SetFinishXS samples Mars against the sun at landingT0; only landingUp is used below.
            TwoPointSplineBodyMath.SetFinishXS(sun.orbits[0].bodyMath, 
			                                   mars.orbits[0].bodyMath, 
			                                   landingT0, 
			                                   out landingLanding, out landingUp);

			var finishPosition = parentOrbit.bodyMath.GetPosition(landingT0);
            // The approach direction combines the reversed surface position at landingT0 with
            // landingUp scaled by 10, normalized before LandingBodyMath uses it.
            var finishUp = -finishPosition + landingUp.normalized*10;
			var lonLatAlt = OrbitBuilder.StationaryLonLatAlt(missionData, parent);
            var lander = new LandingBodyMath(
				mars.orbits[0].bodyMath,
				lonLatAlt,
				finishUp.normalized,
				landingT0,
				landingJD
			);
            var landingOrbitObject = new SolarOrbit(obj.name + " landing", mars, SolarOrbit.OrbitType.Orbiting,
                lander, false, 0);
			landingOrbitObject.startJD = landingT0;
			landingOrbitObject.finishJD = landingJD;

            // land-parent
            var landingBodyMath = new TwoPointSplineBodyMath(
				sun.orbits[0].bodyMath,
				launchOrbit,
				lander,
				orbitEndJD,
				landingT0
			);
            // The transfer spans orbitEndJD to landingT0, starting from the launch math and ending
            // at the lander, so the three timed segments share their boundary dates.
            var landingOrbitObject1 = new SolarOrbit(obj.name + " transmars",
                sun, SolarOrbit.OrbitType.Passing, landingBodyMath, false, 0);
            landingOrbitObject1.startJD = orbitEndJD;
            landingOrbitObject1.finishJD = landingT0;

            // Segments are added in time order: launch, transfer, landing, surface point.
            var result = new List<SolarOrbit>();
            result.Add(launchOrbitObject);
            result.Add(landingOrbitObject1);
            result.Add(landingOrbitObject);
            result.Add(parentOrbit);
			
            return result;
        }
    }
}
