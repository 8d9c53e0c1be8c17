/*
 * Holds a calendar date and time and converts it to and from a Julian date. The jd constructor
 * splits a day count into calendar fields, and the implicit double operator converts back. DeltaT,
 * UTCtoTDB and TDBtoUTC shift between the universal and dynamical time scales. The calendar switch
 * is tested at Julian day 2299161 in one direction and at 15 October 1582 in the other, so both
 * directions apply the Gregorian correction only from that date on.
 */
using System;

namespace Evrerel.Astronomy {
    /// <summary>
    /// Calendar date (Gregorian from 15 October 1582, Julian before) and its Julian date.
    /// </summary>
    public struct AstroDate {
        public int year;
        public int month;
        public int day;
        public int hour;
        public int minute;
        public double seconds;

        public AstroDate(int year, int month, int day) : this(year, month, day, 0, 0, 0) {
        }

        public AstroDate(int year, int month, int day, int hour, int minute, double seconds) {
            this.year = year;
            this.month = month;
            this.day = day;
            this.hour = hour;
            this.minute = minute;
            this.seconds = seconds;
        }

        public AstroDate(double jd) : this(jd, 0) {
        }

        /// <summary>
        /// The date at jd shifted by a time-zone offset in hours.
        /// </summary>
        public AstroDate(double jd, double zoneHours) {
            jd += zoneHours / 24;
            // Meeus, Astronomical Algorithms, chapter 7.
            double z = Math.Floor(jd + 0.5);
            double f = jd + 0.5 - z;
            double a = z;
            // Gregorian correction: alpha counts centuries, and those divisible by four are taken
            // back off. For z = 2451545, alpha = 15 and a = 2451545 + 1 + 15 - 3 = 2451558.
            if (z >= 2299161) {
                double alpha = Math.Floor((z - 1867216.25) / 36524.25);
                a = z + 1 + alpha - Math.Floor(alpha / 4);
            }
            double b = a + 1524;
            double c = Math.Floor((b - 122.1) / 365.25);
            double d = Math.Floor(365.25 * c);
            // Continuing the example: b = 2453082, c = 6715, d = 2452653 and e = 14, which yield
            // day 1, month 1 and year 2000. An e of 14 or 15 means January or February, which
            // belong to the year after c's.
            double e = Math.Floor((b - d) / 30.6001);
            day = (int)(b - d - Math.Floor(30.6001 * e));
            month = (int)(e < 14 ? e - 1 : e - 13);
            year = (int)(month > 2 ? c - 4716 : c - 4715);
            double s = f * 86400.0;
            // Rounds to the millisecond so that 12:00 does not come out as 11:59:59.999.
            s = Math.Round(s * 1000) / 1000;
            // Clamps a fraction that rounds up to a whole day, so hour never reaches 24.
            if (s >= 86400) s = 86399.999;
            hour = (int)(s / 3600);
            s -= hour * 3600;
            minute = (int)(s / 60);
            seconds = s - minute * 60;
        }

        /// <summary>
        /// January and February are counted as months 13 and 14 of the previous year, and b applies
        /// the Gregorian correction only from 15 October 1582. Example: 2000-01-01 12:00 gives y =
        /// 1999, m = 13, b = -13, and 2452653 + 428 + 1 - 13 - 1524.5 + 0.5 = 2451545.0.
        /// </summary>
        public static implicit operator double(AstroDate d) {
            int y = d.year, m = d.month;
            if (m <= 2) {
                y -= 1;
                m += 12;
            }
            double b = 0;
            if (d.year > 1582 || (d.year == 1582 && (d.month > 10 || (d.month == 10 && d.day >= 15)))) {
                double a = Math.Floor(y / 100.0);
                b = 2 - a + Math.Floor(a / 4);
            }
            return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + d.day + b - 1524.5
                + (d.hour + (d.minute + d.seconds / 60.0) / 60.0) / 24.0;
        }

        /// <summary>
        /// Milliseconds are truncated, not rounded. DateTime's constructor throws on fields it does
        /// not accept, such as a year before 1 or 60 seconds.
        /// </summary>
        public static explicit operator DateTime(AstroDate d) {
            int s = (int)d.seconds;
            int ms = (int)((d.seconds - s) * 1000);
            return new DateTime(d.year, d.month, d.day, d.hour, d.minute, s, ms);
        }

        /// <summary>
        /// Delta T = TT - UT in seconds (Espenak and Meeus polynomials); TDB is taken as TT.
        /// </summary>
        public static double DeltaT(double jd) {
            // y is a decimal year, taken from days since AstroConstants.J2000 with 365.25-day
            // years. The two branches that meet at 2050 agree there, both giving about 93.0 s.
            double y = 2000 + (jd - AstroConstants.J2000) / 365.25;
            double t;
            if (y < 1900) {
                double u = (y - 1820) / 100;
                return -20 + 32 * u * u;
            }
            if (y < 1920) {
                t = y - 1900;
                return -2.79 + 1.494119 * t - 0.0598939 * t * t + 0.0061966 * t * t * t - 0.000197 * t * t * t * t;
            }
            if (y < 1941) {
                t = y - 1920;
                return 21.20 + 0.84493 * t - 0.076100 * t * t + 0.0020936 * t * t * t;
            }
            if (y < 1961) {
                t = y - 1950;
                return 29.07 + 0.407 * t - t * t / 233 + t * t * t / 2547;
            }
            if (y < 1986) {
                t = y - 1975;
                return 45.45 + 1.067 * t - t * t / 260 - t * t * t / 718;
            }
            if (y < 2005) {
                t = y - 2000;
                return 63.86 + 0.3345 * t - 0.060374 * t * t + 0.0017275 * t * t * t + 0.000651814 * t * t * t * t + 0.00002373599 * t * t * t * t * t;
            }
            if (y < 2050) {
                t = y - 2000;
                return 62.92 + 0.32217 * t + 0.005589 * t * t;
            }
            if (y < 2150) {
                double u = (y - 1820) / 100;
                return -20 + 32 * u * u - 0.5628 * (2150 - y);
            }
            double v = (y - 1820) / 100;
            return -20 + 32 * v * v;
        }

        public static double UTCtoTDB(double jdUtc) {
            // DeltaT is in seconds, so dividing by 86400 turns it into days before adding.
            return jdUtc + DeltaT(jdUtc) / 86400.0;
        }

        public static AstroDate TDBtoUTC(double jdTdb) {
            // DeltaT is evaluated here at the TDB date, while UTCtoTDB evaluates it at the UTC
            // date, so a round trip differs by DeltaT's change over those few seconds.
            return new AstroDate(jdTdb - DeltaT(jdTdb) / 86400.0);
        }
    }
}
