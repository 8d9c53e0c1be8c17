/*
 * Panel hosting a stack of CalendarSubview pages: the first is the root, the last is the one on
 * screen. PresentInitialWithoutAnimation places the root; later pages are pushed and popped either
 * at once or by a sliding animation driven from Update. Each transition calls the incoming page's
 * WillBePresented and the outgoing page's WillBeDismissed, then their Did counterparts, passing
 * each the other page. Opening and closing the panel forward the same callbacks to the top page
 * with null. When the assigned provider reports a successful data request, every page on the stack
 * is asked to refresh.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using System.Collections.Generic;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Event args for list item selection
	/// </summary>
	public class CalendarListItemClickedEventArgs : EventArgs
	{
		public CalendarListItemClickedEventArgs( int i ) { Index = i; }
		public int Index { get; private set; }
	}

	public class CalendarView : Panel {
	
		#region SerializedFields
		
		[SerializeField] ClippingPanel _listClippingPanel;
		[SerializeField] ClippingPanel _navigationClippingPanel;
		[SerializeField] Control _waitWheel;
		
		#endregion
		
		#region Properties
		
		public Control WaitWheel
		{
			get { return _waitWheel; }
			protected set { _waitWheel = value; }
		}
		
		/// <summary>
		/// While true, every navigation method refuses to run and returns false.
		/// </summary>
		protected bool IsAnimating { get { return _animation.Processing; } }
		
		/// <summary>
		/// The pair of pages being slid; set when a transition starts and cleared once the
		/// animation stops processing.
		/// </summary>
		CalendarSubview _leftAnimatedControl, _rightAnimatedControl;
		AnimatedFloat _animation = new AnimatedFloat();
		
		bool _isInit = false;
		
		[SerializeField]
		float _animationTime = 1;
		
		/// <summary>
		/// Navigation stack, where:
		/// <li> first objet - root list control; </li>
		/// <li> last object - currently visible control on the screen </li>
		/// Intermediate objects are controls which are pushed in the same sequence.
		/// </summary>
		List<CalendarSubview> _navigationStack = new List<CalendarSubview>();
		protected List<CalendarSubview> NavigationStack { get { return _navigationStack; } }
		
		CalendarProvider _provider;
		
		public CalendarProvider Provider
		{ get
			{
				return _provider;
			}
			
			set
			{
				// The handler is moved from the old provider to the new one, so only the current
				// provider triggers refreshes; assigning also refreshes at once.
				if( _provider != null )
				{
					_provider.DataRequestFinished -= DataRequestFinished;
				}
				_provider = value;
				_provider.DataRequestFinished += DataRequestFinished;
				UpdateData();
			}
		}
		
		#endregion
		
		
		void Start()
		{
			Init();
		}
		
		public override void Update ()
		{
			base.Update();
			
			// Each frame advances the animation by the frame time and applies the resulting value
			// to both sliding pages.
			if( _animation.Processing )
			{
				float time = _animation.Update(Time.deltaTime);
				UpdatePresentDismissAnimation( time );
				
				if( ! _animation.Processing )
				{
					_leftAnimatedControl = null;
					_rightAnimatedControl = null;
				}
			}
		}
		
		public override void WillOpen ()
		{
			base.WillOpen ();
			// The back handler is attached before the topmost page attaches its own, so the back key
			// reaches a page shown again on reopening; it is removed in DidClose.
			HardwareInputManager.BackPressed += BackHandler;
			// notify topmost control that it will be presented
			if( _navigationStack.Count > 0 )
				_navigationStack[_navigationStack.Count-1].WillBePresented(null);
		}
		
		public override void DidOpen ()
		{
			base.DidOpen ();
			// notify topmost control that it was presented
			if( _navigationStack.Count > 0 )
				_navigationStack[_navigationStack.Count - 1].DidPresented( null );
		}
		
		public override void WillClose ()
		{
			base.WillClose ();
			// notify topmost control that it will be hidden
			if( _navigationStack.Count > 0 )
				_navigationStack[_navigationStack.Count-1].WillBeDismissed(null);
		}
		
		public override void DidClose ()
		{
			HardwareInputManager.BackPressed -= BackHandler;
			
			base.DidClose ();
			
			// notify topmost control that it was hidden
			if( _navigationStack.Count > 0 )
				_navigationStack[_navigationStack.Count-1].DidDismissed( null );
			
		}
		
		void BackHandler()
		{
			// With more than one page the top is popped, except when the top is a
			// CalendarEventView, where back does nothing; with only the root left, the panel
			// closes.
			if( NavigationStack.Count > 1 ) 
			{ if(!(NavigationStack[NavigationStack.Count-1] is CalendarEventView) ){
				DismissAnimated();
				} 
			}
			else Close();
		}
		
		protected virtual bool Init()
		{
			if( _isInit ) return false;
			
			_isInit = true;
			
			return true;
		}
		
		#region Navigation Animation
		
		void UpdatePresentDismissAnimation( float animatedValue )
		{
			// At value 0 the left page sits in place and the right page is pushed one panel width
			// to the right. At 1 the left page is pushed one width to the left and the right page
			// is in place, so each page moves by shifting both horizontal borders equally.
			float width = size.x;
			
			_leftAnimatedControl.BorderMin = new Vector2(-width * animatedValue, _leftAnimatedControl.BorderMin.y);
			_leftAnimatedControl.BorderMax = new Vector2( width * animatedValue, _leftAnimatedControl.BorderMax.y);
			
			_rightAnimatedControl.BorderMin = new Vector2(width * (1 - animatedValue), _rightAnimatedControl.BorderMin.y);
			_rightAnimatedControl.BorderMax = new Vector2(-width * (1 - animatedValue), _rightAnimatedControl.BorderMax.y);
		}
		
		#endregion
		
		#region Load and Setup table
		
		public void ResetContent()
		{
			UpdateData();
		}
		
		/// <summary>
		/// Refreshes every page on the stack, including hidden ones below the top.
		/// </summary>
		protected virtual void UpdateData()
		{
			Init();
		
			foreach( CalendarSubview view in _navigationStack )
			{
				view.UpdateData();
			}
		}
		
		#endregion
		
		#region Animated navigation
		
		public bool PresentAnimated( CalendarSubview childControl )
		{
			// A running transition blocks a new one; the animation fields are shared, and a second
			// start would overwrite them.
			if( _animation.Processing ) return false;
			
			// can't present control if navigation stack is empty
			if( _navigationStack.Count < 1 )
			{
				return false;
			}
			
			_leftAnimatedControl = _navigationStack[_navigationStack.Count-1];
			_rightAnimatedControl = childControl;
			
			_rightAnimatedControl.SetActive(true);
			_rightAnimatedControl.WillBePresented(_leftAnimatedControl);
			// The new page loads its data before the slide begins, so it is filled while moving
			// into view.
			_rightAnimatedControl.UpdateData();
			
			_leftAnimatedControl.WillBeDismissed(_rightAnimatedControl);
			
			// The page is pushed only when the slide finishes. During the animation the old page
			// is still the stack top, and the old page is hidden only at that point.
			_animation.OnFinish = new AnimatedEntity<float>.OnFinishDelegate(delegate() 
			                                                                 {
				_rightAnimatedControl.DidPresented(_leftAnimatedControl);
				_leftAnimatedControl.DidDismissed(_rightAnimatedControl);
				_leftAnimatedControl.SetActive(false);
				_navigationStack.Add( _rightAnimatedControl );
			});
			
			// The starting pose is applied at once, placing the new page off to the right before
			// the first animated frame.
			UpdatePresentDismissAnimation( 0 );
			_animation.StartAnimation( 1f, 0f, Curve.Linear, _animationTime);
			
			return true;
		}
		
		public bool DismissAnimated()
		{
			if( _animation.Processing ) return false;
			
			// can't dismiss control if count of elements is lower than 2
			if( _navigationStack.Count < 2 ) return false;
			
			// The top page slides out to the right while the page below it, re-activated here,
			// slides back in from the left; it is removed from the stack only in the finish
			// callback.
			_rightAnimatedControl = _navigationStack[_navigationStack.Count-1];
			_leftAnimatedControl = _navigationStack[_navigationStack.Count-2];
			
			_leftAnimatedControl.SetActive(true);
			_leftAnimatedControl.WillBePresented(_rightAnimatedControl);
			
			_rightAnimatedControl.WillBeDismissed(_leftAnimatedControl);
			
			_animation.OnFinish = new AnimatedEntity<float>.OnFinishDelegate(delegate() 
			                                                                 {
				_leftAnimatedControl.DidPresented(_rightAnimatedControl);
				_rightAnimatedControl.DidDismissed(_leftAnimatedControl);
				_rightAnimatedControl.SetActive(false);
				_navigationStack.RemoveAt( _navigationStack.Count -1 );
			});
			
			// Starts from value 1: the lower page is off to the left and the top page is in place.
			UpdatePresentDismissAnimation( 1 );
			_animation.StartAnimation( 0f, 1f, Curve.Linear, _animationTime);
			
			return true;
		}
		
		#endregion
		
		#region Non-animated navigation
		
		public bool PresentWithoutAnimation( CalendarSubview childControl )
		{
			if( _animation.Processing ) return false;
			
			// can't present control if navigation stack is empty
			if( _navigationStack.Count < 1 )
			{
				return false;
			}
			
			CalendarSubview leftControl = _navigationStack[_navigationStack.Count-1];
			CalendarSubview rightControl = childControl;
			rightControl.SetActive(true);
			
			rightControl.WillBePresented(leftControl);
			rightControl.UpdateData();
			
			leftControl.WillBeDismissed(rightControl);
			
			// Clears any slide offset left on the page so it sits in its resting place without
			// animating.
			rightControl.BorderMin = rightControl.BorderMax = Vector2.zero;
			
			rightControl.DidPresented(leftControl);
			leftControl.DidDismissed(rightControl);
			leftControl.SetActive(false);
			
			_navigationStack.Add( rightControl );
			
			return true;
		}
		
		public bool DismissWithoutAnimation()
		{
			if( _animation.Processing ) return false;
			
			// can't dismiss control if count of elements is lower than 2
			if( _navigationStack.Count < 2 ) return false;
			
			CalendarSubview rightControl = _navigationStack[_navigationStack.Count-1];
			CalendarSubview leftControl = _navigationStack[_navigationStack.Count-2];
			leftControl.SetActive(true);
			
			leftControl.WillBePresented(rightControl);
			
			rightControl.WillBeDismissed(leftControl);
			
			leftControl.BorderMin = leftControl.BorderMax = Vector2.zero;
			
			leftControl.DidPresented(rightControl);
			rightControl.DidDismissed(leftControl);
			rightControl.SetActive(false);
			
			_navigationStack.RemoveAt( _navigationStack.Count -1 );
			
			return true;
		}
		
		
		/// <summary>
		/// Only valid on an empty stack; it sets up the root page, which the other navigation
		/// methods need before they can push or pop.
		/// </summary>
		public bool PresentInitialWithoutAnimation( CalendarSubview childControl )
		{
			if( _animation.Processing ) return false;
			
			// can't present control if there is another initial view in the stack
			if( _navigationStack.Count > 0 )
			{
				return false;
			}
			
			childControl.SetActive(true);
			
			childControl.WillBePresented( null );
			childControl.UpdateData();
			
			childControl.BorderMin = childControl.BorderMax = Vector2.zero;
			
			childControl.DidPresented( null );
			
			_navigationStack.Add( childControl );
			
			return true;
		}
		
		#endregion
		
		public ClippingPanel ListClippingPanel { get { return _listClippingPanel; } }
		
		public void LayoutListClippingPanel( Vector2 borderMin, Vector2 borderMax)
		{
			_listClippingPanel.BorderMin = borderMin;
			_listClippingPanel.BorderMax = borderMax;
		}
		
		public virtual T GetCalendarSubview<T>(string name) where T : class
		{
			// The base view knows no pages by name and returns null for every request.
			return null;
		}
		
		void DataRequestFinished(object sender, CalendarDataRequestFinishedEventArgs e)
		{
			// A failed request leaves the pages showing their current data.
			if( e.Success )
			{
				UpdateData();
			}
		}
	}
	
}
