using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A list row that can be tapped: an optional control on the left (an icon), an optional one on
	/// the right (details), and two lines of text between them, the title over the comment.
	/// </summary>
	public class ListItem : Button
	{
		const float Spacing = 8;

		[SerializeField]
		Control _left;
		[SerializeField]
		Control _right;
		[SerializeField]
		SpriteText _textControl;
		[SerializeField]
		SpriteText _commentControl;

		/// <summary>The left control; a new one is placed under this row at its left edge.</summary>
		public Control Left
		{
			get { return _left; }
			set
			{
				_left = value;
				if (value != null) {
					value.transform.parent = transform;
					value.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.CENTER };
					value.BorderMin.x = Spacing;
				}
				UpdateBorders();
			}
		}

		/// <summary>The right control; a new one is placed under this row, keeping its own anchors.</summary>
		public Control Right
		{
			get { return _right; }
			set
			{
				_right = value;
				if (value != null)
					value.transform.parent = transform;
				UpdateBorders();
			}
		}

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

		public string TextColorTag
		{
			get { return _textControl.colorTag; }
			set { _textControl.colorTag = value; }
		}

		public string CommentColorTag
		{
			get { return _commentControl.colorTag; }
			set { _commentControl.colorTag = value; }
		}

		/// <summary>
		/// Fits the texts between the left and right controls. The right control takes only the
		/// width of what it shows, so details with nothing shown leave the texts the whole row.
		/// </summary>
		public void UpdateBorders()
		{
			float min = Spacing;
			if (_left != null && _left.gameObject.activeSelf)
				min += _left.BorderMin.x + _left.DesignSize.x;
			float max = Spacing;
			if (_right != null && _right.gameObject.activeSelf)
				max += _right.BorderMax.x + _right.sufficient_size(false, true).x;
			_textControl.BorderMin.x = _commentControl.BorderMin.x = min;
			_textControl.BorderMax.x = _commentControl.BorderMax.x = max;
		}

		public override void OnLayout()
		{
			UpdateBorders();
			base.OnLayout();
		}
	}
}
