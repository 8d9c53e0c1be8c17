/*
 * Assembles a seven-segment trajectory. It starts with a launch, then a two-point pass into a halo
 * about a blended Lagrange position, then a bridging spline. Next come Earth-centred ellipses
 * whose eccentricity changes at listed epochs, a second bridging spline, and finally a Sun-centred
 * ellipse aimed at the object with id 1000032. The dynamic ellipses get their shape, plane,
 * anomaly and correction from callbacks assigned after construction. The corrections are computed
 * from positions sampled at moonJD and giacJD. Each bridging spline is built from the fully
 * configured body maths on either side, so it must come after those callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.Sky {

public class ICEOrbitBuilder : OrbitBuilder
{
  public override List<SolarOrbit> CreateOrbits(SolarObject obj,
    MissionData missionData, SolarObject parent)
  {
    BaseSolarObject earth = Objects.earth.baseObject;
    BaseSolarObject sun = Objects.sun.baseObject;
    BaseSolarObject moon = Objects.moon.baseObject;
    BaseSolarObject giacobini = Objects.Instance.FindSolarObjectById(
      1000032).baseObject;
    IBodyMath earthBody = earth.orbits[0].bodyMath;
    IBodyMath sunBody = sun.orbits[0].bodyMath;
    IBodyMath moonBody = moon.orbits[0].bodyMath;
    IBodyMath giacobiniBody = giacobini.orbits[0].bodyMath;
    double launchJD = missionData.launchJD + 0.07;
    double haloJD = launchJD + 40;
    double departure1JD = 2445079;
    double insertion2JD = 2445296.5;
    double moonJD = 2445691.2805555556;
    double giacJD = 2446319.95972222240;
    double eta = 0.7853981633974483;
    // The halo completes 8 - eta/2π cycles between haloJD and departure1JD.
    double haloPeriod = (departure1JD - haloJD) / (8 - eta / (2 * Math.PI));
    double haloRadius = 100;
    double coef1 = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, 1);
    double coef2 = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, 2);
    Vector3D p0, v0;
    TwoPointSplineBodyMath.SetStartXS(earthBody, moonBody, moonJD, out p0, out v0);
    Vector3D mp0, mv0;
    TwoPointSplineBodyMath.SetStartXS(sunBody, earthBody, moonJD, out mp0, out mv0);
    Vector3D gp0, gv0;
    TwoPointSplineBodyMath.SetStartXS(sunBody, giacobiniBody,
      giacJD, out gp0, out gv0);
    var halo = new HaloBodyMath(earthBody, haloJD, coef1, haloRadius, haloPeriod, eta);
    // The centre wobbles by 3% of the coef1-to-coef2 gap, with a period of two halo periods. After
    // departure1JD it also eases from coef1 towards coef2, and u reaches 1 at insertion2JD.
    halo.GetCenter = (double jd) => {
      double t = (jd - haloJD) / haloPeriod;
      double u = 0;
      if (jd > departure1JD)
      {
        u = (jd - departure1JD) / (insertion2JD - departure1JD);
        u = 0.5 - 0.5 * Math.Cos(u * Math.PI);
      }
      return coef1 + (coef2 - coef1) * (u + Math.Cos(Math.PI * t) * 0.03);
    };
    var haloOrbit = new SolarOrbit(obj.name + " halo", earth,
      SolarOrbit.OrbitType.Orbiting, halo, false);
    QuaternionD toPow2 = QuaternionD.AngleAxis(5.340707511102648, Vector3D.up);
    Vector3D distantPoint = earthBody.GetPosition(launchJD);
    double distantPointFactor = 1.1;
    // The first apogee is Earth's launch-date direction, rotated about the up axis and scaled by
    // 1.1. The third is perpendicular to it in the horizontal plane, with a fixed length.
    Vector3D apogee1 = toPow2 * distantPoint.normalized * distantPointFactor;
    Vector3D apogee2 = Vector3D.Cross(apogee1, Vector3D.up);
    Vector3D apogee3 = apogee2.normalized * 104.71975511965978;
    // The pass may drift up to 5 in azimuth and 10 in time while joining the halo at haloJD.
    var pass = new ApolloTwoPointBodyMath(
      earthBody, apogee1, apogee3, halo, launchJD, insertionJD: haloJD,
      maxAzimuthDrift: 5,
      maxTimeDrift: 10);
    var pass1 = new SolarOrbit(obj.name + " pass", earth,
      SolarOrbit.OrbitType.Orbiting, pass, false);
    pass1.startJD = launchJD;
    pass1.finishJD = haloJD;
    haloOrbit.startJD = haloJD;
    haloOrbit.finishJD = insertion2JD;
    var launch = CreateLaunch(missionData, earth, pass1.bodyMath, launchJD);
    double perigee = 23481.065876628472;
    double[] aposJD =
    {
      2445325.5,
      2445427.0,
      2445445.5,
      2445608.5,
      2445625.5,
      2445693.5
    };
    // Apoapses alternate between a Lagrange-scaled distance and a fixed value, one per entry of
    // aposJD, and are looked up by epoch index.
    double[] apoapses =
    {
      perigee * (coef2 - 1), 85.0,
      perigee * (coef2 - 1), 80.0,
      perigee * (coef2 - 1), 90.0,
    };
    double spaceportPeri = 3;
    double[] spaceportAposJD =
    {
      2445371.0,
      2445664.0
    };
    Vector3D haloPos = halo.GetPosition(insertion2JD);
    // The perigee direction is opposite the halo's position at insertion2JD.
    Vector3D perigee1 = -haloPos.normalized * spaceportPeri;

    Vector3D apogee0 = earthBody.GetPosition(spaceportAposJD[0]) * (coef2 - 1);
    // The eccentricity comes from apoapsis and periapsis as (ra - rp)/(ra + rp).
    double ecc1 = (apogee0.magnitude - spaceportPeri) / (apogee0.magnitude + spaceportPeri);

    // The period is 2 × (aposJD[1] - aposJD[0]) × 2, which is 406 days here.
    var ellipseOrbit = new EllipticalOrbit(
        spaceportPeri * 6371.0,
        ecc1,
        0, 0, 0,
        0,
        2 * (aposJD[1] - aposJD[0]) * 2,
        aposJD[0],
        false);
    ellipseOrbit.SetPlaneRotation(perigee1.normalized, -Math.PI / 2);
    var ellipses1 = new DynamicEllipseBodyMath(ellipseOrbit,
      ldFrame: BodyMath.EclipticFrame);
    // The ellipse plane turns each date to follow the direction opposite Earth's position from
    // earthBody.
    ellipses1.GetPlaneRotation = (double jd) => {
      var toEarth = -earthBody.GetPosition(jd).normalized;
      return EllipticalOrbit.PlaneRotation(toEarth, -Math.PI / 2);
    };
    ellipses1.Epoches = aposJD.ToList();
    // For example, an epoch index of 1 picks 85, giving (85 - 3)/(85 + 3) ≈ 0.932.
    ellipses1.GetEccentricity = (double jd) => {
      int i = ellipses1.EpochIndex(jd);
      var ap = apoapses[i];
      var ecc = (ap - spaceportPeri) / (ap + spaceportPeri);
      return ecc;
    };
    Vector3D m0 = p0.normalized;
    // The position h0 is sampled before GetCorrection is assigned, so it is the uncorrected
    // position. At moonJD the full correction moves the ellipse onto a point built from the Moon's
    // offset p0.
    Vector3D h0 = ellipses1.GetPosition(moonJD);
    Vector3D correction1 = p0 + QuaternionD.AngleAxis(
      Math.PI * 54 / 180.0,
      Vector3D.down) * m0 - h0;
    // The correction is zero up to the last spaceport apoapsis date and grows linearly to its full
    // value at moonJD. After that it is clamped at full.
    ellipses1.GetCorrection = (double jd) => {
      var perigeeJD = spaceportAposJD[spaceportAposJD.Length - 1];
      double t = (jd - perigeeJD) / (moonJD - perigeeJD);
      return MathEx.clamp01(t) * correction1;
    };
    var ellipses = new SolarOrbit(obj.name + " ellipses", earth,
      SolarOrbit.OrbitType.Orbiting, ellipses1, false);
    double ellipsesStart = aposJD[0] - 1.0;
    double ellipsesEnd = moonJD - 0.07;
    ellipses.startJD = ellipsesStart;
    ellipses.finishJD = ellipsesEnd;

    // Bridges from the halo at insertion2JD to the Earth ellipses at their start.
    var effe = new TwoPointSplineBodyMath(earthBody, halo, ellipses1,
      insertion2JD, ellipsesStart);
    var splineOrbit = new SolarOrbit(obj.name + " spline1", earth,
      SolarOrbit.OrbitType.Orbiting, effe, false);
    splineOrbit.startJD = insertion2JD;
    splineOrbit.finishJD = ellipsesStart;

    double giaPeriod = 355.0;
    double mga = gp0.magnitude;
    double perigeeA = 21837.39126526448;
    // The eccentricity pairs the object's distance at giacJD with perigeeA. The inclination is
    // that position's latitude in degrees, and the epoch sits half a period before giacJD.
    double perigeeE = (mga - perigeeA) / (mga + perigeeA);
    double gaty = -Math.Asin(gp0.y / gp0.magnitude) * (180.0 / Math.PI);
    var eclip = new EllipticalOrbit(perigeeA * 6371.0, perigeeE, gaty, 105.77,
      90,
      0, giaPeriod, giacJD - giaPeriod / 2);
    var gempses1 = new DynamicEllipseBodyMath(eclip, ldFrame: BodyMath.EclipticFrame);
    // The position g0 is sampled before this ellipse's correction and plane callbacks are
    // assigned.
    Vector3D g0 = gempses1.GetPosition(moonJD);
    Vector3D correction2 = mp0 + p0 + QuaternionD.AngleAxis(
      Math.PI / 2,
      Vector3D.down) * m0 - g0;
    // Correction2 is full at moonJD and fades linearly to zero at giacJD.
    gempses1.GetCorrection = (double jd) => {
      double t = (jd - moonJD) / (giacJD - moonJD);
      return MathEx.clamp01(1 - t) * correction2;
    };
    double returnJD1 = 2456880.2611111114;
    double returnJD2 = 2463089.0;
    Vector3D gm1 = -gp0;
    gm1 = gm1 - Vector3D.up * gm1.y;
    gm1 = gm1.normalized;

    double gwb = 0.22689280275926285;
    Vector3D gm2 = QuaternionD.AngleAxis(gwb, Vector3D.up) * gm1;
    QuaternionD corrFrame1 = EllipticalOrbit.PlaneRotation(gm2, -Math.PI / 2);
    gm2 = QuaternionD.AngleAxis(Math.PI, Vector3D.up) * gm1;
    QuaternionD corrFrame2 = EllipticalOrbit.PlaneRotation(gm2, -Math.PI / 2);
    QuaternionD giacFrame = eclip.orbitPlaneRotation;
    // Before giacJD the clamp keeps giacFrame. The plane then slerps to corrFrame1 by returnJD1,
    // and then to corrFrame2, the opposite direction, by returnJD2.
    gempses1.GetPlaneRotation = jd => {
      if (jd < returnJD1)
      {
        return QuaternionD.Slerp(
          giacFrame, corrFrame1, MathEx.clamp01((jd - giacJD) / (returnJD1 - giacJD)));
      }
      return QuaternionD.Slerp(corrFrame1, corrFrame2,
        MathEx.clamp01((jd - returnJD1) / (returnJD2 - returnJD1)));
    };
    // The mean anomaly grows linearly from 0 to 41.69 between giacJD and returnJD1, then holds.
    gempses1.GetMeanAnomalyInEpoch = jd => {
      double gm = MathEx.clamp01((jd - giacJD) / (returnJD1 - giacJD)) * 41.69;
      return gm;
    };

    var gempses = new SolarOrbit(obj.name + " ellipses2", sun,
        SolarOrbit.OrbitType.Orbiting, gempses1, false);
    gempses.startJD = moonJD;

    // Bridges the Earth ellipses at ellipsesEnd to the Sun-centred ellipse at moonJD.
    var efft = new TwoPointSplineBodyMath(earthBody, ellipses1, gempses1,
      ellipsesEnd, moonJD);
    var spline2 = new SolarOrbit(obj.name + " spline2", earth,
      SolarOrbit.OrbitType.Orbiting, efft, false);
    spline2.startJD = ellipsesEnd;
    spline2.finishJD = moonJD;

    return new List<SolarOrbit> { launch, pass1, haloOrbit,
      splineOrbit, ellipses, spline2, gempses };
  }
}

} // Evrerel.Sky
