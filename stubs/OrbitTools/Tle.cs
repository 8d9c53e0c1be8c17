// Stand-in for Zeptomoby.OrbitTools: two-line element set parsing, written from scratch.
using System;
using System.Globalization;

namespace Zeptomoby.OrbitTools {
    /// <summary>
    /// A NORAD two-line element set: mean elements at the epoch (TEME frame).
    /// </summary>
    public class Tle {
        public double EpochJD;            // UTC Julian date
        public double MeanMotionDt2;      // first derivative of mean motion / 2, rev/day^2
        public double Inclination;        // degrees
        public double RaAscNode;          // degrees
        public double Eccentricity;
        public double ArgPerigee;         // degrees
        public double MeanAnomaly;        // degrees
        public double MeanMotion;         // rev/day

        public Tle(string name, string line1, string line2) {
            int year = int.Parse(line1.Substring(18, 2).Trim(), CultureInfo.InvariantCulture);
            year += year < 57 ? 2000 : 1900;
            double day = Num(line1.Substring(20, 12));
            EpochJD = JulianJan0(year) + day;
            MeanMotionDt2 = Num(line1.Substring(33, 10));

            Inclination = Num(line2.Substring(8, 8));
            RaAscNode = Num(line2.Substring(17, 8));
            Eccentricity = Num("0." + line2.Substring(26, 7).Trim());
            ArgPerigee = Num(line2.Substring(34, 8));
            MeanAnomaly = Num(line2.Substring(43, 8));
            MeanMotion = Num(line2.Substring(52, 11));
        }

        static double Num(string s) {
            return double.Parse(s.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Julian date of 0 January of the year, 0h UTC (day 1.0 of the TLE epoch is 1 January 0h).
        /// </summary>
        static double JulianJan0(int year) {
            int y = year - 1;
            int a = y / 100;
            int b = 2 - a + a / 4;
            return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * 14) + 31 + b - 1524.5 - 31;
        }
    }
}
