/*
 * Builds an Earth-orbiting object from the mission's orbital elements as three segments. The first
 * is a launch from the site lasting 0.007 days. The second is a one-day merge that blends the
 * launch motion into the element-defined ellipse. The third is that ellipse, kept until the
 * mission stop date. The merge is built from both the launch and the ellipse body maths, so both
 * must exist before it.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.Sky {
public class GeocentricOrbitBuilder : OrbitBuilder
{
  public override List<SolarOrbit> CreateOrbits(SolarObject obj,
    MissionData missionData, SolarObject parent)
  {
    BaseSolarObject earth = Objects.earth.baseObject;
    IBodyMath earthEllipse = earth.orbits[0].bodyMath;
    double launchJD = missionData.launchJD + 0.007;
    double mergeJD = launchJD + 1;
    var od = missionData.OrbitData;
    var orbit = new EllipticalOrbit(
        AstroConstants.Pericenter(od.SemiMajorAxis, od.Eccentricity), od.Eccentricity,
        od.Inclination, od.AscendingNode, od.ArgOfPericenter,
        od.MeanAnomaly, od.Period, od.Epoch);
    var cRotation = new BodyMath(
        orbit, null, BodyMath.EquatorFrame, earthEllipse);
    var rotation = new SolarOrbit(obj.name,
       earth, SolarOrbit.OrbitType.Orbiting, cRotation,
       IsRegular(od.Eccentricity), 1);
    rotation.startJD = mergeJD;
    rotation.finishJD = missionData.stopJD;
    // Launch site 1 passes 56.1 as the last LaunchBodyMath argument; every other site passes 0.
    double launchSiteMinVelInc = missionData.launchSiteID == 1 ?
      56.1 : 0;
    var cLaunch = new LaunchBodyMath(
        earthEllipse, null,
        missionData.launchJD, launchJD, LaunchLonLatAlt(missionData), launchSiteMinVelInc);
    var launch = new SolarOrbit(obj.name + " launch",
       earth, SolarOrbit.OrbitType.Orbiting, cLaunch, false);
    launch.startJD = missionData.launchJD;
    launch.finishJD = launchJD;
    var cMerge = new MergeEllipseBodyMath(
        earthEllipse, cLaunch, cRotation, launchJD, mergeJD);
    var merge = new SolarOrbit(obj.name + " merge",
       earth, SolarOrbit.OrbitType.Orbiting, cMerge, rotation.regularOrbit, 1);
    merge.startJD = launchJD;
    merge.finishJD = mergeJD;
    return new List<SolarOrbit> { launch, merge, rotation };
  }
}

} // Evrerel.Sky
