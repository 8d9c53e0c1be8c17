using System.Collections.Generic;

namespace Evrerel.Sky {
    /// <summary>
    /// A Venus orbiter (Venus Express, Magellan...): launch, cruise, orbit of the mission's elements.
    /// The cruise takes 153 days unless the elements' epoch gives the arrival.
    /// </summary>
    public class VenusExpressOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            return Orbiter(obj, missionData, parent, 153);
        }
    }
}
