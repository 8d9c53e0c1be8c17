namespace Evrerel.SolarWalk
{
	/// <summary>
	/// How the calendar lists show events and categories: names, dates, descriptions, icons and
	/// the greyed-out state.
	/// </summary>
	public interface ICalendarFormatter
	{
		string FormatName(CalendarEvent e);
		string FormatName(CalendarCategory c);
		string FormatDate(CalendarEvent e);
		string FormatDescription(CalendarEvent e);
		string FormatDescription(CalendarCategory c);
		MaterialSubregion GetIcon(CalendarEvent e, float pixelScale);
		MaterialSubregion GetIcon(CalendarCategory c, float pixelScale);
		bool IsGrayedOut(CalendarEvent e);
	}
}
