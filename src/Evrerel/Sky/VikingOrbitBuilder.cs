/*
 * Builds Viking segments around Mars from hard-coded per-spacecraft timings and orbit shapes
 * selected by object id; unknown ids throw. Both ids of a spacecraft share one Mars ellipse, whose
 * start is shifted so a whole number of periods separates it from the orbit-insertion time. Ids
 * ending in 01 return the launch from Earth, a Sun-centred transfer ending at the point above Mars
 * at arrival, and the Mars orbit. Ids ending in 03 return a descent from that orbit to the surface
 * and a stationary surface segment.
 */
using System;
using System.Collections.Generic;

using Evrerel;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
public class VikingOrbitBuilder : OrbitBuilder
{
	public VikingOrbitBuilder()
	{
	}

	public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
	{
		var earth = Objects.earth.baseObject;
		var sun = Objects.sun.baseObject;
		BaseSolarObject mars = parent.baseObject;

		double launchJD, mars2marsTime, orbitingTime, landingTime, day;
		double periapsis, eccentricity, longPerihelion;

		if (obj.id == 197507501 || obj.id == 197507503) // Viking 1
		{
			launchJD = missionData.launchJD + 0.05;
			mars2marsTime = 2442949.000000000000;
			orbitingTime = 2442979.868750000000;
			landingTime = 2442979.995138888900;
			// Periapsis is altitude in km plus the Mars radius scaled by 6371; it is divided by
			// 6371 again when positions are built.
			periapsis = 320 + mars.Radius * 6371;
			day = 1.9691666666666665;

			eccentricity = 0.882213138;
			longPerihelion = -1.790707812546182;
		}
		else if (obj.id == 197508301 || obj.id == 197508303) // Viking 2
		{
			launchJD = missionData.launchJD + 0.057;
			mars2marsTime = 2442998.000000000000;
			orbitingTime = 2443025.319432870300;
			landingTime = 2443025.456944444400;
			periapsis = 302 + mars.Radius * 6371;
			day = 1.0033333333333332;

			eccentricity = 0.816299166;
			longPerihelion = -1.319468914507713;
		}
		else
		{
			throw new InvalidOperationException("Unknown Viking");
		}

		// Rounds the gap to the nearest whole number of periods so the ellipse reaches the same
		// phase at orbitingTime; for Viking 1 the 30.869-day gap is 15.68 periods of 1.969 days,
		// rounded to 16, moving the start to about 2442948.362.
		mars2marsTime = orbitingTime - day * (int)((orbitingTime - mars2marsTime) / day + 0.5);

		// ap is Mars's position at arrival pushed outward by the periapsis distance; aa is only
		// that radial offset, which orients the orbit plane below.
		var ap = mars.GetPosition(mars2marsTime, Vector3D.zero);
		ap += ap.normalized * periapsis / 6371;
		var aa = ap - mars.GetPosition(mars2marsTime, Vector3D.zero);

		var marsOrbit = new EllipticalOrbit(periapsis, eccentricity, 0, 0, 0, 0,
		                                     day, mars2marsTime, false);

		marsOrbit.SetPlaneRotation(aa.normalized, longPerihelion);
		var marsBodyMath = new BodyMath(marsOrbit, null, BodyMath.EclipticFrame, BodyMath.EclipticFrame);
		SolarOrbit marsSolarOrbit = new SolarOrbit(obj.name + " orbiting", mars, SolarOrbit.OrbitType.Orbiting,
		                                           marsBodyMath);
		marsSolarOrbit.startJD = mars2marsTime;

		if (obj.id == 197507501 || obj.id == 197508301) // launch and transfer
		{
			// The launch runs from the pad at the mission launch to launchJD, 0.05 or 0.057 day
			// later, with axis correction taken from Mars's body math.
			var toMarsLaunch = new LaunchBodyMath(earth.orbits[0].bodyMath, null, missionData.launchJD, launchJD,
			                                      LaunchLonLatAlt(missionData), 0);
			toMarsLaunch.SetAxisCorrection(mars.orbits[0].bodyMath);

			SolarOrbit toMarsLaunchOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting,
			                                              toMarsLaunch);
			toMarsLaunchOrbit.startJD = missionData.launchJD;
			toMarsLaunchOrbit.finishJD = launchJD;

			// The transfer starts at the launch segment's cached position at launchJD and ends at
			// ap at mars2marsTime, so the three segments meet end to end.
			var toMarsLaunchPosition = toMarsLaunch.Cache.GetRealPositionFromCache(launchJD);
			var tomarsHyperbole = new TwoPointEllipseBodyMath(ap, toMarsLaunchPosition, mars2marsTime, launchJD);
			var tomarsSolarOrbit = new SolarOrbit(obj.name + " transmars", sun, SolarOrbit.OrbitType.Passing, tomarsHyperbole);
			tomarsSolarOrbit.startJD = launchJD;
			tomarsSolarOrbit.finishJD = mars2marsTime;

			var result = new List<SolarOrbit>();
			result.Add(toMarsLaunchOrbit);
			result.Add(tomarsSolarOrbit);
			result.Add(marsSolarOrbit);
			return result;
		}
		else
		{

			// Lander ids: the descent runs from the Mars ellipse at orbitingTime to the stationary
			// surface point at landingTime, where the stationary segment begins.
			var stationaryOrbit = CreateStationary(missionData, parent);
			stationaryOrbit.startJD = landingTime;

			var marsLanding = new LandingBodyMath(mars.orbits[0].bodyMath, marsBodyMath, stationaryOrbit.bodyMath, orbitingTime, landingTime);

			var marsLandingOrbit = new SolarOrbit(obj.name + " landing", mars, SolarOrbit.OrbitType.Orbiting,
			                                      marsLanding);
			marsLandingOrbit.startJD = orbitingTime;
			marsLandingOrbit.finishJD = landingTime;

			var result2 = new List<SolarOrbit>();
			result2.Add(marsLandingOrbit);
			result2.Add(stationaryOrbit);
			return result2;
		}
	}
}
}
