/*
 * Builds the timed segment chain for a mission to bennu, the object fetched by id. In Julian-day
 * order the segments are an Earth launch, three sun-centred circle splines, a target-relative
 * segment and a final landing segment. The circle splines are joined using positions and
 * finite-difference velocities sampled from their neighbours. The target segment and its deviation
 * function must therefore be set up before those velocities are sampled.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class OsirisOrbitBuilder : OrbitBuilder
    {
        public OsirisOrbitBuilder()
        {
        }

        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
			var earth = Objects.earth.baseObject;
			var sun = Objects.sun.baseObject;
			var bennu = Objects.Instance.FindSolarObjectById(2101955).baseObject;

			var sunBodyMath = sun.orbits[0].bodyMath;
			var earthBodyMath = earth.orbits[0].bodyMath;
			var targetBody = bennu.orbits[0].bodyMath;

			var jdT0 = missionData.launchJD;

			// Trajectory parameters
			var injectionJD = jdT0 + 0.03;
			var flybyJD = 2458019.5;
			var arrivalJD = 2458347.5;
			var sampleJD = 2459034.5;
			var departureJD = 2459276.5;
			// The last circle ends 0.05 day before stopJD, leaving that span to the landing
			// segment.
			var setJD = missionData.stopJD - 0.05;

			var earthStart = new Vector3D();
			var earthFinish = new Vector3D();
			// SetStartXS samples Earth against the sun at injection, flyby and the set date, and
			// these outputs seed the entrance, exit and landing directions.
			TwoPointSplineBodyMath.SetStartXS(sunBodyMath, earthBodyMath, injectionJD, out earthStart, out earthFinish);
			
			var flybyStart = new Vector3D();
			var flybyFinish = new Vector3D();
			TwoPointSplineBodyMath.SetStartXS(sunBodyMath, earthBodyMath, flybyJD, out flybyStart, out flybyFinish);

			var setStart = new Vector3D();
			var setFinish = new Vector3D();
			TwoPointSplineBodyMath.SetStartXS(sunBodyMath, earthBodyMath, setJD, out setStart, out setFinish);

			// The entrance is earthStart plus its direction turned 45° about down and scaled 1.03.
			// The exit is flybyStart plus its direction turned 60° and scaled 3.
			var flybyWorldRotation = QuaternionD.AngleAxis(45 * MathEx.deg2rad, Vector3D.down);
			var flybyEntrance = earthStart + flybyWorldRotation * earthStart.normalized*1.03;
			var flybyObserve = earthFinish + flybyWorldRotation * earthFinish.normalized*1.03 * 104.71975511965978;
			
			var flybyExit = flybyStart + QuaternionD.AngleAxis(60 * MathEx.deg2rad, Vector3D.down) * flybyStart.normalized * 3;
			var startRadius = flybyEntrance.magnitude;
			var finishRadius = flybyExit.magnitude;

			// Trajectories
			
			// Loop E to apophelion
			var EinSol = new TwoPointCircleBodyMath(flybyEntrance, flybyExit, flybyObserve, flybyFinish, injectionJD, flybyJD);

			// t runs from 0 at injection to 1 at flyby, blending startRadius into finishRadius,
			// and the blend is multiplied by 1 − 0.2·sin(2πt). The factor is 0.8 at t=0.25, 1.2 at
			// t=0.75 and 1 at both ends, so the ends keep the entrance and exit radii.
			Func<double, double> GetRadius = (double jd) => {
				// Simplified approximation
				var t = (jd - injectionJD)/(flybyJD-injectionJD);
				var baseRadius = startRadius * (1 - t) + finishRadius * t;
				return baseRadius * (1 - 0.2 * Math.Sin(Math.PI*2*t));
			};
			EinSol.GetRadius = new TwoPointCircleBodyMath.GetRadiusDelegate(GetRadius);
			
			// Circular
			const double targetRadius = 3.861246272170774E-05;
			
			// Offset from the target is a sum of terms in multiples of targetRadius. The near term
			// is 1.01×targetRadius at sampleJD and grows by 3×targetRadius at 20 or more days
			// away. The far term adds 1000×targetRadius at arrival and departure and eases to 0
			// once jd is 100 days inside both ends. Outside the window the negative Min clamps to
			// 0, so the full far term applies.
			Func<double, Vector3D> GetDeviation = (double jd) => {
				var rMin = 1.01 * targetRadius;
				var rPeri = 3 * targetRadius;
				var t1 = MathEx.clamp01(Math.Abs(jd-sampleJD)/20);
				var deviation = rMin + (0.5 - 0.5 * Math.Cos(t1 * Math.PI)) * rPeri;
				
				var t2 = MathEx.clamp01(Math.Min(jd-arrivalJD, departureJD-jd)/100);
				var rExt = 1000*targetRadius;
				deviation += rExt * (0.5 + 0.5 * Math.Cos(Math.PI * t2));
				
				// High-eccentricity orbit
				var mid = (arrivalJD + departureJD)/2;
				var halfSpan = departureJD - arrivalJD;
				var t3 = jd - mid;
				// With halfSpan as computed (departureJD − arrivalJD), rad is 0 at arrival, 0.5 at
				// mid and 1 at departure. The rotation angle is linear in rad, about the target's
				// negated position direction.
				var rad = 0.5 + 4*t3*t3*t3/(halfSpan*halfSpan*halfSpan);
				
				var position = targetBody.GetPosition(jd).normalized;
				var rotation = QuaternionD.AngleAxis(160.22122533307945d * rad+0.15, -position);
				return rotation * Vector3D.down* deviation;
			};
			
			// The target segment follows the target body relative to the sun, displaced by
			// GetDeviation.
			var travelObserve = new LagrangeBodyMath(sunBodyMath, targetBody, 0, 1, 1);
			travelObserve.GetDeviation = new LagrangeBodyMath.GetDeviationDelegate(GetDeviation);

			var travelObserveObject = new SolarOrbit(obj.name + " onTarget", sun, SolarOrbit.OrbitType.Orbiting,
				travelObserve, false, 0);
			travelObserveObject.startJD = arrivalJD;
			travelObserveObject.finishJD = departureJD;
			
			var bennuLonLatAlt = new Vector3D(-113.636667, 40.494167, MagicStationaryLift);
			
			var bennuLandingUp = QuaternionD.AngleAxis(15 * MathEx.deg2rad, Vector3D.down) * setFinish.normalized;
			
			// The landing segment ends at stopJD at the fixed lon/lat and lift factor, approaching
			// along setFinish turned 15° about down.
			var bennuLanded = new LandingBodyMath(earthBodyMath, bennuLonLatAlt, bennuLandingUp, 
			                setJD, missionData.stopJD);
			var OS = new SolarOrbit(obj.name+" landing", earth, SolarOrbit.OrbitType.Orbiting, 
			                        bennuLanded, false, 0);
			OS.startJD = setJD;
			OS.finishJD = missionData.stopJD;
			
			// Velocities
			const double eps = 0.0001;
			
			var flybyExit1 = EinSol.GetPosition(flybyJD + eps);
			var startSpeed = (flybyExit1 - flybyExit)/eps;
			
			var orbitEnd = travelObserve.GetPosition(arrivalJD);
			var orbitEnd1 = travelObserve.GetPosition(arrivalJD + eps);
			var orbitEndSpeed = (orbitEnd1-orbitEnd)/eps;
			
			var orbitStart = travelObserve.GetPosition(departureJD);
			var orbitStart1 = travelObserve.GetPosition(departureJD + eps);
			var orbitStartSpeed = (orbitStart1-orbitStart)/eps;
			
			var EOutUp = new Vector3D();
			var EOutLook = new Vector3D();
  			// SetFinishXS samples the landing math at setJD to give the end vectors for the last
  			// circle.
  			TwoPointSplineBodyMath.SetFinishXS(sunBodyMath, bennuLanded, 
				setJD, out EOutUp, out EOutLook);

			
			// circle2 joins the flyby exit to the target segment's start at arrival. circle3 joins
			// the target segment's end at departure to the landing at setJD. Each uses the
			// velocities sampled at those joins.
			var E1 = new TwoPointCircleBodyMath(flybyExit, orbitEnd,
				startSpeed, orbitEndSpeed, flybyJD, arrivalJD);
			var E2 = new TwoPointCircleBodyMath(orbitStart, EOutUp,
				orbitStartSpeed, EOutLook, departureJD, setJD);
			
			var EinSolObject = new SolarOrbit(obj.name+" circle1", sun, SolarOrbit.OrbitType.Orbiting, EinSol, false, 0);
			var E1Object = new SolarOrbit(obj.name+" circle2", sun, SolarOrbit.OrbitType.Orbiting, E1, false, 0);
			var E2Object = new SolarOrbit(obj.name+" circle3", sun, SolarOrbit.OrbitType.Orbiting, E2, false, 0);
			
			EinSolObject.startJD = injectionJD;
			EinSolObject.finishJD = flybyJD;	
			
			E1Object.startJD = flybyJD;
			E1Object.finishJD = arrivalJD;
			
			E2Object.startJD = departureJD;
			E2Object.finishJD = setJD;
			
			// Launch
			var launchOrbit = new LaunchBodyMath(
				earthBodyMath,
				EinSol,
				missionData.launchJD,
				injectionJD,
				OrbitBuilder.LaunchLonLatAlt(missionData),
				0
			);
			// The launch hands off to the first loop, EinSol, at injectionJD.
			var launchOrbitObject = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchOrbit, false, 0);
			launchOrbitObject.startJD = missionData.launchJD;
			launchOrbitObject.finishJD = injectionJD;

			// Segments are added in time order: launch, three circles with the target segment
			// between the second and third, then landing.
			var result = new List<SolarOrbit>();
			result.Add(launchOrbitObject);
			result.Add(EinSolObject);
			result.Add(E1Object);
			result.Add(travelObserveObject);
			result.Add(E2Object);
			result.Add(OS);
			return result;
        }
    }
}
