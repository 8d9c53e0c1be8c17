/*
 * A button cell for one event row, with title and comment text, an icon and a separator.
 * IconHidden starts the text either at the icon's left border or past the icon plus a fixed gap.
 * IsGrayedOut swaps the style colour tags and restyles the cell.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class CalendarEventItemView : Button
	{
		#region Constants
		/// <summary>
		/// Gap between the icon's right edge and the text when the icon is shown.
		/// </summary>
		private const int BORDER_BEFORE_TEXT = 12;
		#endregion

		#region Serialized properties
		[SerializeField] private SpriteText _textControl;
		[SerializeField] private SpriteText _commentControl;
		[SerializeField] private Evrerel.Interface.Sprite _iconControl;
		[SerializeField] private Control _separator;
		#endregion

		#region Private fields
		// prefs
		private bool _iconHidden = false;
		#endregion

		#region Properties
		public Control Separator { get { return _separator; } }
		#endregion

		public int Index { get; set; }

		public string Text
		{
			get { return _textControl.Text; }
			set { _textControl.Text = value; }
		}

		public string Comment
		{
			get { return _commentControl.Text; }
			set { _commentControl.Text = value; }
		}

		public void SetIcon(MaterialSubregion icon)
		{
			// A null icon or material leaves the previous icon in place, which a recycled cell
			// keeps.
			if (icon == null || icon.Material == null) return;

			_iconControl.uv_left = icon.Rect.x;
			_iconControl.uv_top = icon.Rect.y;
			_iconControl.uv_width = icon.Rect.width;
			_iconControl.uv_height = icon.Rect.height;
			_iconControl.SetMaterial(icon.Material);
			_iconControl.uv_size = Vector2.zero;
		}

		public bool IconHidden
		{
			get
			{
				return _iconHidden;
			}
			set
			{
				_iconHidden = value;
				_iconControl.SetActive(!_iconHidden);

				// With icon BorderMin.x 10 and width 40, a shown icon starts the text at 10 + 40 +
				// 12 = 62; a hidden icon starts it at 10.
				int defaultBorder = (int) _iconControl.BorderMin.x;
				if (!_iconHidden)
				{
					defaultBorder += (int) _iconControl.DesignSize.x + BORDER_BEFORE_TEXT;
				}
				_textControl.BorderMin = new Vector2(defaultBorder, _textControl.BorderMin.y);
				_commentControl.BorderMin = new Vector2(defaultBorder, _commentControl.BorderMin.y);
			}
		}

		private bool _isGrayedOut = false;

		public bool IsGrayedOut
		{
			get
			{
				return _isGrayedOut;
			}
			set
			{
				// An unchanged value skips the restyle; a new cell starts not grayed out.
				if (value == _isGrayedOut) return;
				_isGrayedOut = value;
				_textControl.colorTag = !_isGrayedOut ? "cellTextColor" : "cellDarkTextColor";
				_commentControl.colorTag = !_isGrayedOut ? "cellBottomTextColor" : "cellDarkBottomTextColor";
				UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			}
		}
	}
}
