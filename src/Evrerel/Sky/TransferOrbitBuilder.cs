using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky {
    /// <summary>
    /// Legs shared by the interplanetary builders: launch into a low Earth orbit, a heliocentric
    /// cruise from the Earth to a target body, an approach onto an orbit or a site, and the free
    /// heliocentric orbit after a fly-by. Dates come from MissionData: the arrival is the orbit
    /// elements' epoch when it follows the launch, else the launch plus a default cruise time.
    /// </summary>
    public abstract class TransferOrbitBuilder : OrbitBuilder {
        // The Sun's gravitational parameter in km^3/day^2.
        protected const double SunGM = 1.32712440018e11 * 86400.0 * 86400.0;
        protected const double LaunchDuration = 0.007;

        protected static double ArrivalJD(MissionData missionData, double defaultCruiseDays) {
            double epoch = missionData.OrbitData.Epoch;
            return epoch > missionData.launchJD + 1 ? epoch : missionData.launchJD + defaultCruiseDays;
        }

        protected static double StopJD(MissionData missionData) {
            return missionData.stopJD > missionData.launchJD ? missionData.stopJD : double.PositiveInfinity;
        }

        static Vector3D Velocity(IBodyMath body, double jd) {
            return (body.GetPosition(jd + 0.01) - body.GetPosition(jd - 0.01)) / 0.02;
        }

        /// <summary>
        /// Launch into a low orbit (Earth-centred leg, launchJD to launchJD + LaunchDuration).
        /// </summary>
        protected SolarOrbit Launch(SolarObject obj, MissionData missionData, out LaunchBodyMath launch) {
            BaseSolarObject earth = Objects.earth.baseObject;
            double end = missionData.launchJD + LaunchDuration;
            launch = new LaunchBodyMath(earth.orbits[0].bodyMath, null, missionData.launchJD, end,
                LaunchLonLatAlt(missionData), missionData.launchSiteID == 1 ? 56.1 : 0);
            SolarOrbit orbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launch, false, 0);
            orbit.startJD = missionData.launchJD;
            orbit.finishJD = end;
            return orbit;
        }

        /// <summary>
        /// Sun-centred cruise from where the launch leaves the Earth to the target body.
        /// </summary>
        protected SolarOrbit Cruise(SolarObject obj, LaunchBodyMath launch, double startJD, BaseSolarObject target, double arrivalJD, out TwoPointCircleBodyMath cruise) {
            IBodyMath earth = Objects.earth.baseObject.orbits[0].bodyMath;
            IBodyMath body = target.orbits[0].bodyMath;
            Vector3D p0 = earth.GetPosition(startJD) + launch.GetPosition(startJD);
            Vector3D p1 = HeliocentricPosition(target, arrivalJD);
            Vector3D v1 = Velocity(body, arrivalJD);
            cruise = new TwoPointCircleBodyMath(p0, p1, Velocity(earth, startJD), v1, startJD, arrivalJD);
            SolarOrbit orbit = new SolarOrbit(obj.name + " cruise", Objects.sun.baseObject, SolarOrbit.OrbitType.Passing, cruise, false, 0);
            orbit.startJD = startJD;
            orbit.finishJD = arrivalJD;
            return orbit;
        }

        protected static Vector3D HeliocentricPosition(BaseSolarObject body, double jd) {
            Vector3D p = Vector3D.zero;
            for (BaseSolarObject b = body; b != null; b = b.Parent(jd))
                p += b.OrbitByJD(jd).bodyMath.GetPosition(jd);
            return p;
        }

        /// <summary>
        /// Last day of the cruise as a leg about the target, joining the cruise to the next leg.
        /// </summary>
        protected SolarOrbit Approach(SolarObject obj, BaseSolarObject target, IBodyMath cruise, IBodyMath next, double jd0, double jd1) {
            var approach = new TwoPointSplineBodyMath(target.orbits[0].bodyMath, cruise, next, jd0, jd1);
            SolarOrbit orbit = new SolarOrbit(obj.name + " approach", target, SolarOrbit.OrbitType.Passing, approach, false, 0);
            orbit.startJD = jd0;
            orbit.finishJD = jd1;
            return orbit;
        }

        /// <summary>
        /// Free heliocentric orbit from the end of the cruise (a fly-by without its deflection).
        /// </summary>
        protected SolarOrbit AfterFlyby(SolarObject obj, IBodyMath cruise, double jd, double stopJD) {
            Vector3D r = cruise.GetPosition(jd);
            Vector3D v = (r - cruise.GetPosition(jd - 0.01)) / 0.01;
            EllipticalOrbit ellipse = EllipticalOrbit.FromState(r * AstroConstants.EarthRadiusKM, v * AstroConstants.EarthRadiusKM, SunGM, jd);
            var body = new BodyMath(ellipse, null, BodyMath.EclipticFrame, BodyMath.EclipticFrame);
            SolarOrbit orbit = new SolarOrbit(obj.name + " heliocentric", Objects.sun.baseObject, SolarOrbit.OrbitType.Passing, body, IsRegular(ellipse.eccentricity), 1);
            orbit.startJD = jd;
            orbit.finishJD = stopJD;
            return orbit;
        }

        /// <summary>
        /// Launch, cruise to the parent body and, after a day's approach, the orbit of the
        /// mission's elements about it.
        /// </summary>
        protected List<SolarOrbit> Orbiter(SolarObject obj, MissionData missionData, SolarObject parent, double cruiseDays) {
            LaunchBodyMath launch;
            TwoPointCircleBodyMath cruise;
            double arrival = ArrivalJD(missionData, cruiseDays);
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            SolarOrbit cruiseOrbit = Cruise(obj, launch, launchOrbit.finishJD, parent.baseObject, arrival - 1, out cruise);
            SolarOrbit final = CreateOrbiting(missionData, parent, parent.baseObject.EquatorFrame);
            final.startJD = arrival;
            final.finishJD = StopJD(missionData);
            SolarOrbit approach = Approach(obj, parent.baseObject, cruise, final.bodyMath, arrival - 1, arrival);
            return new List<SolarOrbit> { launchOrbit, cruiseOrbit, approach, final };
        }

        /// <summary>
        /// Launch, cruise to the parent body, descent to the site of the mission's latitude and
        /// longitude, then the site.
        /// </summary>
        protected List<SolarOrbit> Lander(SolarObject obj, MissionData missionData, SolarObject parent, double cruiseDays) {
            LaunchBodyMath launch;
            TwoPointCircleBodyMath cruise;
            double arrival = ArrivalJD(missionData, cruiseDays);
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            SolarOrbit cruiseOrbit = Cruise(obj, launch, launchOrbit.finishJD, parent.baseObject, arrival - 1, out cruise);
            SolarOrbit site = CreateStationary(missionData, parent);
            site.startJD = arrival;
            site.finishJD = StopJD(missionData);
            var descent = new LandingBodyMath(parent.baseObject.orbits[0].bodyMath, cruise, site.bodyMath, arrival - 1, arrival);
            SolarOrbit descentOrbit = new SolarOrbit(obj.name + " landing", parent.baseObject, SolarOrbit.OrbitType.Passing, descent, false, 0);
            descentOrbit.startJD = arrival - 1;
            descentOrbit.finishJD = arrival;
            return new List<SolarOrbit> { launchOrbit, cruiseOrbit, descentOrbit, site };
        }

        /// <summary>
        /// Launch, cruise to a fly-by of the parent body, then the free heliocentric orbit.
        /// </summary>
        protected List<SolarOrbit> Flyby(SolarObject obj, MissionData missionData, SolarObject parent, double cruiseDays) {
            LaunchBodyMath launch;
            TwoPointCircleBodyMath cruise;
            double arrival = ArrivalJD(missionData, cruiseDays);
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            SolarOrbit cruiseOrbit = Cruise(obj, launch, launchOrbit.finishJD, parent.baseObject, arrival, out cruise);
            return new List<SolarOrbit> { launchOrbit, cruiseOrbit, AfterFlyby(obj, cruise, arrival, StopJD(missionData)) };
        }
    }
}
