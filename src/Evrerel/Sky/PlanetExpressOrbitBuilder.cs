/*
 * Builds orbits for three hard-coded mission ids. Two of the ids share one path: a launch from
 * Earth's surface, then a Sun-centred spline bridging to a spline read from a Target.bin file,
 * then a fixed ellipse around the parent from jdEpoch on. The third id is a lander: it takes
 * mission 201601701's orbit at launch time, splines from there onto a stationary surface orbit,
 * and returns early. Any other id throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class PlanetExpressOrbitBuilder : OrbitBuilder
	{
		public PlanetExpressOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var orbiter = parent.baseObject;

			var fromOrbit = orbiter.orbits[0].bodyMath;

			double jdFrom;
			double jdEpoch;

			double e;
			double a;

			double i;
			double w;
			double nodeLng;
			double meanLongEpoch;
			double meanLong;

			// Per-id elements for the final ellipse. jdFrom ends the launch leg 0.07 or 0.082 days
			// after launchJD, and the Sun bridge starts there.
			if( obj.id == 200302201 )
			{
				jdFrom = missionData.launchJD + 0.07;
				jdEpoch = 2453029.475694444;

				e = 0.6166313198345862;
				a = 2.451717010914728e-05;
				i = 60.12885006410812;
				w = 348.2381712832721;
				nodeLng = 271.1628878880574;
				meanLongEpoch = 5.316308857755326;
				meanLong = 0.3288281723245167;
			}
			else if( obj.id == 201601701 )
			{
				jdFrom = missionData.launchJD + 0.082;
				jdEpoch = 2457690.5;

				e = 0.9285606633943351;
				a = 2.450505375719494e-05;
				i = 26.2603371722642;
				w = 72.49682280870314;
				nodeLng = 103.856525409857;
				meanLongEpoch = 106.6902212757678;
				meanLong = 4.084753207679584;
			}
			else if( obj.id == 201601702 )
			{
				// The lander starts on mission 201601701's orbit, so that mission must already
				// exist when this runs.
				var comet = Objects.Instance.FindMissionById(201601701).baseObject;
				jdFrom = missionData.launchJD;

				var jdTo1 = missionData.stopJD - 0.001;

				var cometMath = comet.OrbitByJD(jdFrom).bodyMath;

				// The stationary orbit starts 0.001 days before stopJD, which gives the landing
				// spline an end state to aim at.
				var stPhilae = CreateStationary(missionData, parent);
				stPhilae.startJD = jdTo1;
				stPhilae.finishJD = missionData.stopJD;

				//Mathematical black magic :)
				Vector3D v1;
				Vector3D v2;

				// SetFinishXS returns the two end vectors at jdTo1. v2 is then rotated 20% of the
				// way toward -v1 and lengthened by 1.1, which bends the arrival toward the
				// surface.
				TwoPointSplineBodyMath.SetFinishXS( fromOrbit, stPhilae.bodyMath, jdTo1, out v1, out v2 );
				var rot = QuaternionD.FromToRotation( v2.normalized, -v1.normalized );
				v2 = 1.1*QuaternionD.Slerp( QuaternionD.identity, rot, 0.2 )*v2;

				var landingMath = new TwoPointSplineBodyMath( fromOrbit, cometMath, v1, v2, jdFrom, jdTo1 );
				var landingOrbit = new SolarOrbit( obj.name + " landing", orbiter, SolarOrbit.OrbitType.Orbiting, landingMath );
				landingOrbit.startJD = jdFrom;
				landingOrbit.finishJD = jdTo1;
				landingMath.MaxValidDate = jdTo1;

				return new List<SolarOrbit>()
				{
					landingOrbit, stPhilae
				};
			}
			else
			    throw new InvalidOperationException ("Unknown Planet Express");

			// The ellipse uses the ecliptic frame on both sides, and a is multiplied by
			// 149597870.7 before use. IsRegular(e) sets the orbit's regular flag.
			var math = new BodyMath(
				new Astronomy.Planets.Celestia.EllipticalOrbit(a*149597870.7, e, i, nodeLng, w, meanLongEpoch, meanLong, jdEpoch, false),
				null, BodyMath.EclipticFrame, BodyMath.EclipticFrame );

			var target = new SolarOrbit( missionData.name, orbiter, SolarOrbit.OrbitType.Orbiting, math, OrbitBuilder.IsRegular(e) );
			target.startJD = jdEpoch;

			// Spline Target

			var targetMath = new SplineBodyMath( "MissionOrbits/"+ missionData.name+"Target.bin" );
			var targetStart = new SolarOrbit( missionData.name + " splineTarget", orbiter, SolarOrbit.OrbitType.Passing, targetMath );

			// The Target.bin spline runs from its own FirstJD to jdEpoch, where the ellipse takes
			// over.
			var fromJD = targetMath.FirstJD;
			targetStart.startJD = fromJD;
			targetStart.finishJD = jdEpoch;

			// Launch

			var launchPlanetMath = new LaunchBodyMath(
				earth.orbits[0].bodyMath,
				null,
				missionData.launchJD, jdFrom,
				OrbitBuilder.LaunchLonLatAlt( missionData ), 0 );
			launchPlanetMath.SetAxisCorrection( fromOrbit );

			var launchPlanet = new SolarOrbit( obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchPlanetMath );
			launchPlanet.startJD = missionData.launchJD;
			launchPlanet.finishJD = jdFrom;

			// Spline Sun
            var splineSun = new TwoPointSplineBodyMath( sun.orbits[0].bodyMath, launchPlanetMath, targetMath, jdFrom, fromJD );

			// The Sun-centred bridge runs from jdFrom to the target spline's first date, joining
			// the launch leg's end to the start of targetMath.
			var splineTarget = new SolarOrbit( obj.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, splineSun );
			splineTarget.startJD = jdFrom;
			splineTarget.finishJD = fromJD;

			// The list is in time order: launch, Sun bridge, target spline, ellipse. The ellipse
			// has no finishJD set.
			return new List<SolarOrbit>()
			{
				launchPlanet, splineTarget, targetStart, target
			};
		}
	}
}
