/*
 * Hosts four calendar subviews. Init hides three of them and shows the events and categories list
 * without animation. Each Show method refuses while an animation runs, dismisses presented views
 * without animation until none remain, sets the subview's data, and then presents that subview.
 * GetCalendarSubview returns a subview by type only.
 */
using UnityEngine;

namespace Evrerel.SolarWalk
{
	public class CalendarGeneralView : CalendarView
	{
		[SerializeField]
		private CalendarEventsCategoriesView    _eventsCategoriesView;
		[SerializeField]
		private CalendarCategoryView            _categoryView;
		[SerializeField]
		private CalendarEventView               _eventView;
		[SerializeField]
		private CalendarTimePickView            _timePickView;
		
        #region Protected
		protected override bool Init ()
        {
			// If base initialisation fails, the subviews are left untouched.
			if (!base.Init ())
				return false;

			_categoryView.SetActive(false);
			_eventView.SetActive(false);
			_timePickView.SetActive(false);
			
			PresentInitialWithoutAnimation(_eventsCategoriesView);
			
			return true;
		}
		#endregion
		
		public bool ShowEventInfo(CalendarEvent e)
        {
			if (e == null)
				return false;
			
			if (IsAnimating)
				return false;
			
			while (DismissWithoutAnimation());

            _eventView.Event = e;
			return PresentWithoutAnimation(_eventView);
		}
		
		public bool ShowCategoryInfo(CalendarCategory c)
        {
            if (c == null)
				return false;
			
			if (IsAnimating)
				return false;
			
			while (DismissWithoutAnimation());
			
			// Switches to the info tab before assigning the category, so the view opens on that
			// tab.
			_categoryView.SelectInfoTab();
			_categoryView.Category = c;
            return PresentWithoutAnimation(_categoryView);
		}

        public bool ShowTimePicker()
        {
            if (IsAnimating)
                return false;

            while (DismissWithoutAnimation());

            return PresentWithoutAnimation(_timePickView);
        }

		/// <summary>
		/// The name argument is ignored; the fields are checked in order, so the first one that is
		/// a T is returned.
		/// </summary>
		public override T GetCalendarSubview<T> (string name)
        {
			if (_eventsCategoriesView is T)
				return _eventsCategoriesView as T;
			if (_categoryView is T)
				return _categoryView as T;
			if (_eventView is T)
				return _eventView as T;
			if (_timePickView is T)
				return _timePickView as T;
			return null;
        }
    }
}
