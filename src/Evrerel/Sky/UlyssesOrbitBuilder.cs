/*
 * Chains four solar legs: launch, then a cruise that reaches Jupiter 490 days after launchJD. Next
 * comes a 60-day spline bend from the cruise path into the polar orbit built from the mission's
 * elements in the ecliptic frame, and then that orbit until StopJD. With launchJD 1000, the bend
 * runs from 1490 to 1550 and the polar orbit starts at 1550.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky {
    /// <summary>
    /// Ulysses: launch, cruise to the Jupiter fly-by (490 days), a 60-day bend out of the
    /// ecliptic, then the polar solar orbit of the mission's elements.
    /// </summary>
    public class UlyssesOrbitBuilder : TransferOrbitBuilder {
        const int JupiterId = 5;

        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            SolarObject jupiter = Objects.Instance.FindSolarObjectById(JupiterId);
            SolarObject sun = Objects.sun;
            LaunchBodyMath launch;
            TwoPointCircleBodyMath cruise;
            double flyby = missionData.launchJD + 490;
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            SolarOrbit cruiseOrbit = Cruise(obj, launch, launchOrbit.finishJD, jupiter.baseObject, flyby, out cruise);
            SolarOrbit polar = CreateOrbiting(missionData, sun, BodyMath.EclipticFrame);
            polar.startJD = flyby + 60;
            polar.finishJD = StopJD(missionData);
            // These 60 days must match polar.startJD and bendOrbit's span, or the legs overlap or
            // leave a gap.
            var bend = new TwoPointSplineBodyMath(sun.baseObject.orbits[0].bodyMath, cruise, polar.bodyMath, flyby, flyby + 60);
            SolarOrbit bendOrbit = new SolarOrbit(obj.name + " jupiter", sun.baseObject, SolarOrbit.OrbitType.Passing, bend, false, 0);
            bendOrbit.startJD = flyby;
            bendOrbit.finishJD = flyby + 60;
            return new List<SolarOrbit> { launchOrbit, cruiseOrbit, bendOrbit, polar };
        }
    }
}
