using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Detail page of one calendar event, pushed on the calendar's navigation stack. The info list
	/// shows the event's description, and its view button shows the event in the sky.
	/// </summary>
	public abstract class CalendarEventView : CalendarSubview
	{
		[SerializeField]
		protected CalendarInfoList _infoList;

		protected BigGalleryView _bigGalleryView;

		public CalendarEvent Event { get; set; }

		public CalendarInfoList InfoList { get { return _infoList; } }

		/// <summary>
		/// Pushes the calendar's event page for the event with a slide. Grayed-out events open the
		/// store instead (the provider decides).
		/// </summary>
		public static void PresentEventViewAnimated(CalendarView view, CalendarEvent e)
		{
			CalendarEventView eventView = view.GetCalendarSubview<CalendarEventView>("EventView");
			if (eventView == null || !view.Provider.EventDetailsWillBePresented(e))
				return;

			Audio.PlayClick();
			eventView.CalendarView = view;
			eventView.Event = e;
			view.PresentAnimated(eventView);
		}

		protected override bool Init()
		{
			if (!base.Init())
				return false;

			if (_infoList.clippingPanel == null)
				_infoList.clippingPanel = CalendarView.ListClippingPanel;
			_infoList.ViewButton.OnButtonClick += ViewButtonClicked;

			return true;
		}

		/// <summary>
		/// Init runs first, because the page is filled as it is pushed, before its Start.
		/// </summary>
		public override void UpdateData()
		{
			Init();

			CalendarProvider provider = Provider;
			_infoList.SetText(provider.Formatter.FormatDescription(Event));
			_infoList.IsViewButtonHidden = provider.IsViewEventButtonHidden(Event);
		}

		public abstract void HideBigGallery();

		void ViewButtonClicked(Button sender)
		{
			Audio.PlayClick();
			Provider.ShowEvent(Event);
		}
	}
}
