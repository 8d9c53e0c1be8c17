/*
 * Static helpers that turn astronomical quantities into display strings, appending unit names from
 * Localization and splitting angles and hours into degrees or hours, minutes and seconds.
 */
using System;

public class FormatUtils
{
    /// <summary>
    /// Light years per parsec, for converting distances given in parsecs.
    /// </summary>
    public static double PC2LY = 3.26163344;

    public static string HourToString(double v)
    {
        var hour = (int)v;
        // Truncation keeps the hour's sign and Abs keeps the minutes positive, so 2.5 gives 2, 30,
        // 00 and -2.5 gives -2, 30, 00.
        v = Math.Abs(v - hour) * 60;
        var minute = (int)v;
        v = (v - minute) * 60;
        var second = (int)v;

        return string.Format("{0}{1} {2:00}{3} {4:00}{5}", hour, Localization.Localize("shour"), minute, Localization.Localize("sminute"), second, Localization.Localize("ssecond"));
    }


    public static string DegreeToString(double v, bool withPlus)
    {
        var sign = withPlus ? "+" : string.Empty;
        if (v < 0)
        {
            v = -v;
            // The sign is taken off first so degree, minute and second are all non-negative; 12.5
            // with withPlus gives +12° 30' 0.00".
            sign = "-";
        }

        var degree = (int)v;
        v = Math.Abs(v - degree) * 60;
        var minute = (int)v;
        v = (v - minute) * 60;
        var second = v;

        return  string.Format ("{0}{1}° {2:00}' {3:0.00}\"", sign, degree, minute, second);
    }


    public static string FormatDistancePC(double v)
    {
        string unit = string.Empty;
        // Picks the unit from the size: 2500 becomes 2.5 in kiloparsecs, 3000000 becomes 3 in
        // megaparsecs.
        if (v < 1000)
        {
            unit = Localization.Localize("sparsec");
        }
        else if (v < 1000000)
        {
            unit = Localization.Localize("skparsec");
            v /= 1000;
        }
        else
        {
            unit = Localization.Localize("smparsec");
            v /= 1000000;
        }
        return string.Format("{0:0.##} {1}", v, unit);
    }

    public static string FormatDistanceLY(double v)
    {
        if (double.IsInfinity(v) || double.IsNaN(v))
        {
            return "-";
        }

        return string.Format("{0:0.###} {1}", v, Localization.Localize("lightyear"));
    }

    public static string FormatDay(int day)
    {
        var date = new Evrerel.Astronomy.AstroDate(Evrerel.TimeUtils.GetNowJD());

        var startYear = new Evrerel.Astronomy.AstroDate(date.year, 1, 1);
        // Adds day to January 1 of the current date's year; month names follow the current
        // culture.
        var date1 = new Evrerel.Astronomy.AstroDate((double)startYear + day);
        return ((DateTime)date1).ToString("d MMMM");
    }

    public static string FormatSpeed(double v)
    {
        return string.Format("{0} {1}/{2}", v, Localization.Localize("kmeter"), Localization.Localize("ssecond"));
    }

    public static string FormatPeriod(double v)
    {
        // v is in days: above 365 it is shown in Julian years of 365.25 days, above one hour in
        // hours, otherwise in minutes; 0.5 gives 12 hours and 0.01 gives 14.4 minutes.
        if (v > 365)
        {
            return string.Format("{0:0.##} {1}", v / 365.25, Localization.Localize("julianyears"));
        }

        if (v * 24 > 1)
        {
            return string.Format("{0:0.##} {1}", v * 24, Localization.Localize("shour"));
        }

        return string.Format("{0:0.###} {1}", v * 60 * 24, Localization.Localize("sminute"));
    }

    public static string FormatDistanceAU(double v)
    {
        return string.Format("{0:0.##} {1}", v, Localization.Localize("AU"));
    }

    public static string FormatKM(double v)
    {
        return string.Format("{0:0.##} {1}", v, Localization.Localize("kmeter"));
    }

    public static string FormatValue(double v)
    {
        return string.Format("{0:0.##}", v);
    }

    public static string FormatLonLat(double v, string positive, string negative, int sign = 3)
    {
        var shemLetter = positive;
        if (v < 0)
        {
            v = -v;
            shemLetter = negative;
        }

        if (v > 180)
        {
            // Values past 180 are folded to the other side, e.g. 270 becomes 90 with the negative
            // letter.
            v = 360 - v;
            shemLetter = negative;
        }

        var degree = (int)v;
        v = (v - degree) * 60;
        var minute = (int)v;
        v = (v - minute) * 60;
        var second = (int)v;

        // sign selects precision: 1 shows degrees, 2 adds minutes, any other value adds seconds.
        if (sign == 1)
        {
            return string.Format("{0}°{1}", degree, shemLetter);
        }

        if (sign == 2)
        {
            return string.Format("{0}° {1:00}'{2}", degree, minute, shemLetter);
        }

        return string.Format("{0}° {1:00}' {2:00}\"{3}", degree, minute, second, shemLetter);
    }

    public static string FormatTime(double JD, bool shortTime = true)
    {
        // A JD of 0 is treated as no value.
        if (JD == 0)
        {
            return "-";
        }

        if (shortTime)
        {
            var date = Evrerel.TimeUtils.LocalDate(JD);
            return date.ToShortTimeString();
        }

        return Evrerel.TimeUtils.LocalDate(JD).ToLongDateString();
    }

    public static string FormatYears(double v)
    {
        return string.Format("{0:0.##} {1}", v, Localization.Localize("julianyears"));
    }

    public static string FormatDateAndTime(double JD)
    {

        var result = "---";

        try
        {
            // HH is a 24-hour clock. Conversion failures for out-of-range JD return "errorJD".
            result = Evrerel.TimeUtils.LocalDate(JD).ToString("yyyy-MMM-dd HH:mm:ss");
        }
        catch
        {
            result = "errorJD";
        }

        return result;
    }
}
