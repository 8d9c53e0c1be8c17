/*
 * List subview that shows the calendar events held in Events and opens the detail view when an
 * item or its info button is tapped. UpdateView and UpdateData both call Init, whose setup past
 * base.Init runs only when base.Init returns true. Events reach the list only when UpdateData
 * runs, and the wait wheel is hidden at that point.
 */
using System;
using System.Collections.Generic;
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel.SolarWalk
{
	public class InfoCalendarEventsView : CalendarSubview 
	{
		[SerializeField]
		private CalendarEventList _eventList;
        private IList<CalendarEvent> _events;

        public IList<CalendarEvent> Events {
            get {
                return _events;
            }
            set {
                _events = value;
            }
        }

        void OnDestroy() {
			// Removes the handlers that Init adds.
			_eventList.ItemClicked -= EventList_ItemClicked;
			_eventList.ItemInfoClicked -= EventList_ItemInfoClicked;
		}


        protected override bool Init() {
			if (!base.Init())
				return false;

			if (_eventList.clippingPanel == null) {
				// Falls back to the calendar's shared clipping panel when none is assigned.
				_eventList.clippingPanel = CalendarView.ListClippingPanel;
			}
			
			_eventList.AreIconsHidden = false;
			_eventList.ItemClicked += EventList_ItemClicked;
			_eventList.ItemInfoClicked += EventList_ItemInfoClicked;
			
			UIUtils.ChangeStyleRecursively(
				transform,
				new Func<string, Color>(Styles.Instance.ColorByKey),
				new Func<string, int>(Styles.Instance.FontSizeByKey)
			);
			
			return true;
		}
		
		void UpdateView() {	
			Init();
			_eventList.SetActive(true);
		
			CalendarView.LayoutListClippingPanel(new Vector2(0.0f, _eventList.BorderMin.y), new Vector2(0.0f, _eventList.BorderMax.y));
		}
	
		public override void WillBePresented(CalendarSubview previousView)
		{	
			base.WillBePresented(previousView);
			UpdateView();
		}

		public override void UpdateData() 
		{
			Init();
			CalendarProvider provider = Provider;
			if (provider == null) {
				return;
			}

            IList<CalendarEvent> events = Events;
		
			_eventList.Formatter = provider.Formatter;
            // A failed update still fills the list, possibly with null, so the wait wheel is
            // hidden in both cases; otherwise the wheel stays until events arrive.
            if (provider.FailedToUpdateData || events != null) {
				_eventList.Events = events;
                _eventList.Layout(_eventList.get_parent());
				CalendarView.WaitWheel.SetActive(false);
			}
		}

		private void EventList_ItemClicked(object sender, CalendarListItemClickedEventArgs e) 
		{
			CalendarEventList list = sender as CalendarEventList;
			// Guards against an index past the current list, for example after Events was
			// replaced.
			if (list == null || e.Index >= list.Events.Count) {
				return;
			}
			CalendarEventView.PresentEventViewAnimated(CalendarView, list.Events [e.Index]);
		}

		private void EventList_ItemInfoClicked(object sender, CalendarListItemClickedEventArgs e) 
		{
			CalendarEventList list = sender as CalendarEventList;
			if (list == null || e.Index >= list.Events.Count) {
				return;
			}
			CalendarEventView.PresentEventViewAnimated(CalendarView, list.Events [e.Index]);
		}
		
	}
}
