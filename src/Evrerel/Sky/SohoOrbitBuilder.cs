/*
 * Builds a mission from three legs: a launch, a Sun-centred spline read from <name>.bin starting
 * 0.07 days after launch, and an open-ended Lagrange-point orbit. The Lagrange orbit is computed
 * from the Sun's and Earth's first orbits and takes over at the spline's last date.
 */
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class SohoOrbitBuilder : OrbitBuilder
    {
        public SohoOrbitBuilder()
        {
        }

		public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;

            var splineBodyMath = new SplineBodyMath( "MissionOrbits/"+ obj.name +".bin" );
            var splineOrbit = new SolarOrbit( obj.name + " spline", sun, SolarOrbit.OrbitType.Passing, splineBodyMath );
            
			var fromJD = missionData.launchJD+0.07;
			splineOrbit.startJD = fromJD;
			splineOrbit.finishJD = splineBodyMath.LastJD;

			var launchOrbit = CreateLaunch(missionData, earth, splineBodyMath, fromJD  );

			// The Lagrange math must exist before FinishCorrection, which blends the spline's end
			// at LastJD into it using a parameter of 10. The Lagrange orbit has no finishJD set.
			var lagrangeMath = new LagrangeBodyMath( sun.orbits[0].bodyMath, earth.orbits[0].bodyMath, 3.0032888285434113e-06, 1, 1 );

			var lagrange = new SolarOrbit( obj.name + " lagrange", sun, SolarOrbit.OrbitType.Orbiting, lagrangeMath, true );
			lagrange.startJD = splineOrbit.finishJD;

			// Spline Sun
			splineBodyMath.FinishCorrection( lagrangeMath, splineBodyMath.LastJD, 10 );

            return new List<SolarOrbit>()
			{
				launchOrbit, splineOrbit, lagrange
			};
		}
    }
}
