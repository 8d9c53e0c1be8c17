namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Where the info panel's slider is: hidden, closed (peeking) or opened, or moving from one of
	/// these to another.
	/// </summary>
	public enum SliderState
	{
		HIDDEN,
		CLOSED,
		OPENED,
		HIDE2CLOSE,
		HIDE2OPEN,
		CLOSE2HIDE,
		CLOSE2OPEN,
		OPEN2HIDE,
		OPEN2CLOSE
	}
}
