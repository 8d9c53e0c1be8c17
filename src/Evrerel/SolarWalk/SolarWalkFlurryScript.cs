/*
 * Derives from FlurryScript and assigns its ApiKey in the constructor.
 */
using UnityEngine;

namespace Evrerel.SolarWalk
{
    public class SolarWalkFlurryScript : FlurryScript
    {
        public SolarWalkFlurryScript()
        {
            ApiKey = "YOUR_FLURRY_API_KEY";
        }
    }
}
