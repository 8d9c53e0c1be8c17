/*
 * Builds the trajectory segments that bring a Venera lander down onto Venus, with per-probe
 * timings chosen by object id; any other id throws. Every probe ends on a stationary surface
 * segment that starts at an adjusted stopJD and runs to the mission stop. Venera 7 gets a spline
 * from the mission trajectory into the surface point, giving two segments. The others get a Bezier
 * drop into a landing segment before the stationary one, giving three. Adjacent segments share
 * their JD boundaries, so each one starts where the previous ends.
 */
using System;
using System.Collections.Generic;

using Evrerel;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.Sky
{
public class VenusProbeOrbitBuilder : OrbitBuilder
{
	public VenusProbeOrbitBuilder()
	{
	}

	public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
	{
		BaseSolarObject venus = parent.baseObject;
		// The body math of the parent's first orbit serves as the Venus frame for every segment
		// built below.
		var veneraRotation = venus.orbits[0].bodyMath;

		BaseSolarObject returnObject;
		double landingJD, stopJD, slowStopDuration;

		// Each branch takes the probe's mission trajectory by name and moves surface arrival back
		// from the mission stop by a per-probe fraction of a day; for Venera 7 the landing segment
		// starts at the launch JD itself.
		if (obj.id == 197006002) // Venera 7
		{
			returnObject = Objects.Instance.MissionByName("Venera 7").baseObject;
			stopJD = missionData.stopJD - 0.015856481481481482;
			landingJD = missionData.launchJD;
		}
		else if (obj.id == 197808603) // Venera 12
		{
			returnObject = Objects.Instance.MissionByName("Venera 12").baseObject;
			stopJD = missionData.stopJD - 0.0763888888888889;
			slowStopDuration = 0.04;
			// The landing segment occupies the final 0.04 day before stopJD, so landingJD = stopJD
			// - 0.04.
			landingJD = stopJD - slowStopDuration;
		}
		else if (obj.id == 198110604) // Venera 13
		{
			returnObject = Objects.Instance.MissionByName("Venera 13").baseObject;
			stopJD = missionData.stopJD - 0.08819444444444445;
			slowStopDuration = 0.04;
			landingJD = stopJD - slowStopDuration;
		}
		else if (obj.id == 198111004) // Venera 14
		{
			returnObject = Objects.Instance.MissionByName("Venera 14").baseObject;
			stopJD = missionData.stopJD - 0.03958333333333333;
			slowStopDuration = 0.04;
			landingJD = stopJD - slowStopDuration;
		}
		else
		{
			throw new InvalidOperationException("Unknown Venus Probe");
		}

		var stationary = CreateStationary(missionData, parent);
		
		stationary.startJD = stopJD;
		stationary.finishJD = missionData.stopJD;

		BaseBodyMath venus2venera;
		SolarOrbit landingOrbit;

		if (obj.id == 197006002)
		{
			// Venera 7 hits the surface, no plato
			
			// landing 2 stationary

			var landingPosition = stationary.bodyMath.GetPosition(stopJD);
			// The end tangent points opposite the surface position vector at five times unit
			// length, and the spline ends on the stationary position at stopJD.
			var landingNormal = -landingPosition.normalized * 5;

			venus2venera = new TwoPointSplineBodyMath(veneraRotation, returnObject.OrbitByJD(landingJD).bodyMath,
			                                          landingPosition, landingNormal, landingJD, stopJD);

			landingOrbit = new SolarOrbit(obj.name + " landing", venus, SolarOrbit.OrbitType.Orbiting, venus2venera,
			                              false);
			landingOrbit.startJD = landingJD;
			landingOrbit.finishJD = stopJD;

			// Caps the spline's valid range at stopJD, the instant the stationary segment begins.
			venus2venera.MaxValidDate = stopJD;

			var result = new List<SolarOrbit>();
			result.Add(landingOrbit);
			result.Add(stationary);
			return result;
		}
		else
		{
			// drop to surface at first
			
			// land 2 surface

			var parentPosition = venus.GetPosition(missionData.launchJD,
			                              returnObject.GetPosition(missionData.launchJD, Vector3D.zero));

			// Descends from the planet-relative position of the mission object at launch to the
			// stationary lon/lat/alt, over landingJD to stopJD.
			venus2venera = new LandingBodyMath(veneraRotation, StationaryLonLatAlt(missionData, parent), parentPosition, landingJD, stopJD);

			landingOrbit = new SolarOrbit(obj.name + " landing", venus, SolarOrbit.OrbitType.Orbiting, venus2venera, false);
			landingOrbit.startJD = landingJD;
			landingOrbit.finishJD = stopJD;

			// The Bezier blends the mission trajectory into the landing math between launch and
			// landingJD, with both shape parameters 0.5; MinValidDate keeps it from being
			// evaluated before launch.
			var dropOrbit = new BezierBodyMath(veneraRotation, returnObject.OrbitByJD(missionData.launchJD).bodyMath, 
			                                   venus2venera, missionData.launchJD, landingJD, 0.5, 0.5);
			var dropSolarOrbit = new SolarOrbit(obj.name + " drop", venus, SolarOrbit.OrbitType.Passing, dropOrbit, false);
			dropOrbit.MinValidDate = missionData.launchJD;
			dropSolarOrbit.startJD = missionData.launchJD;
			dropSolarOrbit.finishJD = landingJD;

			var result2 = new List<SolarOrbit>();
			result2.Add(dropSolarOrbit);
			result2.Add(landingOrbit);
			result2.Add(stationary);
			return result2;
		}
	}
}
}
