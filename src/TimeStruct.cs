/*
 * Holds a calendar date down to the minute, converts it to and from a Julian date using the local
 * time zone, and formats it. A static 60-slot array caches two-digit strings, so TwoDigit accepts
 * values from 0 to 59.
 */
using System;
using Evrerel;
using Evrerel.Astronomy;
using Evrerel.Sky;

public struct TimeStruct
{
	public int Year, Month, Day;
	public int Hour, Minute;
	static string[] two;
	
	public TimeStruct(DateTime time)
	{
		this.Year = time.Year;
		this.Month = time.Month;
		this.Day = time.Day;
		this.Hour = time.Hour;
		this.Minute = time.Minute;
		if (two == null)
			two = new string[60];
	}
	
	public TimeStruct(int year, int month, int day, int hour, int minute)
	{
		this.Year = year;
		this.Month = month;
		this.Day = day;
		this.Hour = hour;
		this.Minute = minute;
		if (two == null)
			two = new string[60];
	}
	
	public TimeStruct(double JD)
	{
		// Builds an AstroDate from JD with the local zone offset, then converts it through
		// TDBtoUTC before taking the fields.
		var zone = TimeUtils.LocalZoneHour(JD);
		var ad = new AstroDate(JD, zone);
		var utc = AstroDate.TDBtoUTC((double)ad);
		this.Year = utc.year;
		this.Month = utc.month;
		this.Day = utc.day;
		this.Hour = utc.hour;
		this.Minute = utc.minute;
		if (two == null)
			two = new string[60];
	}
	
	public double JD
	{
		get
		{
			AstroDate date = new AstroDate(Year, Month, Day, Hour, Minute, 1.0);
			double jd = date;
			// Subtracts the zone offset in days, then applies the TDB-to-UTC difference in the
			// opposite direction: if TDBtoUTC shifts jd by -d, delta is -d and the result is jd +
			// d.
			jd -= TimeUtils.LocalZoneHour(jd) / 24;
			AstroDate utc = AstroDate.TDBtoUTC(jd);
			double delta = ((double)utc) - jd;
			return jd - delta;
		}
	}
	
	public string Format(bool amPm)
	{
		return string.Format("{0}.{1:00}.{2:00} {3:00}:{4:00}{5}", GetYearString(), Month, Day, GetHourString(amPm), Minute, GetAmPmSuffix(amPm));
	}
	
	public static string FormatYear(int year)
	{
		// Years above 100 print bare, years 1 to 100 get the AD suffix, and year 0 prints as 1 BC
		// and -1 as 2 BC.
		if (year > 100)
			return year.ToString();
		
		if (year > 0)
			return year.ToString() + Localization.Localize("AD");
		
		return (1 - year).ToString() + Localization.Localize("BC");
	}
	
	public string GetYearString()
	{
		return FormatYear(Year);
	}
	
	public string GetMonthString()
	{
		return TwoDigit(Month);
	}
	
	public string GetDayString()
	{
		return TwoDigit(Day);
	}
	
	public string GetHourString(bool useAmPm)
	{
		int h = Hour;
		if (useAmPm)
		{
			// For 12-hour display, 13 becomes 1 and 0 becomes 12, while 12 stays 12.
			if (h > 12)
				h -= 12;
			else if (h == 0)
				h = 12;
		}	
		return TwoDigit(h);
	}
	
	public string GetMinuteString()
	{
		return TwoDigit(Minute);
	}
	
	public string GetAmPmSuffix(bool useAmPm)
	{
		if (useAmPm)
			return Hour < 12 ? "AM" : "PM";
		return string.Empty;
	}
	
	string TwoDigit(int value)
	{
		if (string.IsNullOrEmpty(two[value]))
		{
			// Builds the tens and units digits separately, so 7 becomes "07", and stores the
			// result for reuse.
			two[value] = (value / 10).ToString() + (value % 10).ToString();
		}
		return two[value];
	}
	
	public override string ToString()
	{
		// Prints day/month/year hour:minute without zero padding.
		return string.Format("{2}/{1}/{0} {3}:{4}", Year, Month, Day, Hour, Minute);
	}
}
