/*
 * Builds a cruise-then-orbit chain for a Saturn flight from three data files named after obj.name.
 * A Sun-centred spline is followed by a Saturn-centred spline that starts where the Sun spline
 * ends. A run of Saturn ellipses then starts where the Saturn spline ends. CreateLaunch joins the
 * launch site to the start of the Sun spline.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class CassiniOrbitBuilder : OrbitBuilder
    {
            public CassiniOrbitBuilder()
            {
            }

            public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
            {
                BaseSolarObject earth = Objects.earth.baseObject;
                BaseSolarObject sun = Objects.sun.baseObject;

                BaseSolarObject saturn = Objects.Instance.SolarObjectByTag("Saturn").baseObject;

                var splineSun = new SplineBodyMath("MissionOrbits/" + obj.name + "Sun.bin");
                var splineOrbitSun = new SolarOrbit(obj.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, splineSun);
                splineOrbitSun.startJD = splineSun.FirstJD;
                splineOrbitSun.finishJD = splineSun.LastJD;

                var splineSaturn = new SplineBodyMath("MissionOrbits/" + obj.name + "Saturn.bin");
                var splineOrbitSaturn = new SolarOrbit(obj.name + " splineSaturn", saturn, SolarOrbit.OrbitType.Passing, splineSaturn);
                // Starts at the Sun spline's LastJD, not its own first date, so the Sun file sets
                // this hand-over.
                splineOrbitSaturn.startJD = splineSun.LastJD;
                splineOrbitSaturn.finishJD = splineSaturn.LastJD;

                SolarOrbit launch = CreateLaunch(missionData, earth, splineSun, splineSun.FirstJD);

                var ellSaturn = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "Elements.txt");
                var ellSaturnOrbit = new SolarOrbit(obj.name + " ellipses", saturn, SolarOrbit.OrbitType.Orbiting, ellSaturn, IsRegular(ellSaturn.MaxEccentricity), 1);
                ellSaturnOrbit.startJD = splineSaturn.LastJD;
                // Kept valid for 365 days past the last recorded ellipse.
                ellSaturnOrbit.finishJD = ellSaturn.LastJD + 365;


                // Four segments in time order.
                List<SolarOrbit> lst = new List<SolarOrbit>();
                lst.Add(launch);
                lst.Add(splineOrbitSun);
                lst.Add(splineOrbitSaturn);
                lst.Add(ellSaturnOrbit);

                return lst;
            }
    }
}
