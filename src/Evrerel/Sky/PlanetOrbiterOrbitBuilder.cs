/*
 * Builds a three-leg orbiter mission from two data files named after the mission. The first leg is
 * a Sun-centred spline from <name>.bin, preceded by a launch leg that ends at the spline's first
 * date. The last leg is a sequence of ellipses around the parent, read from <name>Elements.txt,
 * starting at the spline's last date.
 */
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class PlanetOrbiterOrbitBuilder : OrbitBuilder
    {
		public PlanetOrbiterOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var orbiter = parent.baseObject;

            // Launch

            var splineSun = new SplineBodyMath( "MissionOrbits/"+ missionData.name+".bin" );

            var splineSunOrbit = new SolarOrbit( missionData.name + " spline", sun, SolarOrbit.OrbitType.Passing, splineSun );

            splineSunOrbit.startJD = splineSun.FirstJD;
			splineSunOrbit.finishJD = splineSun.LastJD;

			var launchOrbit = CreateLaunch( missionData, earth, splineSun, splineSun.FirstJD );

			var orbitMath = new MultiEllipseBodyMath( "MissionOrbits/"+ missionData.name+"Elements.txt" );

			var targetOrbit = new SolarOrbit( missionData.name + " ellipses", orbiter, SolarOrbit.OrbitType.Orbiting, orbitMath, OrbitBuilder.IsRegular(orbitMath.MaxEccentricity), 1 );
			targetOrbit.startJD = splineSun.LastJD;
			// This call must come after orbitMath is created, because it blends the spline's end
			// at LastJD into the ellipses, using a parameter of 0.5.
			splineSun.FinishCorrection(orbitMath, splineSun.LastJD, 0.5f );

			// Only id 200403001 gets an end date, set to the last ellipse date. Other ids leave
			// finishJD unset.
			if( obj.id == 200403001)
			{
				orbitMath.MaxValidDate = orbitMath.LastJD;
				targetOrbit.finishJD = orbitMath.LastJD;
			}

            return new List<SolarOrbit>()
			{
				launchOrbit, splineSunOrbit, targetOrbit
			};
		}
    }
}
