using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A screen that PanelManager opens and closes. Opening runs WillOpen, the appearance from 0 to 1
	/// (UpdateAppearanceProgress), then DidOpen; closing runs WillClose, the appearance back to 0, then
	/// DidClose.
	/// </summary>
	public class Panel : Control
	{
		public enum PanelAnchorType { Full, Custom }

		internal enum State { Closed, Opening, Opened, Closing }

		internal State state = State.Closed;
		internal float animationState;
		internal PanelManager manager;

		public Panel()
		{
			MouseControl = true;
			Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
		}

		public virtual PanelAnchorType PanelAnchorX {
			get { return PanelAnchorType.Full; }
		}

		public bool IsOpened {
			get { return state == State.Opened; }
		}

		public bool IsOpening {
			get { return state == State.Opening; }
		}

		public virtual void Close()
		{
			if (manager != null)
				manager.Close(this);
		}

		public virtual void WillOpen()
		{
		}

		public virtual void DidOpen()
		{
		}

		public virtual void WillClose()
		{
		}

		public virtual void DidClose()
		{
		}

		/// <summary>The default appearance is a fade.</summary>
		public virtual void UpdateAppearanceProgress(float animationState)
		{
			alpha = animationState;
		}

		/// <summary>Whether the panel is laid out again while it animates.</summary>
		public virtual bool NeedRedraw(float animationState)
		{
			return true;
		}

		public virtual void Update()
		{
		}

		public virtual void OnDestroy()
		{
		}
	}
}
