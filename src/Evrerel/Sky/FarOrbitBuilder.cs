/*
 * Builds a two-segment chain: a launch made by CreateLaunch up to the first date of a Sun-centred
 * spline read from a file named after obj.name, then that spline.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class FarOrbitBuilder : OrbitBuilder
        {
            public FarOrbitBuilder()
            {
            }

            public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
            {
                BaseSolarObject earth = Objects.earth.baseObject;
                BaseSolarObject sun = Objects.sun.baseObject;

                var spline = new SplineBodyMath("MissionOrbits/" + obj.name + ".bin");
                var splineOrbit = new SolarOrbit(obj.name + " spline", sun, SolarOrbit.OrbitType.Passing, spline);
                splineOrbit.startJD = spline.FirstJD;
                // Kept valid for 3650 days past the last date in the file.
                splineOrbit.finishJD = spline.LastJD + 3650;

                SolarOrbit launch = CreateLaunch(missionData, earth, spline, spline.FirstJD);

                List<SolarOrbit> lst = new List<SolarOrbit>();
                lst.Add(launch);
                lst.Add(splineOrbit);

                return lst;
            }
    }
}
