using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.Sky {
    /// <summary>
    /// A spacecraft at a Sun-Earth Lagrange point (SOHO, DSCOVR at L1; WMAP, Planck, JWST at
    /// L2): launch, a transfer arc, then a halo loop about the point. OrbitData.Orbit names the
    /// point (2 = L2, else L1); SemiMajorAxis (AU) and Period (days) size the loop when given.
    /// </summary>
    public class LagrangeOrbitBuilder : TransferOrbitBuilder {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
            BaseSolarObject earth = Objects.earth.baseObject;
            IBodyMath earthMath = earth.orbits[0].bodyMath;
            OrbitData data = missionData.OrbitData;
            LaunchBodyMath launch;
            SolarOrbit launchOrbit = Launch(obj, missionData, out launch);
            double arrival = ArrivalJD(missionData, 100);
            double coef = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, data.Orbit == 2 ? 2 : 1);
            double radius = data.SemiMajorAxis > 0 ? data.SemiMajorAxis * AstroConstants.AU : 200000 * AstroConstants.kAU;
            double period = data.Period > 0 ? data.Period : 178;
            var halo = new HaloBodyMath(earthMath, arrival, coef, radius, period);
            SolarOrbit haloOrbit = new SolarOrbit(obj.name + " halo", earth, SolarOrbit.OrbitType.Orbiting, halo, false, 1);
            haloOrbit.startJD = arrival;
            haloOrbit.finishJD = StopJD(missionData);
            var transfer = new ApolloTwoPointBodyMath(earthMath, launch, halo, launchOrbit.finishJD, arrival);
            SolarOrbit transferOrbit = new SolarOrbit(obj.name + " transfer", earth, SolarOrbit.OrbitType.Passing, transfer, false, 0);
            transferOrbit.startJD = launchOrbit.finishJD;
            transferOrbit.finishJD = arrival;
            return new List<SolarOrbit> { launchOrbit, transferOrbit, haloOrbit };
        }
    }
}
