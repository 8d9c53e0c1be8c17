/*
 * Builds one orbiting segment from the mission's Keplerian OrbitData, expressed in the parent's
 * equator frame via CreateOrbiting.
 */
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class OrbitingOrbitBuilder : OrbitBuilder
    {
        public OrbitingOrbitBuilder()
        {
        }

        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var result = new List<SolarOrbit>();
            result.Add(CreateOrbiting(missionData, parent, parent.baseObject.EquatorFrame));
            return result;
        }
    }
}
