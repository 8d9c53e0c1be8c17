/*
 * A list row button with a text label, an icon sprite and a separate detail button. SetIcon copies
 * a material subregion's rectangle into the sprite's UV fields and then applies its material.
 */
using System;
using UnityEngine;
using ICSharpCode.SharpZipLib;
using Evrerel.MathLib;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;
using Evrerel.Lang;
using Evrerel.Network;
using Evrerel.Download;
using Evrerel.Cache;

namespace Evrerel.SolarWalk
{
	public class CalendarCategoryItemView : Button {
	
		const int BORDER_BEFORE_TEXT = 8;
		
		#region Serialized Class Attributes
		
		[SerializeField] SpriteText _textControl;
		[SerializeField] Sprite _iconControl;
		[SerializeField] Button _detailButton;

		#endregion
		
		#region Properties
		
		public Button DetailButton { get { return _detailButton; } }
		
		public int Index { get; set; }
		
		public string Text { get 
			{
				return _textControl.Text;
			}
			set
			{
				_textControl.Text = value;
			}
		}
			
			public void SetIcon(MaterialSubregion icon)
		{
			// A null icon or material returns early and leaves the sprite as it was, so a reused
			// row keeps whatever icon it showed before.
			if( icon == null || icon.Material == null ) return;
			
			_iconControl.uv_left = icon.Rect.x;
			_iconControl.uv_top = icon.Rect.y;
			_iconControl.uv_width = icon.Rect.width;
			_iconControl.uv_height = icon.Rect.height;
			_iconControl.SetMaterial( icon.Material );
			// uv_size is reset to zero after the material and UV edges are set.
			_iconControl.uv_size = Vector2.zero;
		}
		
		#endregion
	}
	
}
