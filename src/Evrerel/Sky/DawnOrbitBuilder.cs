/*
 * Builds the chain for a flight to Vesta and then Ceres from six data files named after obj.name.
 * The hand-over dates are fixed Julian dates in the code rather than file bounds. Each segment
 * starts on the date the previous one ends. At the spline joints, StartCorrection or
 * FinishCorrection is called with the neighbouring body math, the joint date and 30, so each
 * neighbour must be loaded before its correction. CreateLaunch links the launch site to the first
 * Sun spline.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
    public class DawnOrbitBuilder : OrbitBuilder
        {
            public DawnOrbitBuilder()
            {
            }

            public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
            {
                BaseSolarObject earth = Objects.earth.baseObject;
                BaseSolarObject sun = Objects.sun.baseObject;

                BaseSolarObject vesta = Objects.Instance.SolarObjectByTag("Vesta").baseObject;
                BaseSolarObject ceres = Objects.Instance.SolarObjectByTag("Ceres").baseObject;

                // Hand-over dates in order: Vesta spline, Vesta ellipses, second Sun spline, Ceres
                // spline, Ceres ellipses.
                double vestaEllStart = 2455762.95;
                double ceresEphStart = 2455778.25;
                double ceresEllStart = 2456171.55;
                double fin = 2457087.5;
                double dipFinish = 2457134.5;


                var splineSunA = new SplineBodyMath("MissionOrbits/" + obj.name + "SunA.bin");
                var splineOrbitSunA = new SolarOrbit(obj.name + " splineSunA", sun, SolarOrbit.OrbitType.Passing, splineSunA);
                splineOrbitSunA.startJD = splineSunA.FirstJD;
                // Ends at vestaEllStart, not at the file's LastJD.
                splineOrbitSunA.finishJD = vestaEllStart;

                SolarOrbit launch = CreateLaunch(missionData, earth, splineSunA, splineSunA.FirstJD);

                var splineVesta = new SplineBodyMath("MissionOrbits/" + obj.name + "Vesta.bin");
                var splineOrbitVesta = new SolarOrbit(obj.name + " splineVesta", vesta, SolarOrbit.OrbitType.Orbiting, splineVesta);
                splineOrbitVesta.startJD = vestaEllStart;
                splineOrbitVesta.finishJD = ceresEphStart;
                // Corrects the end of the first Sun spline against the Vesta spline at the joint
                // date.
                splineSunA.FinishCorrection(splineVesta, vestaEllStart, 30);

                var ellVesta = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "VestaElements.txt");
                var ellVestaOrbit = new SolarOrbit(obj.name + " ellipseVesta", vesta, SolarOrbit.OrbitType.Orbiting, ellVesta, IsRegular(ellVesta.MaxEccentricity), 1);
                ellVestaOrbit.startJD = ceresEphStart;
                ellVestaOrbit.finishJD = ceresEllStart;

                var splineSunB = new SplineBodyMath("MissionOrbits/" + obj.name + "SunB.bin");
                var splineOrbitSunB = new SolarOrbit(obj.name + " splineSunB", sun, SolarOrbit.OrbitType.Passing, splineSunB);
                splineOrbitSunB.startJD = ceresEllStart;
                splineOrbitSunB.finishJD = fin;
                // Corrects the start of the second Sun spline against the Vesta ellipses at
                // ceresEllStart.
                splineSunB.StartCorrection(ellVesta, ceresEllStart, 30);

                var splineCeres = new SplineBodyMath("MissionOrbits/" + obj.name + "Ceres.bin");
                var splineOrbitCeres = new SolarOrbit(obj.name + " splineCeres", ceres, SolarOrbit.OrbitType.Orbiting, splineCeres);
                splineOrbitCeres.startJD = fin;
                splineOrbitCeres.finishJD = dipFinish;
                // Corrects the end of the second Sun spline against the Ceres spline at fin.
                splineSunB.FinishCorrection(splineCeres, fin, 30);

                var ellCeres = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "CeresElements.txt");
                var ellCeresOrbit = new SolarOrbit(obj.name + " ellipseCeres", ceres, SolarOrbit.OrbitType.Orbiting, ellCeres, IsRegular(ellCeres.MaxEccentricity), 1);
                ellCeresOrbit.startJD = dipFinish;
                // Kept valid for 3650 days past the last Ceres ellipse.
                ellCeresOrbit.finishJD = ellCeres.LastJD + 3650;


                // Seven segments in time order.
                List<SolarOrbit> lst = new List<SolarOrbit>();
                lst.Add(launch);
                lst.Add(splineOrbitSunA);
                lst.Add(splineOrbitVesta);
                lst.Add(ellVestaOrbit);
                lst.Add(splineOrbitSunB);
                lst.Add(splineOrbitCeres);
                lst.Add(ellCeresOrbit);

                return lst;
            }
    }
}
