using System.Collections.Generic;

namespace Evrerel.Sky {
    /// <summary>
    /// A Mars orbiter: launch, cruise, orbit of the mission's elements.
    /// The cruise takes 203 days unless the elements' epoch gives the arrival.
    /// </summary>
    public class MarsOrbiterOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            return Orbiter(obj, missionData, parent, 203);
        }
    }
}
