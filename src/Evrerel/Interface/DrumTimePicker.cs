using UnityEngine;
using Evrerel.SolarWalk;

namespace Evrerel.Interface
{
	/// <summary>A date and time picker made of drums: setting Time turns the drums to it, and turning a
	/// drum changes that part of Time.</summary>
	public class DrumTimePicker : Control
	{
		public TextDrum year, month, day, hour, minute;

		TimeStruct time;
		public TimeStruct Time {
			get { return time; }
			set {
				time = value;
				year.CurrentIndex = value.Year;
				month.CurrentIndex = value.Month;
				day.CurrentIndex = value.Day;
				hour.CurrentIndex = value.Hour;
				minute.CurrentIndex = value.Minute;
			}
		}

		public override void Awake()
		{
			base.Awake();
			year.GetString = TimeStruct.FormatYear;
			month.GetString = day.GetString = hour.GetString = minute.GetString = (i) => i.ToString("00");
			year.OnIndexChanged = (i, prev) => time.Year = i;
			month.OnIndexChanged = (i, prev) => time.Month = i;
			day.OnIndexChanged = (i, prev) => time.Day = i;
			hour.OnIndexChanged = (i, prev) => time.Hour = i;
			minute.OnIndexChanged = (i, prev) => time.Minute = i;
		}

		public void Stop()
		{
			foreach (TextDrum drum in GetComponentsInChildren<TextDrum>())
				drum.Stop();
		}
	}
}
