/*
 * Builds the launch, orbit and return segments of crewed Earth flights from hard-coded data chosen
 * by mission id; unknown ids throw. Each branch sets when its orbit segment starts and ends, the
 * epoch value shared with the launch math, and the orbit segment itself. The shared tail then adds
 * a launch segment from the pad into that orbit and a landing segment from the orbit's end to the
 * mission stop. Only the Soyuz TM-7 branch supplies its own return path, a spline; the others get
 * a landing math toward the stationary point. The result always holds launch, geo and landing, in
 * time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evrerel;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Astronomy.Planets.Celestia;


namespace Evrerel.Sky
{
public class VostokOrbitBuilder : OrbitBuilder
{
	public VostokOrbitBuilder()
	{
	}


	/// <summary>
	/// Adds a time of day to a JD as a fraction of 86400 seconds; e.g. 00:17:39 adds 1059/86400 ≈
	/// 0.01226 day.
	/// </summary>
	double hms(double from, int h, int m, double sec)
	{
		return from + (h * 3600 + m * 60 + sec) / 86400;
	}

	public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
	{
		var earth = Objects.earth.baseObject;
		var earthBodyMath = earth.orbits[0].bodyMath;

		BaseBodyMath earthBodyMath2 = null;
		SolarOrbit solarOrbit2 = null;
		double orbitJD;
		double endOrbitJD;

		double epoch = 0;

		if (missionData.id == 196101201) // Vostok 1
		{
			orbitJD = 2437401.761805556;

			endOrbitJD = 2437401.809027778;
			epoch = 64.95;

			double node = -35.0;
			double perihelion = 53.0;
			double time = 0.0;

			// The period argument is in days: 1.489 hours / 24 ≈ 0.06204 day.
			var geoOrbit2 = new EllipticalOrbit(6540, 0.01102, epoch, node, perihelion, time,
			                                               1.4890000/24.0, missionData.launchJD, false);

			BodyMath geoMath2 = new BodyMath(geoOrbit2, null, earthBodyMath);
			solarOrbit2 = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting,
			                            geoMath2, true);
		}
		else if (missionData.id == 201407701) // Soyuz TMA-14M
		{
			orbitJD = hms(missionData.launchJD, 00, 17, 39);
			endOrbitJD = hms(missionData.launchJD, 04, 13, 41);
			epoch = 28.800;

			double nA, nB, perA, perB, peri1, peri2, apo;

			nA = 95;
			nB = 80;
			perA = 80;
			perB = 95;
			peri1 = 6556.074100;
			peri2 = 7259.355680;
			apo = 12179.108060;

			// ecc1 is the ellipse with radii peri1 and peri2, ecc2 the one with peri1 and apo;
			// e.g. 703.28/13815.43 ≈ 0.0509 and 5623.03/18735.18 ≈ 0.300.
			double ecc1 = (peri2 - peri1) / (peri2 + peri1);
			double ecc2 = (apo - peri1) / (apo + peri1);

			double period1 = endOrbitJD - missionData.launchJD;
			// period1 spans launch to orbit end and is split as period2 * (1 + ratio^1.5), the
			// Kepler scaling of the second ellipse; with ratio 1.356 and period1 = 15221 s ≈
			// 0.1762 day, period2 ≈ 0.0683 day.
			double period2 = period1 / (1 + Math.Pow((apo + peri1) / (peri2 + peri1), 1.5) );
	
			var geoOrbit2 = new EllipticalOrbit(peri1, ecc1, epoch, nA, perA, 0,
			                                    period2, missionData.launchJD, false);

			var geoMath2 = new DynamicEllipseBodyMath(geoOrbit2, BodyMath.EquatorFrame);
			// Epoch boundaries: launch, end of the first ellipse, orbit end, and orbit end plus
			// the remaining time; the eccentricity switches to ecc2 after Epoches[1].
			geoMath2.Epoches = new double[] {missionData.launchJD, missionData.launchJD + period2,
				endOrbitJD, endOrbitJD + period1 - period2 }.ToList();

			geoMath2.GetEccentricity = delegate(double jd)
			{
				return jd < geoMath2.Epoches[1] ? ecc1 : ecc2;
			};

			QuaternionD rot1 = EllipticalOrbit.PlaneRotation(epoch, nA, perA);
			QuaternionD rot2 = EllipticalOrbit.PlaneRotation(epoch, nB, perB);
			geoMath2.GetPlaneRotation = delegate(double jd)
			{
				// x is 0 at launch and 1 at endOrbitJD, moving the plane from node 95 and perigee
				// 80 to node 80 and perigee 95.
				double x = (jd - geoMath2.Epoches[0]) / (geoMath2.Epoches[2] - geoMath2.Epoches[0]);
				return QuaternionD.Slerp(rot1, rot2, x);
			};

			var geoSolarOrbit2 = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting,
			                                    geoMath2, true);
			solarOrbit2 = geoSolarOrbit2;
		}
		else if (missionData.id == 201510001) // Soyuz TMA-18M
		{
			orbitJD = hms(missionData.launchJD, 00, 13, 49);
			endOrbitJD = hms(missionData.launchJD, 01, 04, 00);
			epoch = 5.400;

			// The orbit segment starts at 00:13:49, but its two-point ellipse is set between
			// earthTransition (00:33:00) and endOrbitJD.
			var earthTransition = hms(missionData.launchJD, 00, 33, 00);

			var latStart = 1.0646680269973317;
			var latFinish = 1.0188353476691256;
			var lonPoint = LaunchLonLatAlt(missionData);
			var lon = lonPoint.x;
			// The end points sit at longitudes offset by the launch longitude, at latitude 5.4 and
			// at the mission's orbit latitude, scaled by factors just above 1.
			var start = (MathEx.LonLatDegToDecart(20 - lon, 5.4)) * latStart;
			var finish = (MathEx.LonLatDegToDecart(140 - lon, missionData.OrbitData.Latitude)) * latFinish;

			// first (slow) stage

			var geoOrbit2 = new TwoPointEllipseBodyMath(start, finish,
			                                    earthTransition, endOrbitJD);

			// Uses Earth's rotation at launch as the ellipse frame, so both points are placed as
			// the ground stood at that moment.
			geoOrbit2.orbitFrame = earth.GetLocalRotation(missionData.launchJD);

			var geoSolarOrbit2 = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting,
			                                    geoOrbit2, true);
			solarOrbit2 = geoSolarOrbit2;
		}
		else if (missionData.id == 198810001) // Soyuz TM-7
		{
			orbitJD = hms(missionData.launchJD, 00, 8, 0.000);
			endOrbitJD = hms(missionData.launchJD, 03, 0, 0.000);
			epoch = 51.6;
			double period = 0.06238425925925926;

			double node = 110;
			double perihelion = 60.0;
			double time = 0.0;
			double peri1 = 6521;
			double peri2 = 6618;
			double apo = 6627;
			// The eccentricity uses peri2 and apo while the pericenter is interpolated: over half
			// a period after orbitJD it moves from peri1 to peri2, e.g. x = 0.5 at orbitJD +
			// period/4 gives 6569.5 km.
			double ecc = (apo - peri2) / (apo + peri2);

			var geoOrbit2 = new EllipticalOrbit(peri1, ecc, epoch,
					node, perihelion, time, period,
					missionData.launchJD, false);

			var geoMath2 = new DynamicEllipseBodyMath(geoOrbit2, BodyMath.EquatorFrame);
			geoMath2.GetPericenter = delegate(double jd)
			{
				double x = MathEx.clamp01((jd - orbitJD) * 2 / period);
				return peri1 * (1 - x) + peri2 * x;
			};


			var geoSolarOrbit2 = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting,
			                                    geoMath2, true);
			solarOrbit2 = geoSolarOrbit2;

			var stationary = CreateStationary(missionData, parent);

			Vector3D[] p = new Vector3D[4];
			Vector3D[] q = new Vector3D[4];

			var transfer = endOrbitJD * 0.5 + missionData.stopJD * 0.5;
			// The spline knots are orbit end, 13 minutes before stop, 10 minutes before stop, and
			// stop (0.006944 day = 10 min, 0.002083 day = 3 min).
			var isatransfer = missionData.stopJD - 0.006944444444444444;
			var isaDuration = 0.0020833333333333333;

			double[] tt = new double[] { endOrbitJD, isatransfer - isaDuration, isatransfer, missionData.stopJD };

			// p receives knot positions and q their rates: knot 0 from the orbit at its end, knot
			// 2 from the stationary math 3 minutes before stop, knot 3 from it at stop.
			TwoPointSplineBodyMath.SetStartXS(earthBodyMath, geoMath2, tt[0], out p[0], out q[0]);
			TwoPointSplineBodyMath.SetStartXS(earthBodyMath, stationary.bodyMath, missionData.stopJD - 0.002083333333333333, out p[2], out q[2]);
			TwoPointSplineBodyMath.SetFinishXS(earthBodyMath, stationary.bodyMath, tt[3], out p[3], out q[3]);

			// Knot 2 moves about 0.31% outward and its rate turns -60 degrees about its position.
			// Knot 1 keeps the unturned rate and is stepped back by the mean of both rates over
			// isaDuration.
			p[2] *= 1.003139224611521;
			q[1] = q[2];
			q[2] = QuaternionD.AngleAxis(-Math.PI / 3, p[2]) * q[2];
			p[1] = p[2] - (q[1] + q[2]) * (isaDuration / 2);

			// The final rate is turned 180 degrees about the final position, then reduced by 0.6
			// of that position vector.
			q[3] = QuaternionD.AngleAxis(Math.PI, p[3]) * q[3];
			q[3] -= 0.6 * p[3];

			earthBodyMath2 = new SplineBodyMath(p, q, tt);
			// Caps the spline's valid range at the mission stop.
			earthBodyMath2.MaxValidDate = tt[3];
		}
		else
		{
			throw new InvalidOperationException("Unknown Vostok");
		}

		// Every surviving branch has set solarOrbit2, orbitJD and endOrbitJD by this point.
		solarOrbit2.startJD = orbitJD;
		solarOrbit2.finishJD = endOrbitJD;

		// The launch runs from the pad at the mission launch into the orbit at orbitJD, using the
		// branch's epoch value.
		LaunchBodyMath toLaunch = new LaunchBodyMath(earthBodyMath, solarOrbit2.bodyMath, missionData.launchJD, orbitJD,
		                                             LaunchLonLatAlt(missionData), epoch);
		SolarOrbit toLaunchSolarOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting,
		                                                toLaunch);
		toLaunchSolarOrbit.startJD = missionData.launchJD;
		toLaunchSolarOrbit.finishJD = orbitJD;

		// Missions other than TM-7 leave this null and get a landing math from the orbit at
		// endOrbitJD to the stationary point at the mission stop.
		if (earthBodyMath2 == null)
			earthBodyMath2 = new LandingBodyMath(earthBodyMath, solarOrbit2.bodyMath, StationaryLonLatAlt(missionData, parent),
			                                      endOrbitJD, missionData.stopJD);

		var afterLand = new SolarOrbit(obj.name + " landing", earth, SolarOrbit.OrbitType.Orbiting, earthBodyMath2);
		afterLand.startJD = endOrbitJD;
		afterLand.finishJD = missionData.stopJD;

		var result = new List<SolarOrbit>();
		result.Add(toLaunchSolarOrbit);
		result.Add(solarOrbit2);
		result.Add(afterLand);

		return result;
	}
}
}
