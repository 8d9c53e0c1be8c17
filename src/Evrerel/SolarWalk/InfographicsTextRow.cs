/*
 * Text row with key and value labels and a pair of separators. It splits a given width between the
 * labels and sizes its height from its tallest text.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class InfographicsTextRow : InfographicsRow
	{
		[SerializeField]
		private SpriteText _key;
		[SerializeField]
		private SpriteText _value;
		[SerializeField]
		private Control _leftSeparator;
		[SerializeField]
		private Control _rightSeparator;

		public InfographicsTextRow()
		{
		}
		
		public SpriteText Key
		{
			get
			{
				return _key;
			}
		}

		public SpriteText Value
		{
			get
			{
				return _value;
			}
		}

		/// <summary>
		/// The getter reports only the left separator; the setter toggles both, calling SetActive
		/// only when the state changes.
		/// </summary>
		public bool IsSeparatorVisible
		{
			set
			{
				if (_leftSeparator.gameObject.activeSelf != value)
				{
					_leftSeparator.gameObject.SetActive(value);
				}
				if (_rightSeparator.gameObject.activeSelf != value)
				{
					_rightSeparator.gameObject.SetActive(value);
				}
			}
			get
			{
				return _leftSeparator.gameObject.activeSelf;
			}
		}

		/// <summary>
		/// The right half takes w minus the left half, so the two add up to w. Each label then
		/// loses one pixel and its own horizontal borders.
		/// </summary>
		public void SetExpectedWidth(float w)
		{
			var halfWidth = (int)WholePixel(0.5f * w);
			var rightWidth = (int)WholePixel(w - halfWidth);

			var borderExtra = 1;
			Key.SetExpectedWidth(halfWidth - borderExtra - Key.BorderMax.x - Key.BorderMin.x);
			Value.SetExpectedWidth(rightWidth - borderExtra - Value.BorderMax.x - Value.BorderMin.x);
		}

		/// <summary>
		/// Padding is taken from the first text as defaultHeight minus the height of "T", then
		/// added to the tallest design height among all texts, inactive ones included. For example,
		/// defaultHeight 40, "T" 24 and a tallest text of 60 give 76; with no texts the result is
		/// defaultHeight.
		/// </summary>
		public int CalcHeight(int defaultHeight)
		{
			var spriteTexts = this.GetComponentsInChildren<SpriteText>(true);

			int maxTextHeight = 0;
			int? heightExtra = null;
			foreach (var spriteText in spriteTexts)
			{
				var from = (int)spriteText.DesignSize.y;
				if (maxTextHeight < from)
				{
					maxTextHeight = from;
				}
				if (heightExtra == null)
				{
					heightExtra = defaultHeight - (int)spriteText.GetTextSizeSimple("T").y;
				}
			}
			if (heightExtra != null)
			{
				maxTextHeight += heightExtra.Value;
			}
			maxTextHeight = Mathf.Max(defaultHeight, maxTextHeight);

			return maxTextHeight;
		}
	}
}
