/*
 * Defines one shared body model each for the Sun, the planets, Pluto, a hypothesised distant
 * planet and the Moon, as static fields built when the class is first used. The planets come from
 * MeanElementsBodyMath.Planet, which takes six element values at the reference epoch, their rates
 * of change, and a rotation model or null. The Earth is derived from the Earth-Moon barycentre by
 * subtracting the Moon's share, so it depends on the Moon model. The Sun sits at the origin, and
 * the Moon is computed from its own series relative to the Earth.
 */
using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
    /// <summary>
    /// The Sun and the planets (heliocentric) and the Moon (geocentric). Planets: JPL
    /// approximate elements (E. M. Standish, 1800-2050). Moon: mean elements with the largest
    /// periodic terms (P. Schlyter). Rotation: IAU/WGCCRE pole and prime meridian.
    /// </summary>
    public static class PrimaryPlanets {
        /// <summary>
        /// Earth mass over Moon mass; EarthBodyMath uses 1/(1 + 81.30057), about 0.01215, as the
        /// Moon's share of the barycentre offset.
        /// </summary>
        const double EarthMoonMassRatio = 81.30057;

        /// <summary>
        /// Field initialisers run in text order, so moon exists before earth is built; the Earth
        /// correction also reads moon only when it is called.
        /// </summary>
        public static IBodyMath sun = new SunBodyMath();

        public static IBodyMath moon = new MoonBodyMath();

        /// <summary>
        /// The six element slots are: semi-major axis, eccentricity, inclination, mean longitude,
        /// longitude of pericentre and ascending node, and the second array gives each one's rate.
        /// This order follows from the hypothesised planet below: 263 = 113 + 150 and 83 = 263 -
        /// 180. Its rate of 36000 / 700^1.5, about 1.944, sits where the Earth has 35999.37, giving
        /// about 18,520 Earth periods per orbit.
        /// </summary>
        public static IBodyMath mercury = MeanElementsBodyMath.Planet(
            new[] { 0.38709927, 0.20563593, 7.00497902, 252.25032350, 77.45779628, 48.33076593 },
            new[] { 0.00000037, 0.00001906, -0.00594749, 149472.67411175, 0.16047689, -0.12534081 },
            new PoleRotationModel(281.0097, 61.4143, 329.5469, 6.1385025, -0.0328, -0.0049));

        public static IBodyMath venus = MeanElementsBodyMath.Planet(
            new[] { 0.72333566, 0.00677672, 3.39467605, 181.97909950, 131.60246718, 76.67984255 },
            new[] { 0.00000390, -0.00004107, -0.00078890, 58517.81538729, 0.00268329, -0.27769418 },
            new PoleRotationModel(272.76, 67.16, 160.20, -1.4813688));

        /// <summary>
        /// The Earth: the Earth-Moon barycentre less the Moon's share.
        /// </summary>
        public static IBodyMath earth = EarthBodyMath();

        public static IBodyMath mars = MeanElementsBodyMath.Planet(
            new[] { 1.52371034, 0.09339410, 1.84969142, -4.55343205, -23.94362959, 49.55953891 },
            new[] { 0.00001847, 0.00007882, -0.00813131, 19140.30268499, 0.44441088, -0.29257343 },
            new PoleRotationModel(317.68143, 52.88650, 176.630, 350.89198226, -0.1061, -0.0609));

        public static IBodyMath jupiter = MeanElementsBodyMath.Planet(
            new[] { 5.20288700, 0.04838624, 1.30439695, 34.39644051, 14.72847983, 100.47390909 },
            new[] { -0.00011607, -0.00013253, -0.00183714, 3034.74612775, 0.21252668, 0.20469106 },
            new PoleRotationModel(268.056595, 64.495303, 284.95, 870.5360000, -0.006499, 0.002413));

        public static IBodyMath saturn = MeanElementsBodyMath.Planet(
            new[] { 9.53667594, 0.05386179, 2.48599187, 49.95424423, 92.59887831, 113.66242448 },
            new[] { -0.00125060, -0.00050991, 0.00193609, 1222.49362201, -0.41897216, -0.28867794 },
            new PoleRotationModel(40.589, 83.537, 38.90, 810.7939024, -0.036, -0.004));

        public static IBodyMath uranus = MeanElementsBodyMath.Planet(
            new[] { 19.18916464, 0.04725744, 0.77263783, 313.23810451, 170.95427630, 74.01692503 },
            new[] { -0.00196176, -0.00004397, -0.00242939, 428.48202785, 0.40805281, 0.04240589 },
            new PoleRotationModel(257.311, -15.175, 203.81, -501.1600928));

        public static IBodyMath neptune = MeanElementsBodyMath.Planet(
            new[] { 30.06992276, 0.00859048, 1.77004347, -55.12002969, 44.96476227, 131.78422574 },
            new[] { 0.00026291, 0.00005105, 0.00035372, 218.45945325, -0.32241464, -0.00508664 },
            new PoleRotationModel(299.36, 43.46, 253.18, 536.3128492));

        /// <summary>
        /// The Pluto-Charon barycentre.
        /// </summary>
        public static IBodyMath pluto = MeanElementsBodyMath.Planet(
            new[] { 39.48211675, 0.24882730, 17.14001206, 238.92903833, 224.06891629, 110.30393684 },
            new[] { -0.00031596, 0.00005170, 0.00004818, 145.20780515, -0.04062942, -0.01183482 },
            null);

        /// <summary>
        /// The hypothesised ninth planet, on the orbit its proposers published (Batygin and Brown
        /// 2016): a = 700 AU, e = 0.6, i = 30°, node 113°, perihelion argument 150°; placed at
        /// aphelion at J2000, where they expect it to be.
        /// </summary>
        public static IBodyMath ninth = MeanElementsBodyMath.Planet(
            new[] { 700.0, 0.6, 30.0, 83.0, 263.0, 113.0 },
            new[] { 0.0, 0.0, 0.0, 36000.0 / Math.Pow(700.0, 1.5), 0.0, 0.0 },
            null);

        /// <summary>
        /// The Earth's node and node rate are zero. Correction shifts the barycentre by -1/(1 +
        /// ratio) times the geocentric Moon vector; for a Moon 384,400 km away, that is about 4,670
        /// km on the far side.
        /// </summary>
        static IBodyMath EarthBodyMath() {
            MeanElementsBodyMath emb = MeanElementsBodyMath.Planet(
                new[] { 1.00000261, 0.01671123, -0.00001531, 100.46457166, 102.93768193, 0.0 },
                new[] { 0.00000562, -0.00004392, -0.01294668, 35999.37244981, 0.32327364, 0.0 },
                new PoleRotationModel(0.00, 90.00, 190.147, 360.9856235, -0.641, -0.557));
            emb.Correction = jd => moon.GetPosition(jd) * (-1.0 / (1.0 + EarthMoonMassRatio));
            return emb;
        }
    }

    /// <summary>
    /// The Sun: at the origin, IAU rotation (Carrington).
    /// </summary>
    public class SunBodyMath : BodyMath {
        public SunBodyMath() : base(null, new PoleRotationModel(286.13, 63.87, 84.176, 14.1844000), EclipticFrame) {
        }

        /// <summary>
        /// Positions are relative to the Sun, so it is always at the origin, and its period and
        /// size are 0.
        /// </summary>
        public override Vector3D GetPosition(double jd) {
            return Vector3D.zero;
        }

        public override double OrbitPeriod(double jd) {
            return 0;
        }

        public override double OrbitSize(double jd) {
            return 0;
        }
    }

    /// <summary>
    /// The Moon relative to the Earth: mean elements of the date with the largest
    /// perturbations in longitude, latitude and distance (P. Schlyter, "How to compute
    /// planetary positions"), precessed to J2000.
    /// </summary>
    public class MoonBodyMath : BodyMath {
        const double Deg = Math.PI / 180.0;
        // Schlyter's Earth radius (6378.14 km) times his lunar semi-major axis of 60.2666.
        const double A = 60.2666 * 6378.14;

        public MoonBodyMath() : base(null, new PoleRotationModel(269.9949, 66.5392, 38.3213, 13.17635815, 0.0031, 0.0130), EclipticFrame) {
        }

        public override Vector3D GetPosition(double jd) {
            // d counts days from the series' own epoch. N, w and M are the node, pericentre
            // argument and mean anomaly in degrees, each growing linearly with d, while i and e
            // are fixed.
            double d = jd - 2451543.5;
            double N = 125.1228 - 0.0529538083 * d;
            double i = 5.1454;
            double w = 318.0634 + 0.1643573223 * d;
            double e = 0.054900;
            double M = 115.3654 + 13.0649929509 * d;
            // Solves Kepler's equation E - e sin E = M: a second-order starting guess followed by
            // five Newton steps.
            double E = M * Deg + e * Math.Sin(M * Deg) * (1 + e * Math.Cos(M * Deg));
            for (int k = 0; k < 5; k++)
                E -= (E - e * Math.Sin(E) - M * Deg) / (1 - e * Math.Cos(E));
            // Position in the orbit plane in km, since A is in km; v is the true anomaly and r the
            // distance.
            double xv = A * (Math.Cos(E) - e);
            double yv = A * Math.Sqrt(1 - e * e) * Math.Sin(E);
            double v = Math.Atan2(yv, xv);
            double r = Math.Sqrt(xv * xv + yv * yv);
            // Rotates by the node, by the pericentre argument plus true anomaly, and by the
            // inclination into ecliptic coordinates, then converts to longitude and latitude in
            // degrees.
            double xh = r * (Math.Cos(N * Deg) * Math.Cos(v + w * Deg) - Math.Sin(N * Deg) * Math.Sin(v + w * Deg) * Math.Cos(i * Deg));
            double yh = r * (Math.Sin(N * Deg) * Math.Cos(v + w * Deg) + Math.Cos(N * Deg) * Math.Sin(v + w * Deg) * Math.Cos(i * Deg));
            double zh = r * Math.Sin(v + w * Deg) * Math.Sin(i * Deg);
            double lon = Math.Atan2(yh, xh) / Deg;
            double lat = Math.Atan2(zh, Math.Sqrt(xh * xh + yh * yh)) / Deg;

            // Ms and Ls are the Sun's mean anomaly and longitude. D is the mean elongation and F
            // the Moon's argument of latitude; Mm and S are the Moon's and Sun's mean anomalies,
            // all in radians for the periodic terms.
            double Ms = 356.0470 + 0.9856002585 * d;
            double Ls = Ms + 282.9404 + 4.70935E-5 * d;
            double Lm = N + w + M;
            double D = (Lm - Ls) * Deg, F = (Lm - N) * Deg, Mm = M * Deg, S = Ms * Deg;
            // The longitude and latitude terms are in degrees; the distance terms are in Earth
            // radii and are converted to km with 6378.14.
            lon += -1.274 * Math.Sin(Mm - 2 * D) + 0.658 * Math.Sin(2 * D) - 0.186 * Math.Sin(S)
                - 0.059 * Math.Sin(2 * Mm - 2 * D) - 0.057 * Math.Sin(Mm - 2 * D + S) + 0.053 * Math.Sin(Mm + 2 * D)
                + 0.046 * Math.Sin(2 * D - S) + 0.041 * Math.Sin(Mm - S) - 0.035 * Math.Sin(D)
                - 0.031 * Math.Sin(Mm + S) - 0.015 * Math.Sin(2 * F - 2 * D) + 0.011 * Math.Sin(Mm - 4 * D);
            lat += -0.173 * Math.Sin(F - 2 * D) - 0.055 * Math.Sin(Mm - F - 2 * D) - 0.046 * Math.Sin(Mm + F - 2 * D)
                + 0.033 * Math.Sin(F + 2 * D) + 0.017 * Math.Sin(2 * Mm + F);
            r += (-0.58 * Math.Cos(Mm - 2 * D) - 0.46 * Math.Cos(2 * D)) * 6378.14;
            // Mean equinox of date to J2000.
            lon -= 3.82394E-5 * (jd - AstroConstants.J2000);

            // The precession shift above removes 3.82394e-5 degrees per day, about 1.397 degrees
            // over 36525 days. The output (-X, Z, -Y) puts ecliptic north in the second component,
            // the same axis mapping that DynamicEllipseBodyMath uses.
            double cl = Math.Cos(lat * Deg);
            double X = r * cl * Math.Cos(lon * Deg), Y = r * cl * Math.Sin(lon * Deg), Z = r * Math.Sin(lat * Deg);
            return new Vector3D(-X, Z, -Y) * AstroConstants.kAU;
        }

        /// <summary>
        /// Fixed values: the period is in days, and the size is in km scaled the same way as the
        /// position.
        /// </summary>
        public override double OrbitPeriod(double jd) {
            return 27.321661;
        }

        public override double OrbitSize(double jd) {
            return 405500 * AstroConstants.kAU;
        }
    }
}
