using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Base for every screen in the calendar navigation stack; CalendarView calls the present and
	/// dismiss hooks around each transition.
	/// </summary>
	public abstract class CalendarSubview : Control {
		
		bool _isInit = false;
		
		[SerializeField]
		CalendarView _calendarView;

		#region Properties
		
		public CalendarView CalendarView { get { return _calendarView; } set { _calendarView = value; } }
		
		/// <summary>
		/// Reads through CalendarView, so this throws until CalendarView has been assigned.
		/// </summary>
		protected CalendarProvider Provider { get { return _calendarView.Provider; } }
		
		#endregion
		
		#region MonoBehaviour
		
		void Start()
		{
			Init();
		}
		
		#endregion
		
		/// <summary>
		/// Returns true only on the first call, so overrides can run their setup once and skip it
		/// on later calls.
		/// </summary>
		protected virtual bool Init()
		{
			if( _isInit ) return false;
			
			_isInit = true;
			
			return true;
		}
		
		#region Data
		
		/// <summary>
		/// Request Data from the CalendarProvider
		/// </summary>
		public virtual void UpdateData()
		{
		}
		
		#endregion
		
		#region Navigation Animation
		
		/// <summary>
		/// Raises the view will be presented event
		/// </summary>
		/// <param name='previousView'>
		/// Previous view, if the new view is pushed - <see cref="CalendarSubview"/>;
		/// if the previous view is popped - <c>null</c>
		/// </param>
		public virtual void WillBePresented(CalendarSubview previousView)
		{
		}
		
		/// <summary>
		/// Raises the view did presented event
		/// </summary>
		/// <param name='previousView'>
		/// Previous view, if the new view is pushed - <see cref="CalendarSubview"/>;
		/// if the previous view is popped - <c>null</c>
		/// </param>
		public virtual void DidPresented(CalendarSubview previousView)
		{
		}
		
		/// <summary>
		/// Raises the view will be dismissed event
		/// </summary>
		/// <param name='nextView'>
		/// Next view, if a new view is pushed - <see cref="CalendarSubview"/>;
		/// if the top view is popped - <c>null</c>
		/// </param>
		public virtual void WillBeDismissed(CalendarSubview nextView)
		{
		}
		
		/// <summary>
		/// Raises the view did dismissed event
		/// </summary>
		/// <param name='nextView'>
		/// Next view, if a new view is pushed - <see cref="CalendarSubview"/>;
		/// if the top view is popped - <c>null</c>
		/// </param>
		public virtual void DidDismissed(CalendarSubview nextView)
		{
		}

		#endregion
	}

}
