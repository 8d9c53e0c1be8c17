/*
 * Calendar container that on Init creates the events list subview, the event detail subview and a
 * centred wait wheel, and shows the list first. Setting Events initializes, passes the list to the
 * list subview and refreshes it. Navigation goes through NavigationStack; ShowObjectEvents unwinds
 * it back to the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Interface;
using System;

namespace Evrerel.SolarWalk
{
	public class InfoCalendarView : CalendarView 
	{
		[SerializeField]
		private GameObject _infoEventsViewPrefab;
		private InfoCalendarEventsView _infoEventsView;
		
		[SerializeField]
		private GameObject _eventViewPrefab;
		private CalendarEventView _eventView;
		
		[SerializeField]
		private GameObject _waitWheelPrefab;
        [SerializeField]
        private InfoView _infoView;

        public IList<CalendarEvent> Events 
		{
			get 
			{
				return _infoEventsView.Events;
			}
			set 
			{
				Init();
                _infoEventsView.Events = value;
                UpdateData();
			}
		}

        public override void Close()
        {
            if (_infoView != null) {
                _infoView.CloseSlider(true);
            }    
        }
        
        public override void UpdateAppearanceProgress (float animationState) {}

		protected override bool Init() 
		{
			if (!base.Init()) 
			{
				return false;
			}
			
			// Instantiated each time base.Init succeeds and parented to this view.
			_infoEventsView = Instantiate(_infoEventsViewPrefab).GetComponent<InfoCalendarEventsView>();
            _infoEventsView.CalendarView = this;
            _infoEventsView.transform.parent = this.transform;
            
			_eventView = Instantiate(_eventViewPrefab).GetComponent<CalendarEventView>();
            _eventView.CalendarView = this;
            _eventView.transform.parent = this.transform;
            
            WaitWheel = Instantiate (_waitWheelPrefab).GetComponent<Control> ();
            WaitWheel.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
            WaitWheel.Anchor = new[] { Control.anchor.CENTER, Control.anchor.CENTER };
            // The wheel goes on the clipping panel's layer so it shows alongside the list.
            WaitWheel.gameObject.layer = LayerMask.NameToLayer(ListClippingPanel.layerName);
            WaitWheel.transform.parent = this.transform;
			
			// Initialize view hierarhy
			_eventView.SetActive(false);

            PresentInitialWithoutAnimation (_infoEventsView);
            return true;
		}

        public bool ShowObjectEvents() {
            if (IsAnimating)
                return false;

            // Dismisses until it returns false, leaving the root list; refused while animating.
            while (DismissWithoutAnimation()) {}
            
            return true;
        }
        
        /// <summary>
        /// The name is ignored; the first subview of type T is returned, the list view being
        /// checked first.
        /// </summary>
        public override T GetCalendarSubview<T>(string name) {
            if (_infoEventsView as T  != null)
                return _infoEventsView as T;
            if (_eventView as T != null)
                return _eventView as T;
            return null;
        }

        public override void OnEnableImplEvrerel()
		{
			ListClippingPanel.SetActive(true);
			base.OnEnableImplEvrerel();
		}
		
		public override void OnDisableImplEvrerel()
		{
			ListClippingPanel.SetActive(false);
			base.OnDisableImplEvrerel();
		}

        public bool CantGoBack {
            get {
                // True at the root, when the stack holds fewer than two views.
                return NavigationStack.Count < 2;
            }
        }
    }
}
