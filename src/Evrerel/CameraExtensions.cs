using UnityEngine;

namespace Evrerel
{
	public static class CameraExtensions
	{
		/// <summary>
		/// Screen point in pixels from the centre of the camera's viewport.
		/// </summary>
		public static Vector2 ScreenToScreenCenteredPoint(this Camera camera, Vector2 screen)
		{
			return screen - camera.pixelRect.center;
		}
	}
}
