using System.Collections.Generic;

namespace Evrerel.Sky {
    /// <summary>
    /// A mission fixed on its parent's surface at the data's latitude and longitude.
    /// </summary>
    public class StationaryOrbitBuilder : OrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            return new List<SolarOrbit> { CreateStationary(missionData, parent) };
        }
    }
}
