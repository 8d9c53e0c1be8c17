/*
 * Assembles five consecutive Earth-relative segments: a launch, a two-point pass into a halo
 * motion, the halo itself, a bridging spline, and a spline loaded from a file. The halo's centre
 * and radius are callbacks assigned after it is built. Between departure1JD and insertion2JD2 they
 * blend smoothly from the first Lagrange position coefficient to the second. Each segment's finish
 * date is the next one's start. The halo's finish is set last, once pass2's start has been
 * computed from the spline's first date.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.Sky {

public class GenesisOrbitBuilder : OrbitBuilder
{
  public override List<SolarOrbit> CreateOrbits(SolarObject obj,
    MissionData missionData, SolarObject parent)
  {
    BaseSolarObject earth = Objects.earth.baseObject;
    IBodyMath earthEllipse = earth.orbits[0].bodyMath;
    double haloJD = 2452230;
    double insertion2JD = 2453128;
    double launchJD = missionData.launchJD + 0.05;
    double departure2JD = haloJD - 30;
    // The departure2JD to insertion2JD span is split into 5.75 units. Departure1JD sits at 5 units
    // and insertion2JD2 at 6.5 units, past insertion2JD. Here the span is 928 days, so a unit is
    // about 161.4 days and insertion2JD2 lands about 121 days after insertion2JD.
    double dist = (insertion2JD - departure2JD) / 5.75;
    double departure1JD = departure2JD + 5 * dist;
    double insertion2JD2 = departure2JD + 6.5 * dist;
    var cLaunch = new LaunchBodyMath(
        earthEllipse, null,
        missionData.launchJD, launchJD, LaunchLonLatAlt(missionData), 0);
    var launch = new SolarOrbit(obj.name + " launch",
       earth, SolarOrbit.OrbitType.Orbiting, cLaunch, false);
    launch.startJD = missionData.launchJD;
    launch.finishJD = launchJD;
    var splineMath = new SplineBodyMath("MissionOrbits/" + missionData.name + ".bin");
    var spline = new SolarOrbit(obj.name + " spline", earth,
      SolarOrbit.OrbitType.Passing, splineMath, false);
    // The loaded spline is entered 15 days after its first sample, and pass2 starts 15 days before
    // it, giving a 30-day blend.
    double departure2sJD = splineMath.FirstJD + 15;
    spline.startJD = departure2sJD;
    spline.finishJD = splineMath.LastJD;
    double coef1 = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, 1);
    double radius = 23481.065876628472 * (1 - coef1) * 0.5;
    splineMath.MaxValidDate = splineMath.LastJD;
    var halo = new HaloBodyMath(earthEllipse, departure2JD, coef1, radius, -dist);
    var haloOrbit = new SolarOrbit(obj.name + " halo1", earth,
      SolarOrbit.OrbitType.Orbiting, halo, false);
    haloOrbit.startJD = departure2JD;
    var pass1Math = new ApolloTwoPointBodyMath(earthEllipse,
      launch.bodyMath, halo, launchJD, departure2JD);
    var pass1 = new SolarOrbit(obj.name + " pass1", earth,
      SolarOrbit.OrbitType.Passing, pass1Math, false);
    pass1.startJD = launchJD;
    pass1.finishJD = departure2JD;
    double coef2 = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, 2);
    // The centre holds coef1 before the transition and coef2 after it. In between, a cosine ease
    // is used: at the midpoint t is 0.5, giving the average of the two coefficients.
    halo.GetCenter = (double jd) => {
      if (jd < departure1JD) return coef1;
      if (jd > insertion2JD2) return coef2;
      double t = (jd - departure1JD) / (insertion2JD2 - departure1JD);
      t = Math.Cos(Math.PI * (1 - t)) * 0.5 + 0.5;
      return coef1 * (1 - t) + coef2 * t;
    };
    // The radius is unchanged at both ends of the transition and dips smoothly to 65% at its
    // midpoint. There the distance term equals half the span, so t becomes 1.
    halo.GetRadius = (double jd) => {
      if (jd < departure1JD) return radius;
      if (jd > insertion2JD2) return radius;
      double t = Math.Min(jd - departure1JD, insertion2JD2 - jd) * 2 / (insertion2JD2 - departure1JD);
      t = Math.Cos(Math.PI * (1 - t)) * 0.5 + 0.5;
      return radius * (1 - t * 0.35);
    };
    double departure1sJD = splineMath.FirstJD - 15;
    var pass2Math = new TwoPointSplineBodyMath(earthEllipse,
      halo, splineMath, departure1sJD, departure2sJD);
    var pass2 = new SolarOrbit(obj.name + " pass2", earth,
      SolarOrbit.OrbitType.Passing, pass2Math, false);
    pass2.startJD = departure1sJD;
    pass2.finishJD = departure2sJD;
    haloOrbit.finishJD = departure1sJD;
    return new List<SolarOrbit> { launch, pass1, haloOrbit, pass2, spline };
  }
}

} // Evrerel.Sky
