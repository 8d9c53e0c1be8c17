/*
 * Builds a Sun-centred spline loaded from a file named after the object, a launch tied to the
 * spline's first date, and a final arc. The arc runs from the spline's last state to the parent
 * body at a fixed arrival date. It is defined by start and end positions and velocities.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.Sky {
public class HayabusaOrbitBuilder : OrbitBuilder
{
  public override List<SolarOrbit> CreateOrbits(SolarObject obj,
    MissionData missionData, SolarObject parent)
  {
    BaseSolarObject earth = Objects.earth.baseObject;
    BaseSolarObject sun = Objects.sun.baseObject;
    BaseSolarObject itokawa = parent.baseObject;
    double arrivalJD = 2458300;
    var splineMath = new SplineBodyMath(
      "MissionOrbits/" + obj.name + ".bin");
    var solarOrbit = new SolarOrbit(obj.name + " spline",
      sun, SolarOrbit.OrbitType.Passing, splineMath, false);
    solarOrbit.startJD = splineMath.FirstJD;
    solarOrbit.finishJD = splineMath.LastJD;
    var launch = CreateLaunch(missionData, earth, splineMath, splineMath.FirstJD);
    Vector3D p0, v0, p1, v1;
    TwoPointSplineBodyMath.SetStartXS(sun.orbits[0].bodyMath,
      splineMath, splineMath.LastJD, out p0, out v0);
    TwoPointSplineBodyMath.SetFinishXS(sun.orbits[0].bodyMath,
      itokawa.orbits[0].bodyMath , arrivalJD, out p1, out v1);
    // The end point is shortened along its own direction by the parent's radius times
    // MagicStationaryLift, so the arc stops short of that point.
    p1 -= p1.normalized * itokawa.Radius * MagicStationaryLift;
    var circleMath = new TwoPointCircleBodyMath(p0, p1, v0, v1,
      splineMath.LastJD, arrivalJD);
    // The arc's math is capped at the arrival date, which is also the segment's finish.
    circleMath.MaxValidDate = arrivalJD;
    var circOrbit = new SolarOrbit(obj.name + " circle",
      sun, SolarOrbit.OrbitType.Orbiting, circleMath, false);
    circOrbit.startJD = splineMath.LastJD;
    circOrbit.finishJD = arrivalJD;
    return new List<SolarOrbit> { launch, solarOrbit, circOrbit };
  }
}

} // Evrerel.Sky
