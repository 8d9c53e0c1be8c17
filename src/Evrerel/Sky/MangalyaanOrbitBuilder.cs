/*
 * Chains five consecutive orbit segments for a mission: the launch, an elliptical Earth parking
 * orbit until 25 days after launch, the heliocentric cruise, a one-day approach and the final
 * orbit around parent. Each segment passes its state to the next through out parameters and body
 * math, so the calls must run in this order.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky {
    /// <summary>
    /// Mars Orbiter Mission: launch into a 248 x 23550 km Earth orbit (inclination 19.2
    /// degrees), 25 days of orbit raising, a 298-day cruise, then the Mars orbit of the
    /// mission's elements.
    /// </summary>
    public class MangalyaanOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            BaseSolarObject earth = Objects.earth.baseObject;
            IBodyMath earthMath = earth.orbits[0].bodyMath;
            LaunchBodyMath launch;
            TwoPointCircleBodyMath cruise;
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            double departure = missionData.launchJD + 25;
            double arrival = ArrivalJD(missionData, 25 + 298);

            double perigee = 6371 + 248, apogee = 6371 + 23550;
            // Kepler's third law, converted to days: perigee 6619 km and apogee 29921 km give a
            // semi-major axis of 18270 km and a period of about 24,580 s, or 0.284 days.
            double period = 2 * System.Math.PI * System.Math.Sqrt(System.Math.Pow((perigee + apogee) / 2, 3) / 398600.4418) / 86400;
            // The eccentricity (apogee - perigee) / (apogee + perigee) is 23302 / 36540, about
            // 0.638.
            var parking = new EllipticalOrbit(perigee, (apogee - perigee) / (apogee + perigee), 19.2, 0, 0, 0, period, launchOrbit.finishJD, false);
            var parkingMath = new BodyMath(parking, null, BodyMath.EquatorFrame, earthMath);
            SolarOrbit parkingOrbit = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, parkingMath, false, 1);
            parkingOrbit.startJD = launchOrbit.finishJD;
            parkingOrbit.finishJD = departure;

            // The cruise stops a day before arrival and Approach fills that last day, from the
            // cruise state to the final orbit's body math, which is why final is built first.
            SolarOrbit cruiseOrbit = Cruise(obj, launch, departure, parent.baseObject, arrival - 1, out cruise);
            SolarOrbit final = CreateOrbiting(missionData, parent, parent.baseObject.EquatorFrame);
            final.startJD = arrival;
            final.finishJD = StopJD(missionData);
            SolarOrbit approach = Approach(obj, parent.baseObject, cruise, final.bodyMath, arrival - 1, arrival);
            return new List<SolarOrbit> { launchOrbit, parkingOrbit, cruiseOrbit, approach, final };
        }
    }
}
