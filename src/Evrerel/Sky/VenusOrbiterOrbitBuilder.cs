using System.Collections.Generic;

namespace Evrerel.Sky {
    /// <summary>
    /// A Venus orbiter of the early kind (Venera 9-16): launch, cruise, orbit of the mission's elements.
    /// The cruise takes 120 days unless the elements' epoch gives the arrival.
    /// </summary>
    public class VenusOrbiterOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            return Orbiter(obj, missionData, parent, 120);
        }
    }
}
