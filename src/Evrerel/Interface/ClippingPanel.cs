using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Clips its contents to its rectangle: content put on the layer named layerName is drawn only
	/// inside it, and MouseManager takes no touch outside it for the controls below it.
	/// </summary>
	public class ClippingPanel : Control
	{
		public string layerName = "Default";
	}

	/// <summary>A clipping panel whose edges fade out over the given widths (design units).</summary>
	public class FadeClippingPanel : ClippingPanel
	{
		public float leftFade;
		public float rightFade;
		public float topFade;
		public float bottomFade;
	}
}
