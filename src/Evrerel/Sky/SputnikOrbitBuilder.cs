/*
 * Chains three legs for an Earth satellite. The first is the launch leg from Launch. The second is
 * a one-day merge in which MergeEllipseBodyMath blends the launch path into the orbit built from
 * the mission's elements in Earth's equator frame. The third is that orbit until StopJD. Each leg
 * starts at the previous one's finishJD: a launch ending at JD 100.0 gives the merge 100.0 to
 * 101.0 and the orbit from 101.0 on.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky {
    /// <summary>
    /// An early Earth satellite: launch, then the orbit of the mission's elements (Earth
    /// equator) until it decays at stopJD.
    /// </summary>
    public class SputnikOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            LaunchBodyMath launch;
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            SolarObject earth = Objects.earth;
            SolarOrbit orbit = CreateOrbiting(missionData, earth, BodyMath.EquatorFrame);
            double mergeEnd = launchOrbit.finishJD + 1;
            var merge = new MergeEllipseBodyMath(earth.baseObject.orbits[0].bodyMath, launch, orbit.bodyMath, launchOrbit.finishJD, mergeEnd);
            SolarOrbit mergeOrbit = new SolarOrbit(obj.name + " merge", earth.baseObject, SolarOrbit.OrbitType.Orbiting, merge, orbit.regularOrbit, 0);
            mergeOrbit.startJD = launchOrbit.finishJD;
            mergeOrbit.finishJD = mergeEnd;
            orbit.startJD = mergeEnd;
            orbit.finishJD = StopJD(missionData);
            return new List<SolarOrbit> { launchOrbit, mergeOrbit, orbit };
        }
    }
}
