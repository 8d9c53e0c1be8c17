/*
 * Builds a single Earth orbit for id 0 that settles over one day, starting one period after
 * launch. During that day the pericenter moves from 6562.13 to 6586 and the eccentricity from 0 to
 * the mission's value. Both then hold until stopJD. Any other id throws.
 */
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class SantaOrbitBuilder : OrbitBuilder
    {
        public SantaOrbitBuilder()
        {
        }

		public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
        {
            var earth = Objects.earth.baseObject;

            double a, e, i, w, p, t;

            if( obj.id == 0 )
            {
                a = 6586;
				e = missionData.OrbitData.Eccentricity;
				i = missionData.OrbitData.Inclination;
				p = missionData.OrbitData.Period;
				t = missionData.stopJD;

                w = 279;
            }
            else
                throw new System.InvalidOperationException("Unknown Santa");

			var dynMath = new DynamicEllipseBodyMath( new Astronomy.Planets.Celestia.EllipticalOrbit(a, e, i, w, 0, 0, p, 2436116.5, false), BodyMath.EquatorFrame );

			var startGeoJD = missionData.launchJD+p;

			// k is the number of days since startGeoJD, clamped to 0..1. Half a day in, k is 0.5,
			// giving a pericenter of 6574.065 and eccentricity e/2.
			dynMath.GetPericenter = jd => { var k = MathEx.clamp01(jd-startGeoJD); return a*k+6562.13*(1-k); };
			dynMath.GetEccentricity = jd => {
				var k = MathEx.clamp01(jd-startGeoJD);
				return e*k;
			};
			dynMath.CalculateDynamicPeriods(startGeoJD, startGeoJD+1);
			dynMath.MaxValidDate = t;

			var target = new SolarOrbit( obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, dynMath, OrbitBuilder.IsRegular(e) );

			target.startJD = startGeoJD;
			target.finishJD = t;

            return new List<SolarOrbit>()
			{
				target
			};
		}

	}
}
