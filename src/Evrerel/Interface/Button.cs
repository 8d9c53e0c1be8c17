/*
 * Turns a tap into the OnButtonClick callback and shows its "normal" and "pressed" child visuals
 * by setting their alpha. CheckBox adds an on state that keeps the pressed visual showing.
 * AnimatedCheckBox can fade between the two visuals over animationTime. Each state change goes
 * through UpdateStates, which reads the ShowPressed override.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A control that turns a tap into OnButtonClick. The child visuals "normal" and "pressed" show
	/// while the finger is up or down.
	/// </summary>
	public class Button : Control
	{
		public delegate void OnClickDelegate(Button who);

		public OnClickDelegate OnButtonClick;
		public Control normal;
		public Control pressed;

		protected bool isPressed;

		public Button()
		{
			MouseControl = true;
		}

		public override void Awake()
		{
			base.Awake();
			if (normal == null)
				normal = FindState("Normal");
			if (pressed == null)
				pressed = FindState("Pressed");
			UpdateStates();
		}

		Control FindState(string stateName)
		{
			foreach (Transform t in transform) {
				// Only direct children are searched, matching the name as given or in lower case.
				if (t.name == stateName || t.name == stateName.ToLowerInvariant())
					return t.GetComponent<Control>();
			}
			return null;
		}

		public void SetButtonStates(Transform normal, Transform pressed)
		{
			this.normal = normal == null ? null : normal.GetComponent<Control>();
			this.pressed = pressed == null ? null : pressed.GetComponent<Control>();
			UpdateStates();
		}

		protected virtual bool ShowPressed
		{
			get { return isPressed; }
		}

		protected void UpdateStates()
		{
			if (normal != null)
				normal.alpha = ShowPressed && pressed != null ? 0 : 1;
			if (pressed != null)
				pressed.alpha = ShowPressed ? 1 : 0;
		}

		public override void OnBegin(Vector2 pos)
		{
			isPressed = true;
			UpdateStates();
		}

		public override void OnEnd()
		{
			isPressed = false;
			UpdateStates();
		}

		public override void OnClick(Vector2 pos)
		{
			if (OnButtonClick != null)
				OnButtonClick(this);
		}
	}

	/// <summary>A button that keeps an on/off state; a tap flips it before OnButtonClick.</summary>
	public class CheckBox : Button
	{
		protected bool on;

		protected override bool ShowPressed
		{
			get { return on || isPressed; }
		}

		public bool GetOn()
		{
			return on;
		}

		public void SetOn(bool on)
		{
			this.on = on;
			UpdateStates();
		}

		public override void OnClick(Vector2 pos)
		{
			// The state flips before the callback, so a handler calling GetOn sees the new value.
			SetOn(!on);
			base.OnClick(pos);
		}
	}

	/// <summary>A check box whose state change can fade the visuals over a quarter second.</summary>
	public class AnimatedCheckBox : CheckBox
	{
		public float animationTime = 0.25f;
		float progress = -1;

		public void SetOn(bool on, bool animated)
		{
			this.on = on;
			if (animated)
				progress = 0;
			else
				UpdateStates();
		}

		void Update()
		{
			if (progress < 0)
				return;
			// Progress adds up each frame, and Lerp starts from the current alpha, so the fade
			// reaches the target at 1, after 0.25 s by default.
			progress = Mathf.Min(1, progress + Time.deltaTime / animationTime);
			float target = ShowPressed ? 1 : 0;
			if (pressed != null)
				pressed.alpha = Mathf.Lerp(pressed.alpha, target, progress);
			if (normal != null && pressed != null)
				normal.alpha = 1 - pressed.alpha;
			// At the end, UpdateStates sets the exact 0 or 1 alphas, and Update goes idle again.
			if (progress == 1) {
				progress = -1;
				UpdateStates();
			}
		}
	}
}
