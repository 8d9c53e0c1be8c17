using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
    /// <summary>
    /// Builds a moon from mean elements (JPL planetary satellite mean elements, epoch J2000) on
    /// its Laplace plane, given by the J2000 pole of that plane; node and apse turn with the
    /// given precession periods (years; negative = regression, 0 = fixed). For a moon locked to
    /// its planet the orbital phase at epoch is taken from its IAU rotation (longitude 0 faces
    /// the planet).
    /// </summary>
    static class MoonFactory {
        public static MeanElementsBodyMath Create(double a, double e, double i, double node, double peri, double m0,
            double n, double poleRa, double poleDec, double nodePeriod, double periPeriod, RotationModel rotation) {
            double dnode = nodePeriod == 0 ? 0 : 360.0 / (nodePeriod * 365.25);
            double dperi = periPeriod == 0 ? 0 : 360.0 / (periPeriod * 365.25);
            // n is the rate of the mean longitude (node + pericentre argument + mean anomaly).
            var moon = new MeanElementsBodyMath(a, e, i, node, peri, m0, n - dnode - dperi, AstroConstants.J2000,
                ReferenceFrame.PoleOrientation(poleRa, poleDec), rotation, dnode, dperi);
            if (rotation != null)
                moon.PhaseFromRotation();
            return moon;
        }
    }

    public static class MarsMoons {
        public static IBodyMath phobos = MoonFactory.Create(9376, 0.0151, 1.075, 207.784, 150.057, 91.059, 1128.8445850,
            317.671, 52.893, -2.262, 1.131, new PoleRotationModel(317.68, 52.90, 35.06, 1128.8445850));
        public static IBodyMath deimos = MoonFactory.Create(23458, 0.0002, 1.788, 24.525, 260.729, 325.329, 285.1618970,
            316.657, 53.529, -54.536, 27.0, new PoleRotationModel(316.65, 53.52, 79.41, 285.1618970));
    }

    public static class JupiterMoons {
        const double Ra = 268.057, Dec = 64.495;
        public static IBodyMath io = MoonFactory.Create(421800, 0.0041, 0.036, 43.977, 84.129, 342.021, 203.4889538,
            Ra, Dec, -7.420, 0, new PoleRotationModel(268.05, 64.50, 200.39, 203.4889538));
        public static IBodyMath europa = MoonFactory.Create(671100, 0.0094, 0.466, 219.106, 88.970, 171.016, 101.3747235,
            Ra, Dec, -30.184, 0, new PoleRotationModel(268.08, 64.51, 36.022, 101.3747235));
        public static IBodyMath ganymede = MoonFactory.Create(1070400, 0.0013, 0.177, 63.552, 192.417, 317.540, 50.3176081,
            Ra, Dec, -137.812, 0, new PoleRotationModel(268.20, 64.57, 44.064, 50.3176081));
        public static IBodyMath callisto = MoonFactory.Create(1882700, 0.0074, 0.192, 298.848, 52.643, 181.408, 21.5710715,
            268.279, 64.832, -577.264, 0, new PoleRotationModel(268.72, 64.83, 259.51, 21.5710715));
    }

    public static class SaturnMoons {
        const double Ra = 40.589, Dec = 83.537;
        public static IBodyMath mimas = MoonFactory.Create(185539, 0.0196, 1.574, 173.027, 332.499, 14.848, 381.9945550,
            Ra, Dec, -0.985, 0, new PoleRotationModel(40.66, 83.52, 333.46, 381.9945550));
        public static IBodyMath enceladus = MoonFactory.Create(238042, 0.0047, 0.003, 342.507, 0.076, 199.686, 262.7318996,
            Ra, Dec, -2.364, 0, new PoleRotationModel(40.66, 83.52, 6.32, 262.7318996));
        public static IBodyMath tethys = MoonFactory.Create(294672, 0.0001, 1.091, 259.842, 45.202, 243.367, 190.6979085,
            Ra, Dec, -4.991, 0, new PoleRotationModel(40.66, 83.52, 8.95, 190.6979085));
        public static IBodyMath dione = MoonFactory.Create(377415, 0.0022, 0.028, 290.415, 284.315, 322.232, 131.5349316,
            Ra, Dec, -11.700, 0, new PoleRotationModel(40.66, 83.52, 357.6, 131.5349316));
        public static IBodyMath rhea = MoonFactory.Create(527068, 0.0002, 0.333, 351.042, 241.619, 179.781, 79.6900478,
            40.300, 83.470, -35.832, 0, new PoleRotationModel(40.38, 83.55, 235.16, 79.6900478));
        public static IBodyMath titan = MoonFactory.Create(1221865, 0.0288, 0.306, 28.060, 180.532, 163.310, 22.5769768,
            36.213, 83.537, -703.0, 0, new PoleRotationModel(39.4827, 83.4279, 186.5855, 22.5769768));
        /// <summary>
        /// Hyperion tumbles chaotically: no rotation model.
        /// </summary>
        public static IBodyMath hyperion = MoonFactory.Create(1500933, 0.0232, 0.615, 263.847, 303.178, 86.342, 16.9199514,
            36.213, 83.537, 0, 0, null);
        public static IBodyMath iapetus = MoonFactory.Create(3560854, 0.0293, 8.298, 81.105, 271.606, 201.789, 4.5379572,
            284.715, 78.749, -3225.0, 0, new PoleRotationModel(318.16, 75.03, 355.2, 4.5379572));
    }

    /// <summary>
    /// Uranus turns retrograde about its IAU north pole (RA 257.311, Dec -15.175) and its moons
    /// orbit with it, so their orbit planes are given by the opposite pole.
    /// </summary>
    public static class UranusMoons {
        const double Ra = 77.311, Dec = 15.175;
        public static IBodyMath miranda = MoonFactory.Create(129900, 0.0013, 4.338, 326.438, 68.312, 311.330, 254.6906892,
            Ra, Dec, -17.727, 0, new PoleRotationModel(257.43, -15.08, 30.70, -254.6906892));
        public static IBodyMath ariel = MoonFactory.Create(190900, 0.0012, 0.041, 22.394, 115.349, 39.481, 142.8356681,
            Ra, Dec, -0, 0, new PoleRotationModel(257.43, -15.10, 156.22, -142.8356681));
        public static IBodyMath umbriel = MoonFactory.Create(266000, 0.0039, 0.128, 33.485, 84.709, 12.469, 86.8688923,
            Ra, Dec, 0, 0, new PoleRotationModel(257.43, -15.10, 108.05, -86.8688923));
        public static IBodyMath titania = MoonFactory.Create(436300, 0.0011, 0.079, 99.771, 284.400, 24.614, 41.3514316,
            Ra, Dec, 0, 0, new PoleRotationModel(257.43, -15.10, 77.74, -41.3514316));
        public static IBodyMath oberon = MoonFactory.Create(583500, 0.0014, 0.068, 279.771, 104.400, 283.088, 26.7394932,
            Ra, Dec, 0, 0, new PoleRotationModel(257.43, -15.10, 6.77, -26.7394932));
    }

    public static class NeptuneMoons {
        const double Ra = 299.36, Dec = 43.46;
        /// <summary>
        /// Retrograde: inclination above 90 degrees on Triton's Laplace plane.
        /// </summary>
        public static IBodyMath triton = MoonFactory.Create(354759, 0.0000, 156.865, 177.608, 66.142, 352.257, 61.2572637,
            299.456, 43.414, -688.0, 0, new PoleRotationModel(299.36, 41.17, 296.53, -61.2572637));
        public static IBodyMath larissa = MoonFactory.Create(73548, 0.0014, 0.205, 308.620, 17.800, 328.800, 649.0534470,
            Ra, Dec, -0.8, 0, new PoleRotationModel(299.36, 43.45, 179.41, 649.0534470));
        public static IBodyMath proteus = MoonFactory.Create(117646, 0.0005, 0.075, 317.700, 158.400, 117.000, 320.7654228,
            Ra, Dec, -3.1, 0, new PoleRotationModel(299.27, 42.91, 93.38, 320.7654228));
        /// <summary>
        /// Nereid's elements are given on the ecliptic (pole RA 270, Dec 66.561).
        /// </summary>
        public static IBodyMath nereid = MoonFactory.Create(5513818, 0.7507, 7.090, 334.762, 281.117, 318.064, 0.9996276,
            270.0, 66.561, 0, 0, null);
    }

    /// <summary>
    /// Pluto and Charon about their barycentre (the PrimaryPlanets.pluto body): a = 19596 km,
    /// period 6.387230 days, Charon/Pluto mass ratio 0.1218; both locked to each other.
    /// </summary>
    public static class PlutoSystem {
        const double MassRatio = 0.1218;
        const double A = 19596;
        const double Ra = 132.993, Dec = -6.163;

        public static IBodyMath charon = MoonFactory.Create(A / (1 + MassRatio), 0.0002, 0.080, 26.928, 146.106, 131.070, 56.3625225,
            Ra, Dec, 0, 0, new PoleRotationModel(Ra, Dec, 122.695, 56.3625225));
        public static IBodyMath pluto = MoonFactory.Create(A * MassRatio / (1 + MassRatio), 0.0002, 0.080, 26.928, 146.106, 131.070 + 180, 56.3625225,
            Ra, Dec, 0, 0, new PoleRotationModel(Ra, Dec, 302.695, 56.3625225));
    }
}
