/*
 * Builds three trajectory segments in sequence: a launch derived from the start of a Sun-centred
 * spline, that spline, and a Jupiter-centred spline that follows it. Both splines load from binary
 * files named after the mission.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.Sky {
public class GalileoOrbitBuilder : OrbitBuilder
{
  public override List<SolarOrbit> CreateOrbits(SolarObject obj,
    MissionData missionData, SolarObject parent)
  {
    BaseSolarObject earth = Objects.earth.baseObject;
    BaseSolarObject sun = Objects.sun.baseObject;
    BaseSolarObject jupiter = parent.baseObject;
    var sunMath = new SplineBodyMath(
      "MissionOrbits/" + missionData.name + "Sun.bin");
    var solarOrbit = new SolarOrbit(missionData.name + " splineSun", sun,
      SolarOrbit.OrbitType.Passing, sunMath, false, 0.0);
    solarOrbit.startJD = sunMath.FirstJD;
    solarOrbit.finishJD = sunMath.LastJD;
    var launch = CreateLaunch(missionData, earth, sunMath, sunMath.FirstJD);
    var jupiterMath = new SplineBodyMath(
      "MissionOrbits/" + missionData.name + "Jupiter.bin");
    jupiterMath.MaxValidDate = jupiterMath.LastJD;
    var jupiterOrbit = new SolarOrbit(missionData.name + " splineJupiter",
      jupiter, SolarOrbit.OrbitType.Orbiting, jupiterMath, false, 0.0);
    // The Jupiter segment starts exactly at the Sun spline's last date, so the two intervals meet
    // with no gap or overlap.
    jupiterOrbit.startJD = sunMath.LastJD;
    jupiterOrbit.finishJD = jupiterMath.LastJD;
    return new List<SolarOrbit> { launch, solarOrbit, jupiterOrbit };
  }
}

} // Evrerel.Sky
