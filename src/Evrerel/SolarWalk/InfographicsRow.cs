/*
 * Abstract base for infographics rows. It aligns a key label's line count with its value, and
 * splits spare width into the borders of two containers.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public abstract class InfographicsRow : PortionsControl
	{
		[SerializeField]
		private Control _leftBorderedContainer;
		[SerializeField]
		private Control _rightBorderedContainer;

		protected InfographicsRow()
		{
		}

		/// <summary>
		/// Pads the key with trailing newlines so it spans as many displayed lines as the value;
		/// for example, a value showing 3 lines and a key showing 1 adds 2. The padding starts from
		/// LocalizedName, not from the display string.
		/// </summary>
		public static void SetKeyAndValue(SpriteText key, SpriteText value, InfographicsItemInfo itemInfo)
		{
			if (key == null || value == null || itemInfo == null)
			{
				return;
			}

			key.Text = itemInfo.LocalizedName;
			value.Text = itemInfo.LocalizedValue;
			var keyBefore = key.DisplayString;
			var valueBefore = value.DisplayString;
			var count = valueBefore.Count(c => c == '\n') - keyBefore.Count(c => c == '\n');
			if (count > 0)
			{
				var builder = new StringBuilder(itemInfo.LocalizedName, itemInfo.LocalizedName.Length + count);
				while (count > 0)
				{
					builder.Append('\n');
					count--;
				}
				key.Text = builder.ToString();
			}
		}

		public void SetBordersForExtraSpace(int space)
		{
			if (space > 0)
			{
				// For example, space 10 gives left 3 and right 2. The left container gets 3 then 2
				// and the right gets 2 then 3, so the four borders add up to 10. Non-positive
				// space leaves the borders unchanged.
				var spaceLeft = space / 3;
				var spaceRight = (space - 2 * spaceLeft) / 2;
				if (_leftBorderedContainer != null)
				{
					_leftBorderedContainer.BorderMin = new Vector2(spaceLeft, 0);
					_leftBorderedContainer.BorderMax = new Vector2(spaceRight, 0);
				}
				if (_rightBorderedContainer != null)
				{
					_rightBorderedContainer.BorderMin = new Vector2(spaceRight, 0);
					_rightBorderedContainer.BorderMax = new Vector2(spaceLeft, 0);
				}
			}
		}

		public virtual void UnloadAssets()
		{

		}
	}
}
