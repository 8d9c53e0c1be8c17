/*
 * Builds a launch-to-landing sequence ending on the parent body. The legs are an Earth launch, a
 * Sun-centred arc to the start of <name>Sun.bin, that spline until 20 days before the Target.bin
 * spline starts, a merge spline around the parent, the target spline, and finally a fixed surface
 * point at the target spline's last position until stopJD. Legs are built out of time order
 * because later ones read earlier endpoints: the arc needs the Sun spline's start, launch needs
 * the arc, and the merge and surface point need the target spline.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class ShoemakerOrbitBuilder : OrbitBuilder
    {
        public ShoemakerOrbitBuilder()
        {
        }

		public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var orbiter = parent.baseObject;

            var fromOrbit = earth.orbits[0].bodyMath;
            var fromOrbit2 = sun.orbits[0].bodyMath;

			// Spline Sun 1

			var splineBodyMathSun = new SplineBodyMath( "MissionOrbits/"+ missionData.name+"Sun.bin" );
			var splineOrbitSun = new SolarOrbit( missionData.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, splineBodyMathSun );

			splineOrbitSun.startJD = splineBodyMathSun.FirstJD;

			// The launch leg lasts 0.03 days.
			var jdCircleEnd = missionData.launchJD + 0.03;
			
			Vector3D otn, otv;
			// Both calls return end vectors relative to the Sun's first orbit: the first for the
			// Sun spline's first point, the second for Earth at jdCircleEnd.
			TwoPointSplineBodyMath.SetFinishXS( fromOrbit2, splineBodyMathSun, splineBodyMathSun.FirstJD, out otn, out otv );
			
			Vector3D otn0, otv0;
			TwoPointSplineBodyMath.SetFinishXS( fromOrbit2, fromOrbit, jdCircleEnd, out otn0, out otv0 );

			// The arc starts at Earth's end position shifted 1.03 along the cross product of
			// Earth's direction vector with down. It leaves with Earth's vector plus 80 along that
			// vector's direction.
			Vector3D ox = otv0.normalized*80d;
			Vector3D oy = otn0;
			
			var oz = Vector3D.Cross( ox, Vector3D.down );
			var circleStart = oy + oz.normalized*1.03;

			var circleMath = new TwoPointCircleBodyMath(circleStart, otn, otv0+ox, otv, jdCircleEnd, splineBodyMathSun.FirstJD );
			
			var circleOrbit = new SolarOrbit( missionData.name + " circle", sun, SolarOrbit.OrbitType.Passing, circleMath );
			circleOrbit.startJD = jdCircleEnd;
			circleOrbit.finishJD = splineBodyMathSun.FirstJD;

			// Launch

			var launchMath = new LaunchBodyMath(
				fromOrbit,
				circleMath,
                missionData.launchJD, jdCircleEnd,
                OrbitBuilder.LaunchLonLatAlt(missionData), 40 );

			var launchOrbit = new SolarOrbit( missionData.name + " launch", earth, SolarOrbit.OrbitType.Orbiting,  launchMath );
			launchOrbit.startJD = missionData.launchJD;
			launchOrbit.finishJD = jdCircleEnd;

			// Spline Target

			var targetMath = new SplineBodyMath( "MissionOrbits/"+ missionData.name+"Target.bin" );

			var targetOrbit = new SolarOrbit( missionData.name + " splineTarget", orbiter, SolarOrbit.OrbitType.Orbiting, targetMath );

			// TargetOrbit

			var finishJD = targetMath.LastJD;

			targetOrbit.startJD = targetMath.FirstJD;
			targetOrbit.finishJD = finishJD;

			// SolarOrbit fix

			var stopSunJD = targetOrbit.startJD-20.0;
            // The Sun spline is cut 20 days before the target spline starts, and the merge leg
            // fills that gap.
            splineOrbitSun.finishJD = stopSunJD;

            // Spline Correct
            splineBodyMathSun.FinishCorrection( targetMath, targetOrbit.startJD, 300 );

			// Merge

			var mergeFromOrbit = orbiter.OrbitByJD(stopSunJD).bodyMath;

			// The merge is expressed relative to the parent's orbit active at stopSunJD and runs
			// from the Sun spline into targetMath.
			var mergeMath = new TwoPointSplineBodyMath(mergeFromOrbit, splineBodyMathSun, targetMath, stopSunJD, targetOrbit.startJD);
			var mergeOrbit = new SolarOrbit( missionData.name + " merge", orbiter, SolarOrbit.OrbitType.Orbiting, mergeMath );
			mergeOrbit.startJD = stopSunJD;
            mergeOrbit.finishJD = targetOrbit.startJD;

			// Stationary

			var stt = QuaternionD.Inverse(orbiter.GetLocalRotation(finishJD))*((Vector3D)targetMath.GetPosition(finishJD));

			// The target spline's last position is rotated into the parent's body frame at
			// finishJD and converted to longitude, latitude and distance, so the surface point
			// matches where the spline ends.
			double sslon, sslat;
			MathEx.DecartToLonLatDeg( stt, out sslon, out sslat );

			var stationaryMath = new StationaryBodyMath( mergeFromOrbit, sslat, sslon, stt.magnitude );
			
			var stationaryOrbit = new SolarOrbit( missionData.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, stationaryMath, true, 1 );
			stationaryOrbit.startJD = finishJD;
			stationaryOrbit.finishJD = missionData.stopJD;

            return new List<SolarOrbit>()
			{
				launchOrbit, circleOrbit, splineOrbitSun, mergeOrbit, targetOrbit, stationaryOrbit
			};
		}
    }
}
