// Stand-in for Zeptomoby.OrbitTools: orbit propagation from a TLE, written from scratch: Kepler
// motion on the mean elements with the J2 secular drift of node, perigee and mean anomaly and
// the TLE's mean-motion decay (not full SGP4).
using System;

namespace Zeptomoby.OrbitTools {
    public class Orbit {
        // WGS-72 constants, as used with TLEs.
        public const double EarthRadiusKm = 6378.135;
        public const double Mu = 398600.8;
        const double J2 = 0.001082616;

        public Tle Tle;
        double n0;          // rad/min (Brouwer mean motion)
        double a0;          // km
        double e, i, raan0, argp0, m0;
        double raanDot, argpDot, mDot, nDot;

        public Orbit(Tle tle) {
            Tle = tle;
            e = tle.Eccentricity;
            i = tle.Inclination * Math.PI / 180;
            raan0 = tle.RaAscNode * Math.PI / 180;
            argp0 = tle.ArgPerigee * Math.PI / 180;
            m0 = tle.MeanAnomaly * Math.PI / 180;

            // Recovers the Brouwer mean motion and semi-major axis from the Kozai mean motion.
            double nKozai = tle.MeanMotion * 2 * Math.PI / 1440.0;
            double xke = Math.Sqrt(Mu / (EarthRadiusKm * EarthRadiusKm * EarthRadiusKm)) * 60.0;
            double cosi = Math.Cos(i);
            double beta = Math.Sqrt(1 - e * e);
            double k = 0.75 * J2 * (3 * cosi * cosi - 1) / (beta * beta * beta);
            double a1 = Math.Pow(xke / nKozai, 2.0 / 3.0);
            double d1 = k / (a1 * a1);
            double ar = a1 * (1 - d1 / 3 - d1 * d1 - 134.0 / 81.0 * d1 * d1 * d1);
            double d0 = k / (ar * ar);
            n0 = nKozai / (1 + d0);
            a0 = ar / (1 - d0) * EarthRadiusKm;

            double p = a0 * (1 - e * e) / EarthRadiusKm;
            double f = J2 / (p * p);
            raanDot = -1.5 * n0 * f * cosi;
            argpDot = 0.75 * n0 * f * (5 * cosi * cosi - 1);
            mDot = n0 * (1 + 0.75 * f * beta * (3 * cosi * cosi - 1));
            nDot = tle.MeanMotionDt2 * 2 * 2 * Math.PI / (1440.0 * 1440.0);
        }

        public double EpochJD {
            get { return Tle.EpochJD; }
        }

        /// <summary>
        /// Period in minutes.
        /// </summary>
        public double Period {
            get { return 2 * Math.PI / mDot; }
        }

        public double SemiMajorAxis {
            get { return a0; }
        }

        public double Eccentricity {
            get { return e; }
        }

        /// <summary>
        /// Position (km, TEME) at minutes past the TLE epoch.
        /// </summary>
        public Eci GetPosition(double minutesPastEpoch) {
            double t = minutesPastEpoch;
            double n = n0 + nDot * t;
            double a = a0 * Math.Pow(n0 / n, 2.0 / 3.0);
            double M = m0 + mDot * t + 0.5 * nDot * t * t;
            double raan = raan0 + raanDot * t;
            double argp = argp0 + argpDot * t;

            M = M - 2 * Math.PI * Math.Floor(M / (2 * Math.PI));
            double E = M;
            for (int k = 0; k < 20; k++) {
                double d = (E - e * Math.Sin(E) - M) / (1 - e * Math.Cos(E));
                E -= d;
                if (Math.Abs(d) < 1e-13) break;
            }
            double xp = a * (Math.Cos(E) - e);
            double yp = a * Math.Sqrt(1 - e * e) * Math.Sin(E);

            double co = Math.Cos(raan), so = Math.Sin(raan);
            double cw = Math.Cos(argp), sw = Math.Sin(argp);
            double ci = Math.Cos(i), si = Math.Sin(i);
            double x = (co * cw - so * sw * ci) * xp + (-co * sw - so * cw * ci) * yp;
            double y = (so * cw + co * sw * ci) * xp + (-so * sw + co * cw * ci) * yp;
            double z = (sw * si) * xp + (cw * si) * yp;
            return new Eci(x, y, z, EpochJD + t / 1440.0);
        }
    }

    /// <summary>
    /// Earth-centred inertial position (km, TEME) at a UTC Julian date.
    /// </summary>
    public class Eci {
        public double X, Y, Z;
        public double JD;

        public Eci(double x, double y, double z, double jd) {
            X = x;
            Y = y;
            Z = z;
            JD = jd;
        }

        /// <summary>
        /// Greenwich mean sidereal time in radians (IAU 1982).
        /// </summary>
        public static double Gmst(double jd) {
            double t = (jd - 2451545.0) / 36525.0;
            double deg = 280.46061837 + 360.98564736629 * (jd - 2451545.0) + 0.000387933 * t * t - t * t * t / 38710000.0;
            deg = deg - 360.0 * Math.Floor(deg / 360.0);
            return deg * Math.PI / 180.0;
        }

        /// <summary>
        /// Geodetic latitude and longitude (radians, east positive) and height (km) on the WGS-72
        /// ellipsoid.
        /// </summary>
        public CoordGeo ToGeo() {
            const double f = 1 / 298.26;
            double e2 = f * (2 - f);
            double lon = Math.Atan2(Y, X) - Gmst(JD);
            lon = lon - 2 * Math.PI * Math.Floor((lon + Math.PI) / (2 * Math.PI));
            double r = Math.Sqrt(X * X + Y * Y);
            double lat = Math.Atan2(Z, r);
            double c = 1;
            for (int k = 0; k < 10; k++) {
                double s = Math.Sin(lat);
                c = 1 / Math.Sqrt(1 - e2 * s * s);
                lat = Math.Atan2(Z + Orbit.EarthRadiusKm * c * e2 * s, r);
            }
            double alt = r / Math.Cos(lat) - Orbit.EarthRadiusKm * c;
            return new CoordGeo(lat, lon, alt);
        }
    }

    public class CoordGeo {
        public double Latitude;   // radians
        public double Longitude;  // radians
        public double Altitude;   // km

        public CoordGeo(double latitude, double longitude, double altitude) {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }
    }
}
