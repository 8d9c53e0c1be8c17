/*
 * Turns calendar events and categories into display text, icons and a greyed-out flag through
 * explicit ICalendarFormatter members. Names and descriptions are passed through as they are.
 * Dates go through TimeUtils.LocalDate and a 12- or 24-hour pattern chosen from Device when the
 * formatter is created. Icons share one material, loaded for the requested pixel scale, with the
 * item's IconRect scaled by the same factor.
 */
using System;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class CalendarFormatter : ICalendarFormatter
	{
		#region ICalendarFormatter
		string ICalendarFormatter.FormatName(CalendarEvent e)
		{
			return e.Name;
		}

		string ICalendarFormatter.FormatDate(CalendarEvent e)
		{
			DateTime stdTime = TimeUtils.LocalDate((double)e.StartDate);
			return stdTime.ToString(_is12HourFormat ? "MMM d, yyyy h:mm tt" : "MMM d, yyyy H:mm");
		}

		string ICalendarFormatter.FormatName(CalendarCategory c)
		{
			return c.Name;
		}
		
		MaterialSubregion ICalendarFormatter.GetIcon(CalendarEvent e, float pixelScale)
		{
			LoadMaterialIfNeeded(pixelScale);
			return new MaterialSubregion(_iconMaterial, ScaleRect(e.IconRect, pixelScale));
		}

		MaterialSubregion ICalendarFormatter.GetIcon(CalendarCategory c, float pixelScale)
		{
			LoadMaterialIfNeeded(pixelScale);
			return new MaterialSubregion(_iconMaterial, ScaleRect(c.IconRect, pixelScale));
		}

		string ICalendarFormatter.FormatDescription(CalendarEvent e)
		{
			return e.Description;
		}

		string ICalendarFormatter.FormatDescription(CalendarCategory c)
		{
			return c.Description;
		}

		/// <summary>
		/// Checked in order: premium access enabled, or no premium check at all, gives false; base
		/// access explicitly disabled gives true; otherwise true when there is no start date, the
		/// date lies before now or more than 30.0 after GetNowJD, the selected object is locked, or
		/// any object in ObjectIDs is locked. With now 100.0, a date of 131.0 is greyed and 120.0
		/// depends on the locks.
		/// </summary>
		bool ICalendarFormatter.IsGrayedOut(CalendarEvent e)
		{
			if (Evrerel.Sky.Unlocker.PremiumAccessEnabled == null || Evrerel.Sky.Unlocker.PremiumAccessEnabled())
				return false;

			if (Evrerel.Sky.Unlocker.BaseAccessEnabled != null && !Evrerel.Sky.Unlocker.BaseAccessEnabled())
				return true;

			var dateOpt = e.StartDate;
			if (dateOpt == null)
				return true;

			var date = (double)dateOpt;
			double now = TimeUtils.GetNowJD();
			if (date < now || date > now + 30.0)
				return true;

			var selObj = e.SelectedObject;
			if (selObj != null && selObj.IsLocked())
				return true;

			var ids = e.ObjectIDs;
			if (ids != null)
			{
				foreach (var id in ids)
				{
					var obj = CalendarProvider.GetSkyObjectByObjectId(id);
					if (obj != null && obj.IsLocked())
						return true;
				}
			}

			return false;
		}
		#endregion

		void LoadMaterialIfNeeded(float pixelScale)
		{
			// The material is reloaded whenever the scale changes; the invariant culture writes
			// 1.5 as "1.5" in the resource path on every locale.
			if ((_iconMaterial == null) || (pixelScale != _iconScale))
			{
				_iconMaterial = Resources.Load<Material>("Materials/Interface/Calendar/CalendarIcons@" + pixelScale.ToString(System.Globalization.CultureInfo.InvariantCulture));
				_iconScale = pixelScale;
			}
		}

		/// <summary>
		/// Example: (10, 20, 32, 32) scaled by 2 becomes (20, 40, 64, 64).
		/// </summary>
		static Rect ScaleRect(Rect r, float s)
		{
			return new Rect(r.x * s, r.y * s, r.width * s, r.height * s);
		}

		Material _iconMaterial;
		float _iconScale;
		/// <summary>
		/// Read once per instance, so a later change of the device setting does not reach an
		/// existing formatter.
		/// </summary>
		bool _is12HourFormat = Device.Is12HourFormat;
	}
}
