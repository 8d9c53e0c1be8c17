using UnityEngine;
using Evrerel.SolarWalk;

namespace Evrerel.Interface
{
	/// <summary>A date and time picker made of drums (TextDrum children).</summary>
	public class DrumTimePicker : Control
	{
		public TimeStruct Time;

		public void Stop()
		{
			foreach (TextDrum drum in GetComponentsInChildren<TextDrum>())
				drum.Stop();
		}
	}
}
