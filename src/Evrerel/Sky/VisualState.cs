/*
 * Static hooks for looking up colors by two string keys and broadcasting style changes.
 */
using UnityEngine;
using System;

namespace Evrerel.Sky
{
	public class VisualState
	{
		public static Func<string, string, Color>	GetColorByKey;
		public static Action	OnStyleChanged;

		public static void StyleChanged()
		{
			if (OnStyleChanged != null)
				OnStyleChanged();
		}
	}
}
