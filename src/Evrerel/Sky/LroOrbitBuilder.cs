using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky {
    /// <summary>
    /// A lunar orbiter: launch, a translunar arc (4.5 days unless the elements' epoch says
    /// otherwise), then the orbit of the mission's elements about the Moon.
    /// </summary>
    public class LroOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            BaseSolarObject earth = Objects.earth.baseObject;
            SolarObject moon = Objects.moon;
            LaunchBodyMath launch;
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            double arrival = ArrivalJD(missionData, 4.5);
            SolarOrbit lunar = CreateOrbiting(missionData, moon, moon.baseObject.EquatorFrame);
            lunar.startJD = arrival;
            lunar.finishJD = StopJD(missionData);
            var transfer = new ApolloTwoPointBodyMath(earth.orbits[0].bodyMath, launch, lunar.bodyMath, launchOrbit.finishJD, arrival, 0.8);
            SolarOrbit transferOrbit = new SolarOrbit(obj.name + " translunar", earth, SolarOrbit.OrbitType.Passing, transfer, false, 0);
            transferOrbit.startJD = launchOrbit.finishJD;
            transferOrbit.finishJD = arrival;
            return new List<SolarOrbit> { launchOrbit, transferOrbit, lunar };
        }
    }
}
