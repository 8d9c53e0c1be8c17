using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Reads the engine's Input once a frame (touches, else the mouse) and hands the gestures to the
	/// control under the pointer: the topmost visible control with MouseControl set. A tap ends in
	/// OnClick; a move beyond the control's MoveSensitivity (pixels) is a drag, which goes to the
	/// nearest scrollable control at or above it (MouseManager.ScrolledControl), with OnMove every
	/// frame, OnSlide at release if it is a fling, and then OnEnd. Two fingers give OnMove2, the
	/// right mouse button OnMoveRight, the wheel OnWheel. Positions are screen pixels from the
	/// lower-left corner.
	/// </summary>
	public static class MouseManager
	{
		public static Control ScrolledControl { get; private set; }

		static Control target;
		static bool pressed;
		static bool moved;
		static Vector2 startPos;
		static Vector2 lastPos;
		static Vector2 lastDelta;
		static float lastDeltaTime;
		static Vector2[] lastPos2;
		static bool rightPressed;
		static Control rightTarget;

		public static void Update()
		{
			int touches = Input.touchCount;
			if (touches >= 2) {
				Vector2[] pos = new Vector2[] { Input.GetTouch(0).position, Input.GetTouch(1).position };
				Update2(pos);
				return;
			}
			if (lastPos2 != null) {
				// The fingers are lifted: the two-finger gesture ends.
				if (target != null)
					target.OnEnd();
				target = null;
				lastPos2 = null;
			}
			bool down = touches == 1 || Input.GetMouseButton(0);
			Vector2 p = touches == 1 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
			if (down && !pressed)
				Begin(p);
			else if (down)
				Move(p);
			else if (pressed)
				End(p);

			bool right = touches == 0 && Input.GetMouseButton(1);
			if (right && !rightPressed)
				rightTarget = ControlAt(p);
			else if (right && rightTarget != null && p != lastPos)
				rightTarget.OnMoveRight(p, p - lastPos);
			rightPressed = right;

			float wheel = Input.GetAxis("Mouse ScrollWheel");
			if (wheel != 0) {
				Control c = ControlAt(p);
				if (c != null)
					c.OnWheel(wheel);
			}
			lastPos = p;
		}

		static void Begin(Vector2 p)
		{
			pressed = true;
			moved = false;
			startPos = lastPos = p;
			lastDelta = Vector2.zero;
			lastDeltaTime = 0;
			target = ControlAt(p);
			ScrolledControl = null;
			if (target != null)
				target.OnBegin(p);
		}

		static void Move(Vector2 p)
		{
			Vector2 delta = p - lastPos;
			if (target == null)
				return;
			if (!moved && (p - startPos).magnitude > target.MoveSensitivity) {
				moved = true;
				Control owner = ScrollOwner(target);
				if (owner != target) {
					target.OnEnd();
					target = owner;
					target.OnBegin(startPos);
					delta = p - startPos;
				}
				if (target.IsScrollable())
					ScrolledControl = target;
			}
			if (moved && delta != Vector2.zero)
				target.OnMove(p, delta);
			lastDelta = delta;
			lastDeltaTime = Time.deltaTime;
			lastPos = p;
		}

		static void End(Vector2 p)
		{
			pressed = false;
			Control c = target;
			target = null;
			ScrolledControl = null;
			if (c == null)
				return;
			if (moved) {
				// A fling: in the last frame the pointer still moved more than MoveSensitivity.
				if (lastDelta.magnitude > c.MoveSensitivity)
					c.OnSlide(p, lastDelta, lastDeltaTime);
				c.OnEnd();
			} else {
				if (c.HitTest(p))
					c.OnClick(p);
				c.OnEnd();
			}
		}

		static void Update2(Vector2[] pos)
		{
			if (lastPos2 == null) {
				// A second finger turns a touch into a two-finger gesture, which begins on the
				// control under the fingers' midpoint.
				if (pressed && target != null)
					target.OnEnd();
				pressed = false;
				target = ControlAt((pos[0] + pos[1]) / 2);
				if (target != null)
					target.OnBegin((pos[0] + pos[1]) / 2);
			} else if (target != null) {
				Vector2[] delta = new Vector2[] { pos[0] - lastPos2[0], pos[1] - lastPos2[1] };
				if (delta[0] != Vector2.zero || delta[1] != Vector2.zero)
					target.OnMove2(pos, delta);
			}
			lastPos2 = pos;
		}

		/// <summary>The nearest control from c upwards that owns drags, else c itself.</summary>
		static Control ScrollOwner(Control c)
		{
			for (Control p = c; p != null; p = p.get_parent())
				if (p.IsScrollable() && p.MouseControl)
					return p;
			return c;
		}

		/// <summary>
		/// The topmost (last laid out, a list's rows beneath its other children) visible control under
		/// the point that takes the mouse; controls inside a list or clipping panel count only inside it.
		/// </summary>
		public static Control ControlAt(Vector2 p)
		{
			Control best = null;
			List<Control> all = Control.all;
			for (int i = all.Count - 1; i >= 0; i--) {
				Control c = all[i];
				if (c == null) {
					all.RemoveAt(i);
					continue;
				}
				if (!c.MouseControl || !c.isActiveAndEnabled || c.finalAlpha <= 0 || !c.HitTest(p))
					continue;
				if (best != null && (c.layoutOrder < best.layoutOrder ? !Beneath(best, c) : Beneath(c, best)))
					continue;
				if (Clipped(c, p))
					continue;
				best = c;
			}
			return best;
		}

		/// <summary>
		/// Whether a lies in a row of a list that holds b outside its rows: a list's rows scroll
		/// beneath its other children, such as a row pinned over them.
		/// </summary>
		static bool Beneath(Control a, Control b)
		{
			for (Control row = a, list = a.get_parent(); list != null; row = list, list = list.get_parent())
				if (list is ListControl && ((ListControl)list).IsRow(row))
					for (Control p = b; p != null; p = p.get_parent())
						if (p.get_parent() == list)
							return !((ListControl)list).IsRow(p);
			return false;
		}

		static bool Clipped(Control c, Vector2 p)
		{
			for (Control a = c.get_parent(); a != null; a = a.get_parent())
				if ((a is ListControl || a is ClippingPanel) && !a.HitTest(p))
					return true;
			return false;
		}
	}
}
