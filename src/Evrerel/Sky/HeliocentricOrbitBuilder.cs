/*
 * Builds a launch, a spline loaded from a binary file, and Sun-centred ellipses read from an
 * elements text file that continue after the spline. The spline is corrected against the ellipses
 * at its last date before the launch is derived from it.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.Sky {
public class HeliocentricOrbitBuilder : OrbitBuilder
{
  public override List<SolarOrbit> CreateOrbits(SolarObject obj,
    MissionData missionData, SolarObject parent)
  {
    BaseSolarObject earth = Objects.earth.baseObject;
    BaseSolarObject sun = Objects.sun.baseObject;
    BaseSolarObject parentBody = sun;
    // These two ids place the spline relative to Earth; every other id uses the Sun.
    if (obj.id == 200604701 ||
        obj.id == 200604702)
    {
      parentBody = earth;
    }
    var splineMath = new SplineBodyMath(
      "MissionOrbits/" + obj.name + ".bin");
    var spline = new SolarOrbit(obj.name + " spline",
      parentBody, SolarOrbit.OrbitType.Orbiting, splineMath, false);
    spline.startJD = splineMath.FirstJD;
    spline.finishJD = splineMath.LastJD;
    var ellipseMath = new MultiEllipseBodyMath(
      "MissionOrbits/" + obj.name + "Elements.txt");
    var ellipses = new SolarOrbit(obj.name + " ellipses",
      sun, SolarOrbit.OrbitType.Orbiting, ellipseMath,
      IsRegular(ellipseMath.MaxEccentricity), 1);
    ellipses.startJD = splineMath.LastJD;
    // Id 200500101 runs the ellipses to the mission stop date; all others run 365 days past the
    // last element date.
    if (obj.id == 200500101)
    {
      ellipses.finishJD = missionData.stopJD;
    }
    else
    {
      ellipses.finishJD = ellipseMath.LastJD + 365;
    }
    splineMath.FinishCorrection(ellipseMath, splineMath.LastJD, 10);
    var launch = CreateLaunch(missionData, earth, splineMath, splineMath.FirstJD);
    return new List<SolarOrbit> { launch, spline, ellipses };
  }
}

} // Evrerel.Sky
