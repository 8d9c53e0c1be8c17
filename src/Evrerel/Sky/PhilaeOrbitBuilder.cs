/*
 * Builds the orbit sequence for a lander that descends from its carrier's orbit onto the parent
 * body. The sequence is a spline from the carrier to the first touch point, three splines between
 * hard-coded touch points, then a fixed surface position until the mission stop date. The public
 * entry point subscribes to the parent's OrbitsNeedToUpdate event. Whenever the parent's orbits
 * change, the whole list is rebuilt against the parent's new first orbit and assigned to the
 * lander's orbits.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class PhilaeOrbitBuilder : OrbitBuilder
    {
        public PhilaeOrbitBuilder()
        {
        }

        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
		{
			parent.baseObject.OrbitsNeedToUpdate += delegate
			{
				obj.baseObject.orbits = CreateOrbits(missionData, parent);
			};
			return CreateOrbits(missionData, parent);
		}

		List<SolarOrbit> CreateOrbits(MissionData missionData, SolarObject parent)
		{
			var earth = Objects.earth.baseObject;
			var sun = Objects.sun.baseObject;
			var orbiter = parent.baseObject;
			var orbiterMission = Objects.Instance.MissionByName("Rosetta").baseObject;

			var fromOrbit = orbiter.orbits[0].bodyMath;
			var dateJD = missionData.launchJD;

			// Each row holds a Julian date in x, then longitude, latitude and a radius value, as
			// the column comment says. Rows must stay in time order because each pair of
			// consecutive rows bounds one spline.
			var landingCoordinates = new Vector4D[] {
				//t,	lon		lat		rad
				new Vector4D(2456974.1486574076d, -14.3, -11.6, 2.3825 ),
				new Vector4D(2456974.1805555555d, -2.0, -8.0, 2.42),
				new Vector4D(2456974.22599537d, 3.8, 3.8, 2.544 ),
				new Vector4D(2456974.2300578705d, 5.6, 5.6, 2.531)
			};

			var v0 = new Vector3D[landingCoordinates.Length];
			var v1 = new Vector3D[landingCoordinates.Length];
			var heights = new double[landingCoordinates.Length];

			// v0 is the direction of each point in the parent's rotating frame at that row's time.
			// heights scales w by MagicStationaryLift and divides by 6371. v1 is v0 multiplied by
			// that height.
			for( int i = 0; i != 4; i++ )
			{
				v0[i] = orbiter.GetLocalRotation( landingCoordinates[i].x ) * MathEx.LonLatDegToDecart( landingCoordinates[i].y, landingCoordinates[i].z );
				heights[i] = OrbitBuilder.MagicStationaryLift *landingCoordinates[i].w/6371d;
				v1[i] = v0[i]*heights[i];
			}

			// These are tangent scale factors. Entry 0 shapes the arrival at the first point, and
			// entries 1 to 3 shape the tangents of each following hop.
			var ndelta = new double[]{ 1e-2, 1e-2, 0.7e-2, 1e-2 };

			//Landing orbits
			var fromOrbit0 = new TwoPointSplineBodyMath( fromOrbit, orbiterMission.OrbitByJD(dateJD).bodyMath, v1[0], -v0[0] * ndelta[0], dateJD, landingCoordinates[0].x );
			// The first leg leaves the Rosetta mission's orbit at launchJD and ends at the first
			// touch point, arriving along -v0[0] scaled by ndelta[0], that is, moving inward.
			var targetOrbit0 = new SolarOrbit( missionData.name + " landing", orbiter, SolarOrbit.OrbitType.Passing, fromOrbit0 );
			targetOrbit0.startJD = dateJD;
			targetOrbit0.finishJD = landingCoordinates[0].x;

			var res = new List<SolarOrbit>() { targetOrbit0 };

			// For the hop from point i to point i+1, the rotation between their directions turns
			// v0[i] into the outgoing tangent. Its inverse turns -v0[i+1] into the incoming
			// tangent, and both are scaled by ndelta[i+1].
			for( int i = 0; i != 3; i++ )
			{
				var q0 = QuaternionD.FromToRotation( v0[i], v0[i + 1] );

				var to = q0*v0[i]* ndelta[i + 1];
				var from = QuaternionD.Inverse(q0)*(-v0[i + 1])* ndelta[i + 1];

				var fromOrbit1 = new TwoPointSplineBodyMath( fromOrbit, v1[i], to, v1[i+1], from, landingCoordinates[i].x, landingCoordinates[i+1].x );
				var targetOrbit1 = new SolarOrbit( missionData.name + " spline " + (i+1), orbiter, SolarOrbit.OrbitType.Passing, fromOrbit1 );
				targetOrbit1.startJD = landingCoordinates[i].x;
                targetOrbit1.finishJD = landingCoordinates[i+1].x;
				fromOrbit1.MaxValidDate = landingCoordinates[i + 1].x;
				res.Add( targetOrbit1 );
			}

			// The lander rests at the last row's latitude (z) and longitude (y), at its scaled
			// height, until stopJD.
			var philaeMath = new StationaryBodyMath( fromOrbit, landingCoordinates[3].z, landingCoordinates[3].y, heights[3] );
			var philaeTarget = new SolarOrbit( missionData.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, philaeMath, true, 1 );
			philaeTarget.startJD = landingCoordinates[3].x;
			philaeTarget.finishJD = missionData.stopJD;
			res.Add( philaeTarget );

			return res;
        }
    }
}
