using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Keys and remote buttons. The back key (Escape) goes to the last BackPressed subscriber only,
	/// that is the screen opened last; the remote's D-pad (the arrow keys) and D-pad presses made
	/// by other controls (ExternalDPadPress) raise DPadPressed; the remote's other buttons (Return is
	/// Click, Space is Play, Menu is Menu) raise ButtonPressed.
	/// </summary>
	public static class HardwareInputManager
	{
		public enum DPad { Up, Down, Left, Right }

		public enum HardwareButton { Back, Play, Menu, Click }

		public delegate void EventHardwareInputManagerHandler();

		public delegate void DPadHandler(DPad direction);

		public delegate void ButtonHandler(HardwareButton button);

		static readonly List<EventHardwareInputManagerHandler> backHandlers = new List<EventHardwareInputManagerHandler>();

		public static event EventHardwareInputManagerHandler BackPressed {
			add { backHandlers.Add(value); }
			remove { backHandlers.Remove(value); }
		}

		public static event DPadHandler DPadPressed;

		public static event ButtonHandler ButtonPressed;

		// Set by MouseToDPadControl while a drag is under way.
		public static bool BlockDPadBorderPress;

		public static void Update()
		{
			if (Input.GetKeyUp(KeyCode.Escape))
				RaiseBack();
			if (Input.GetKeyUp(KeyCode.UpArrow))
				ExternalDPadPress(DPad.Up);
			if (Input.GetKeyUp(KeyCode.DownArrow))
				ExternalDPadPress(DPad.Down);
			if (Input.GetKeyUp(KeyCode.LeftArrow))
				ExternalDPadPress(DPad.Left);
			if (Input.GetKeyUp(KeyCode.RightArrow))
				ExternalDPadPress(DPad.Right);
			if (Input.GetKeyUp(KeyCode.Return))
				ExternalClick(HardwareButton.Click);
			if (Input.GetKeyUp(KeyCode.Space))
				ExternalClick(HardwareButton.Play);
			if (Input.GetKeyUp(KeyCode.Menu))
				ExternalClick(HardwareButton.Menu);
		}

		static void RaiseBack()
		{
			if (backHandlers.Count > 0)
				backHandlers[backHandlers.Count - 1]();
		}

		public static void ExternalDPadPress(DPad direction)
		{
			if (DPadPressed != null)
				DPadPressed(direction);
		}

		/// <summary>Back goes the way of the back key; the other buttons raise ButtonPressed.</summary>
		public static void ExternalClick(HardwareButton button)
		{
			if (button == HardwareButton.Back)
				RaiseBack();
			else if (ButtonPressed != null)
				ButtonPressed(button);
		}
	}
}
