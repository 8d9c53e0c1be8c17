using System.Collections.Generic;

namespace Evrerel.Sky {
    /// <summary>
    /// A Venus fly-by (Mariner 2, Mariner 5...): launch, cruise to Venus, then the free heliocentric orbit.
    /// The cruise takes 110 days unless the elements' epoch gives the arrival.
    /// </summary>
    public class VenusPassingOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            return Flyby(obj, missionData, parent, 110);
        }
    }
}
