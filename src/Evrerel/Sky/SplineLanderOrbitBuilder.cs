/*
 * Builds lander legs for two ids from a <name>.bin spline around an orbiter body. The spline's
 * start is corrected onto the carrier mission's orbit at its first date, blending over half the
 * leg. For id 199706103, the spline stops offset days early, and a LandingBodyMath carries the
 * lander onto a stationary point held for 0.05 days. For id 200500104, the spline's end is pulled
 * to 0.85 of the orbiter's radius along its starting direction. Any other id throws.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class SplineLanderOrbitBuilder : OrbitBuilder
	{
		public SplineLanderOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
		{
			var parentSolar = parent;
			SolarObject orbiterSolar = null;

			int landerOrbit = 0;
			double offset = 0;

			if( obj.id == 199706103 )
			{
				// For this id the spline is around solar object 6 rather than the parent, while
				// the landing leg below uses the parent's first orbit.
				orbiterSolar = Objects.Instance.FindSolarObjectById(6);
				landerOrbit = 199706101;
				offset = 0.1225;
			}
			else if( obj.id == 200500104 )
			{
				orbiterSolar = parentSolar;
				landerOrbit = 200500101;
			}
            else
                throw new InvalidOperationException ("Unknown Spline Lander");

			var orbiter = orbiterSolar.baseObject;

			// Spline Orbit

			var splineMath = new SplineBodyMath( "MissionOrbits/"+ obj.name + ".bin" );
			var splineOrbit = new SolarOrbit( obj.name + " spline", orbiter, SolarOrbit.OrbitType.Passing, splineMath );
			splineOrbit.startJD = missionData.launchJD;

			// With offset 0.1225, the spline orbit ends 0.1225 days before its data does.
			// MaxValidDate still reaches LastJD, so the landing leg can sample the spline up to
			// its end.
			var toJD = splineMath.LastJD-offset;
			splineOrbit.finishJD = toJD;
			splineMath.MaxValidDate = splineMath.LastJD;

			// Spline Correct

			var orbiterParent = Objects.Instance.FindMissionById(landerOrbit);
			// dt is half the span from the first data point to finishJD; for example, a span of 2
			// days gives 1.
			var dt = (splineOrbit.finishJD-splineMath.FirstJD)/2;
			splineMath.StartCorrection( orbiterParent.baseObject.OrbitByJD(splineMath.FirstJD).bodyMath, splineMath.FirstJD, dt );

			if( obj.id == 199706103 )
			{
				var stationaryOrbit = CreateStationary( missionData, parent );
				stationaryOrbit.startJD = splineMath.LastJD;
				stationaryOrbit.finishJD = splineMath.LastJD+0.05;

				var landingMath = new LandingBodyMath( parentSolar.baseObject.orbits[0].bodyMath, splineMath, stationaryOrbit.bodyMath, toJD, splineMath.LastJD );

				var landingOrbit = new SolarOrbit( obj.name + " landing", parentSolar.baseObject, SolarOrbit.OrbitType.Orbiting, landingMath );
				landingOrbit.startJD = toJD;
				landingOrbit.finishJD = splineMath.LastJD;

	            return new List<SolarOrbit>()
				{
					splineOrbit, landingOrbit, stationaryOrbit
				};
			}
			else if( obj.id == 200500104 )
			{
				// The end target is the orbiter's position at LastJD plus the spline's starting
				// direction, scaled to 0.85 of the orbiter's radius.
				var dir = splineMath.GetPosition(splineMath.FirstJD).normalized*orbiter.Radius*0.85;
				splineMath.FinishCorrection( orbiter.GetPosition(splineMath.LastJD, Vector3D.zero)+dir, splineMath.LastJD, dt );
			}

            // For id 200500104, only the corrected spline leg is returned.
            return new List<SolarOrbit>()
			{
				splineOrbit
			};
		}
	}
}
