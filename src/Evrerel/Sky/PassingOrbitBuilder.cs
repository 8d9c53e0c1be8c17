using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class PassingOrbitBuilder : OrbitBuilder
    {
        public PassingOrbitBuilder()
        {
        }

        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var result = new List<SolarOrbit>();
            // One stationary-style point at data.Orbit parent radii, with no time limits set.
            result.Add(CreatePassing(missionData, parent));
            return result;
        }
    }
}
