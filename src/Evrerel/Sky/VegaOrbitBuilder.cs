using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky {
    /// <summary>
    /// Vega 1 and 2: launch, cruise to the Venus fly-by (about 180 days, where the landers
    /// separated), then the free heliocentric orbit that carried them to comet Halley.
    /// </summary>
    public class VegaOrbitBuilder : TransferOrbitBuilder {
        const int VenusId = 2;

        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            SolarObject venus = Objects.Instance.FindSolarObjectById(VenusId) ?? parent;
            LaunchBodyMath launch;
            TwoPointCircleBodyMath cruise;
            double flyby = missionData.launchJD + 180;
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            SolarOrbit cruiseOrbit = Cruise(obj, launch, launchOrbit.finishJD, venus.baseObject, flyby, out cruise);
            return new List<SolarOrbit> { launchOrbit, cruiseOrbit, AfterFlyby(obj, cruise, flyby, StopJD(missionData)) };
        }
    }
}
