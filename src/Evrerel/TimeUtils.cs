using System;
using Evrerel.Astronomy;

namespace Evrerel {
    /// <summary>
    /// Clock helpers. Julian dates are in dynamical time (TDB), like every date of the sky.
    /// </summary>
    public static class TimeUtils {
        static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        const double UnixEpochJD = 2440587.5;

        public static double UtcToJD(DateTime utc) {
            return UnixEpochJD + (utc.ToUniversalTime() - unixEpoch).TotalDays;
        }

        public static double GetNowJD() {
            return AstroDate.UTCtoTDB(UtcToJD(DateTime.UtcNow));
        }

        public static DateTime UtcTime(double jd) {
            double utc = jd - AstroDate.DeltaT(jd) / 86400.0;
            return unixEpoch.AddDays(utc - UnixEpochJD);
        }

        public static DateTime LocalDate(double jd) {
            return UtcTime(jd).ToLocalTime();
        }

        /// <summary>
        /// Offset of the local time zone from UTC in hours at that date (daylight saving included).
        /// </summary>
        public static double LocalZoneHour(double jd) {
            // Dates outside DateTime's years 1..9999 (the time range reaches 1000 BC) take the standard offset.
            if (jd < 1721426.5 || jd > 5373483.5)
                return TimeZoneInfo.Local.BaseUtcOffset.TotalHours;
            DateTime utc = UtcTime(jd);
            return TimeZoneInfo.Local.GetUtcOffset(utc).TotalHours;
        }

        /// <summary>
        /// JD of 0h UTC of the day holding jd.
        /// </summary>
        public static double StartOfDay(double jd) {
            return Math.Floor(jd - 0.5) + 0.5;
        }

        public static double StartOfToday() {
            return StartOfDay(GetNowJD());
        }
    }
}
