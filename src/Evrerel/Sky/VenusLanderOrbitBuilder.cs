using System.Collections.Generic;

namespace Evrerel.Sky {
    /// <summary>
    /// A Venus lander: launch, cruise, descent to the site of the mission's latitude and longitude.
    /// The cruise takes 117 days unless the elements' epoch gives the arrival.
    /// </summary>
    public class VenusLanderOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            return Lander(obj, missionData, parent, 117);
        }
    }
}
