/*
 * Shows localTime as separate year, month, day, hour, minute and AM/PM texts, all with one size
 * tag. Each frame it compares the time with the last one shown and rewrites only the fields that
 * changed. The 12-hour setting is read from the device at Awake and again on every resume.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;
using System;

namespace Evrerel.SolarWalk {
public class TextClock : Button
{
	[SerializeField]
	private string _characterSizeTag;

	public bool UseAmPm;
	public SpriteText YearText;
	public SpriteText MonthText;
	public SpriteText DayText;
	public SpriteText HourText;
	public SpriteText MinuteText;
	public SpriteText AM;

	public TimeStruct localTime;

	/// <summary>
	/// The impossible values make the first Update see every field as changed, so all texts get
	/// filled in.
	/// </summary>
	private TimeStruct lastLocalTime = new TimeStruct (Int32.MinValue, -1, -1, -1, -1);

	public override void Awake() {
		base.Awake ();
		YearText.characterSizeTag = _characterSizeTag;
		MonthText.characterSizeTag = _characterSizeTag;
		DayText.characterSizeTag = _characterSizeTag;
		HourText.characterSizeTag = _characterSizeTag;
		MinuteText.characterSizeTag = _characterSizeTag;
		AM.characterSizeTag = _characterSizeTag;
		UseAmPm = Device.Is12HourFormat;
		AM.SetActive(UseAmPm);
	}

	public override void OnLayout() {
		base.OnLayout ();
		// Width reaches the end of the last visible field: the AM/PM text in 12-hour mode,
		// otherwise the minutes.
		DesignSize.x = !UseAmPm
			? MinuteText.DesignSize.x + MinuteText.BorderMin.x
			: AM.DesignSize.x + AM.BorderMin.x;
	}

	void OnApplicationPause(bool pause) {
		if (!pause) {
			UseAmPm = Device.Is12HourFormat;
		}
	}

	public void Update()
	{
		if (lastLocalTime.Year != localTime.Year) {
			YearText.Text = localTime.GetYearString ();
			// Years of -99 or less get half again the width, extended leftward by a negative
			// border; e.g. InitialSize.x 60 gives width 90 and BorderMin -30.
			var halfSize = localTime.Year <= -99 ? YearText.InitialSize.x / 2 : 0;
			YearText.DesignSize.x = YearText.InitialSize.x + halfSize;
			YearText.BorderMin.x = -halfSize;
		}

		if (lastLocalTime.Month != localTime.Month) {
			MonthText.Text = localTime.GetMonthString ();
		}

		if (lastLocalTime.Day != localTime.Day) {
			DayText.Text = localTime.GetDayString ();
		}

		// Also runs when the AM text's visibility disagrees with UseAmPm, for example after a
		// resume changes the format, so the hour is redrawn in the new mode.
		if (lastLocalTime.Hour != localTime.Hour || AM.gameObject.activeSelf != UseAmPm) {
			AM.SetActive(UseAmPm);
			AM.Text = localTime.GetAmPmSuffix (UseAmPm);
			HourText.Text = localTime.GetHourString (UseAmPm);
		}

		if (lastLocalTime.Minute != localTime.Minute) {
			MinuteText.Text = localTime.GetMinuteString ();
		}

		lastLocalTime = localTime;
	}
}
} // Evrerel.SolarWalk
