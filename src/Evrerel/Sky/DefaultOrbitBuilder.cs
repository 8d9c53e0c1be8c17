/*
 * Gives an object a single orbit made by CreateDefault from missionData and parent. obj is never
 * read.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class DefaultOrbitBuilder : OrbitBuilder
        {
            public DefaultOrbitBuilder()
            {
            }

            public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
            {
                List<SolarOrbit> orbits = new List<SolarOrbit>();
                orbits.Add(CreateDefault(missionData, parent));
                return orbits;
            }
    }
}
