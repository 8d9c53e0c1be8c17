/*
 * Builds the carrier mission around a comet. The legs are a launch, a Sun-centred spline from
 * <name>Sun.bin up to arrival, an orbit around the parent whose pericenter, eccentricity, mean
 * anomaly and plane change over time, and a final spline down to a surface point at stopJD. As in
 * the lander builder, the public entry subscribes to the parent's OrbitsNeedToUpdate and rebuilds
 * the list into obj's orbits whenever the parent's orbits change. GetValue supplies the
 * time-varying values from the pattern table with a cosine ease.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class RosettaOrbitBuilder : OrbitBuilder
    {
		public RosettaOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
		{
			parent.baseObject.OrbitsNeedToUpdate += delegate
			{
				obj.baseObject.orbits = CreateOrbits(missionData, parent);
			};
			
			return CreateOrbits(missionData, parent);
		}

		List<SolarOrbit> CreateOrbits( MissionData missionData, SolarObject parent )
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
			var targetSolar = parent.baseObject;

			// The surface point is fixed relative to whichever parent orbit is active at stopJD.
			var fromOrbit = targetSolar.OrbitByJD(missionData.stopJD).bodyMath;

			//Descent

			var lander_arrival = 2456875.8794675926;
			var toJD = lander_arrival;

			// Spline Sun

			var splineBodyMathSun = new SplineBodyMath( "MissionOrbits/"+ missionData.name+"Sun.bin" );
			var splineOrbitSun = new SolarOrbit( missionData.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, splineBodyMathSun );

			splineOrbitSun.startJD = splineBodyMathSun.FirstJD;
			splineOrbitSun.finishJD = toJD;

			// Launch

			var launchOrbit = CreateLaunch( missionData, earth, splineBodyMathSun, splineBodyMathSun.FirstJD  );

			var finishRunningJD        = 2456998.0000000000;
			var startHighElevationJD   = 2457655.8750000000;
			var endHighElevationLowJD  = 2457661.3680555555;

			// Rows are sorted by JD, and GetValue relies on that order. The first row starts at
			// arrival with eccentricity 0.9, and the last row's JD ends the dynamic orbit.
			var pattern = new Vector3D[] {
				//JD, AP, EC
				new Vector3D(lander_arrival, 100, 0.9),
				new Vector3D(2456887.0000000000, 100, 0),
				new Vector3D(2456890.0000000000, 80, 0),
				new Vector3D(2456894.0000000000, 50, 0),
				new Vector3D(2456904.0000000000, 50, 0),
				new Vector3D(2456911.0000000000, 30, 0),
				new Vector3D(2456925.0000000000, 30, 0),
				new Vector3D(2456930.0000000000, 20, 0),
				new Vector3D(2456932.0000000000, 19, 0),
				new Vector3D(2456941.0000000000, 10, 0),
				new Vector3D(2456946.0000000000, 10, 0),
				new Vector3D(2456962.0000000000, 50, 0),
				new Vector3D(2456973.0576388892, 50, 0),
				new Vector3D(2456974.0576388892, 22.5, 0),
				new Vector3D(2456976.0000000000, 50, 0),
				new Vector3D(2456978.0000000000, 50, 0),
				new Vector3D(2456981.0000000000, 30, 0),
				new Vector3D(2456995.0000000000, 20, 0),
				new Vector3D(finishRunningJD, 20, 0.1),
				new Vector3D(startHighElevationJD, 5, 0.7),
				new Vector3D(2457657.9305555555, 5, 0.7),
				new Vector3D(endHighElevationLowJD, 7, 0.7)
			};

			var res = new List<SolarOrbit>() {
				launchOrbit, splineOrbitSun
			};

			// Mean anomaly at epoch ramps linearly from 0 at finishRunningJD to 200 at
			// startHighElevationJD, and stays at 200 afterwards.
			var meanAnomalyK = 200;
			// The starting ellipse takes its first two arguments from the first pattern row, with
			// epoch toJD.
			var initialEllipticalOrbit = new Astronomy.Planets.Celestia.EllipticalOrbit( pattern[ 0 ].y, pattern[ 0 ].z,
			                                                10, 0, 45, 0, 6, toJD, false);

			var dynBodyMath = new DynamicEllipseBodyMath( initialEllipticalOrbit, BodyMath.EclipticFrame );
			
			dynBodyMath.GetPericenter = jd => GetValue( jd, pattern ).y;
			dynBodyMath.GetEccentricity = jd => GetValue( jd, pattern ).z;
			// Periods are computed only after both getters are assigned, over the window from
			// finishRunningJD to startHighElevationJD.
			dynBodyMath.CalculateDynamicPeriods( finishRunningJD, startHighElevationJD );

			dynBodyMath.GetMeanAnomalyInEpoch = jd => meanAnomalyK*MathEx.clamp01((jd-finishRunningJD)/(startHighElevationJD-finishRunningJD));

			var planeRot = initialEllipticalOrbit.orbitPlaneRotation;
            var planeRot2 = planeRot*QuaternionD.AngleAxis(Math.PI, Vector3D.forward)*QuaternionD.AngleAxis(-Math.PI / 6, Vector3D.down);

			// Between startHighElevationJD and endHighElevationLowJD, the plane eases from
			// planeRot to planeRot2 (a half turn about forward, then -30 degrees about down). The
			// weight k goes 0, 0.5, 1 at the start, middle and end of the window. Before the
			// window the plane is planeRot, and after it the plane is planeRot2.
			dynBodyMath.GetPlaneRotation = delegate(double t)
			{
				var k = MathEx.clamp01((t-startHighElevationJD)/(endHighElevationLowJD-startHighElevationJD));
				k = Math.Cos(k*Math.PI-Math.PI)*0.5+0.5;
				return QuaternionD.Slerp( planeRot, planeRot2, k );
			};
			
			var targetOrbit = new SolarOrbit( missionData.name, parent.baseObject, SolarOrbit.OrbitType.Orbiting, dynBodyMath );
			targetOrbit.startJD   = toJD;
			targetOrbit.finishJD  = pattern[pattern.Length-1].x;

			// The surface point uses the arguments 20 and -38, in the latitude-then-longitude
			// order used by the other builders, at 0.8 of the parent's radius.
			var stationaryMath = new StationaryBodyMath( fromOrbit, 20, -38, parent.baseObject.Radius*0.8 );

			// Spline Sun Correct
			splineBodyMathSun.FinishCorrection( dynBodyMath, toJD, 100 );

			// Final
			var finalSpline = new TwoPointSplineBodyMath(fromOrbit, dynBodyMath, stationaryMath.GetPosition(missionData.stopJD), (stationaryMath.GetPosition(missionData.stopJD)-dynBodyMath.GetPosition(endHighElevationLowJD))/(missionData.stopJD-endHighElevationLowJD), endHighElevationLowJD, missionData.stopJD );
			finalSpline.MaxValidDate = missionData.stopJD;

			var finalOrbit = new SolarOrbit( missionData.name + " final", targetSolar, SolarOrbit.OrbitType.Orbiting, finalSpline, false );
			finalOrbit.startJD = endHighElevationLowJD;
			finalOrbit.finishJD = missionData.stopJD;
			
			res.Add( targetOrbit );
			res.Add( finalOrbit );

			return res;
        }

		/// <summary>
		/// Finds the first row whose JD is later than jd. Before the first row, or at or after the
		/// last, it returns that end row unchanged. Otherwise it blends all components of the two
		/// neighbouring rows with a cosine ease. Example: halfway between rows with pericenter 100
		/// and 80, k is 0.5 and the result is 90.
		/// </summary>
		Vector3D GetValue( double jd, Vector3D[] data )
		{
			int li = 0;

			for( ; li != data.Length; li++ )
				if( data[li].x > jd )
					break;

			if( li == 0 )
				return data[0];

			if( li == data.Length )
				return data[data.Length-1];

			var k = (jd-data[li-1].x)/( data[li].x-data[li-1].x );
            k = Math.Cos(k * Math.PI - Math.PI) * 0.5 + 0.5;
            return data[li - 1] * (1 - k) + data[li] * k;
		}
    }
}
