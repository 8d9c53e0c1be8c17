using System;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A track along its longer side with a thumb (normal / pressed visuals) at Progress, 0 at the
	/// bottom or left end and 1 at the other. Dragging moves the thumb and reports OnChanged.
	/// </summary>
	public class Slider : Control
	{
		public Control normal;
		public Control pressed;
		public Action<Slider, float, bool> OnChanged;

		float progress;

		public Slider()
		{
			MouseControl = true;
		}

		public float Progress {
			get { return progress; }
			set { progress = Mathf.Clamp01(value); }
		}

		int Axis {
			get { return DesignSize.y >= DesignSize.x ? 1 : 0; }
		}

		public override bool IsScrollable()
		{
			return true;
		}

		void MoveTo(Vector2 pos)
		{
			float local = (pos - ScreenSize / 2 - get_position())[Axis];
			Progress = size[Axis] > 0 ? local / size[Axis] + 0.5f : 0;
			if (OnChanged != null)
				OnChanged(this, Progress, false);
		}

		public override void OnBegin(Vector2 pos)
		{
			MoveTo(pos);
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			MoveTo(pos);
		}

		public override void OnEnd()
		{
			if (OnChanged != null)
				OnChanged(this, Progress, true);
		}

		public override void OnLayout()
		{
			PlaceThumb(normal);
			PlaceThumb(pressed);
			base.OnLayout();
		}

		void PlaceThumb(Control thumb)
		{
			if (thumb == null)
				return;
			int a = Axis;
			thumb.Anchor[a] = anchor.MIN_SIDE;
			thumb.BorderMin[a] = Progress * get_size(true)[a] - thumb.DesignSize[a] / 2;
		}
	}
}
