/*
 * Event data that reports whether a calendar data request succeeded.
 */
using System;

namespace Evrerel.SolarWalk
{
	public class CalendarDataRequestFinishedEventArgs : EventArgs
    {
		public CalendarDataRequestFinishedEventArgs (bool success)
        {
			Success = success;
		}
		public bool Success { get; private set; }
	}
}
