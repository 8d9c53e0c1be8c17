using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Base of every interface element. Geometry is given in design units (DesignSize, BorderMin and
	/// BorderMax, with one anchor per axis) and laid out in pixels (size, position from the parent's
	/// centre) through PixelScale. The interface camera shows one unit per pixel with the origin at the
	/// screen centre, so the pixel position goes straight into transform.localPosition.
	/// </summary>
	public class Control : MonoBehaviour
	{
		public enum anchor { NONE, MIN_SIDE, MAX_SIDE, CENTER, BOTH_SIDE, ANCHOR_TOP, ANCHOR_LEFT }

		public enum horizontal_align { }

		public Vector2 DesignSize;
		public Vector2 BorderMin;
		public Vector2 BorderMax;
		public anchor[] Anchor = new anchor[] { anchor.CENTER, anchor.CENTER };
		public float alpha = 1;
		public float finalAlpha = 1;
		public float forcedScale;
		public bool MouseControl;
		public float MoveSensitivity = 5;

		// Results of the last layout, in pixels.
		public Vector2 size;
		public Vector2 position;
		public Vector3 local_position;

		// Order of the last layout; later means drawn on top.
		internal long layoutOrder;
		static long layoutCounter;

		// Every control made, for MouseManager; destroyed ones are dropped as they are met.
		internal static readonly List<Control> all = new List<Control>();

		public Control() : base()
		{
			all.Add(this);
		}

		public virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
			OnEnableImplEvrerel();
		}

		protected virtual void OnDisable()
		{
			OnDisableImplEvrerel();
		}

		public virtual void OnEnableImplEvrerel()
		{
		}

		public virtual void OnDisableImplEvrerel()
		{
		}

		public float PixelScale
		{
			get { return forcedScale > 0 ? forcedScale : UserInterfaceManager.Scale; }
		}

		public static Vector2 ScreenSize
		{
			get { return new Vector2(Screen.width, Screen.height); }
		}

		// The control this one was last laid out in (or found above it by get_parent).
		public Control parent;

		/// <summary>The nearest control above this one in the transform tree.</summary>
		public Control get_parent()
		{
			Transform t = transform.parent;
			while (t != null) {
				Control c = t.GetComponent<Control>();
				if (c != null)
					return parent = c;
				t = t.parent;
			}
			return parent = null;
		}

		/// <summary>Size in design units (default) or in pixels.</summary>
		public Vector2 get_size(bool design = true)
		{
			return design ? size / PixelScale : size;
		}

		/// <summary>Position of the centre in pixels from the screen centre.</summary>
		public Vector2 get_position()
		{
			Control p = get_parent();
			return p == null ? position : p.get_position() + position;
		}

		public void SetActive(bool active)
		{
			if (gameObject.activeSelf != active)
				gameObject.SetActive(active);
		}

		public void Layout()
		{
			Layout(get_parent());
		}

		/// <summary>
		/// Lays this control out inside the parent (the screen when null), runs OnLayout, then lays out
		/// the controls below it.
		/// </summary>
		public virtual void Layout(Control parent)
		{
			this.parent = parent;
			Vector2 parentSize = parent == null ? ScreenSize : parent.size;
			finalAlpha = alpha * (parent == null ? 1 : parent.finalAlpha);
			layoutOrder = ++layoutCounter;
			float scale = PixelScale;
			for (int i = 0; i < 2; i++) {
				float min = BorderMin[i] * scale, max = BorderMax[i] * scale;
				float half = parentSize[i] / 2;
				switch (Anchor[i]) {
				case anchor.BOTH_SIDE:
					size[i] = parentSize[i] - min - max;
					DesignSize[i] = size[i] / scale;
					position[i] = (min - max) / 2;
					break;
				case anchor.MIN_SIDE:
				case anchor.ANCHOR_TOP:
				case anchor.ANCHOR_LEFT:
					size[i] = DesignSize[i] * scale;
					position[i] = -half + min + size[i] / 2;
					break;
				case anchor.MAX_SIDE:
					size[i] = DesignSize[i] * scale;
					position[i] = half - max - size[i] / 2;
					break;
				case anchor.CENTER:
					size[i] = DesignSize[i] * scale;
					position[i] = (min - max) / 2;
					break;
				default:
					size[i] = DesignSize[i] * scale;
					position[i] = i == 0 ? transform.localPosition.x : transform.localPosition.y;
					break;
				}
			}
			Vector3 lp = new Vector3(position.x, position.y, transform.localPosition.z);
			if (local_position != lp || transform.localPosition != lp) {
				local_position = lp;
				transform.localPosition = lp;
			}
			OnLayout();
			LayoutChildren(transform);
		}

		void LayoutChildren(Transform t)
		{
			for (int i = 0; i < t.childCount; i++) {
				Transform child = t.GetChild(i);
				if (!child.gameObject.activeSelf)
					continue;
				Control c = child.GetComponent<Control>();
				if (c != null)
					c.Layout(this);
				else
					LayoutChildren(child);
			}
		}

		public virtual void OnLayout()
		{
		}

		public float WholePixel(float value)
		{
			return Mathf.Round(value * PixelScale) / PixelScale;
		}

		public float EvenSize(float value)
		{
			return Mathf.Ceil(value * PixelScale / 2) * 2 / PixelScale;
		}

		/// <summary>
		/// Size in design units that holds the children: each child's design size and borders, the
		/// largest per axis. Stretched children count with their own sufficient size unless selfOnly.
		/// </summary>
		public Vector2 sufficient_size(bool withBorders = false, bool selfOnly = false)
		{
			Vector2 result = Vector2.zero;
			for (int i = 0; i < transform.childCount; i++) {
				Transform child = transform.GetChild(i);
				Control c = child.GetComponent<Control>();
				if (c == null || !child.gameObject.activeSelf)
					continue;
				Vector2 inner = c.DesignSize;
				if (!selfOnly) {
					Vector2 s = c.sufficient_size(false, false);
					for (int a = 0; a < 2; a++)
						if (c.Anchor[a] == anchor.BOTH_SIDE)
							inner[a] = s[a];
				}
				Vector2 outer = inner + c.BorderMin + c.BorderMax;
				result = new Vector2(Mathf.Max(result.x, outer.x), Mathf.Max(result.y, outer.y));
			}
			if (withBorders)
				result += BorderMin + BorderMax;
			return result;
		}

		public Vector2 get_sufficient_size(bool withBorders, bool selfOnly)
		{
			return sufficient_size(withBorders, selfOnly);
		}

		public Vector2 sufficientSize()
		{
			return sufficient_size(false, false);
		}

		/// <summary>True when the screen point (pixels from the lower-left corner) is inside.</summary>
		public bool HitTest(Vector2 screenPos)
		{
			Vector2 p = screenPos - ScreenSize / 2 - get_position();
			return Mathf.Abs(p.x) <= size.x / 2 && Mathf.Abs(p.y) <= size.y / 2;
		}

		// Gestures, from MouseManager; positions are screen pixels from the lower-left corner.
		public virtual bool IsScrollable()
		{
			return false;
		}

		public virtual void OnBegin(Vector2 pos)
		{
		}

		public virtual void OnMove(Vector2 pos, Vector2 deltaPos)
		{
		}

		public virtual void OnMoveRight(Vector2 pos, Vector2 deltaPos)
		{
		}

		public virtual void OnMove2(Vector2[] pos, Vector2[] deltaPos)
		{
		}

		public virtual void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
		}

		public virtual void OnEnd()
		{
		}

		public virtual void OnClick(Vector2 pos)
		{
		}

		public virtual void OnWheel(float wheel)
		{
		}
	}
}
