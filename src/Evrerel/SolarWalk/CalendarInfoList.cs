/*
 * List control with one text block and a "view" button. SetText only stores the text and raises a
 * flag. The next OnLayout applies it, restyles it, collapses an empty text to zero height and
 * rebuilds the list. OnLayout also sizes the text item and the button to their content. It
 * rebuilds again whenever the control's size changes.
 */
using UnityEngine;
using Evrerel.Interface;
using ICSharpCode.SharpZipLib;
using System.Linq;
using ICSharpCode.SharpZipLib.GZip;
using Evrerel.MathLib;
using Evrerel.Cache;
using Evrerel.Download;
using Evrerel.Sky;
using Evrerel.Lang;

namespace Evrerel.SolarWalk
{
	public class CalendarInfoList : ListControl {	
		
		[SerializeField] protected SpriteText _textControl;
		[SerializeField] protected Control _textControlItem;
		[SerializeField] protected Button _viewButton;
		[SerializeField] protected Control _viewButtonItem;
		string textString;
		bool _shouldUpdateTexts;
	
		protected bool _isViewButtonHidden = false;
		
		Vector2 prevSize = Vector2.zero;

		public Button ViewButton { get { return _viewButton; } }
		protected Control ViewButtonItem { get { return _viewButtonItem; } }

		#region MonoBehaviour Implementation
		
		public override void Awake()
		{
		}
		
		#endregion
		
		public override void OnLayout()
		{
			// The text wraps to the panel width minus its own horizontal borders, and its item is
			// made as tall as the text plus the vertical borders.
			_textControl.SetExpectedWidth( size.x - _textControl.BorderMin.x - _textControl.BorderMax.x );
			_textControlItem.DesignSize = new Vector2( _textControlItem.DesignSize.x, 
			                                          _textControl.DesignSize.y + _textControl.BorderMin.y + _textControl.BorderMax.y);
					
			
			// The button label is given a whole-pixel, even width. The button itself gets at least
			// 120 units, or more if its content needs it.
			SpriteText textControl = _viewButton.GetComponentsInChildren<SpriteText>(true)[0];
			float width = textControl.GetTextWidth(textControl.Text);
			float viewButtonWidth = EvenSize( WholePixel(width) );
			textControl.DesignSize.x = viewButtonWidth;
						
			_viewButton.DesignSize.x = Mathf.Max( 120, _viewButton.sufficient_size(false, true).x );
			
			
			// Text is applied here rather than in SetText, so it is always set after the widths
			// above are known.
			if( _shouldUpdateTexts )
			{
				_shouldUpdateTexts = false;
				this._textControl.Text = textString;
				
				UIUtils.ChangeStyleRecursively(_textControl.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey );
				if( string.IsNullOrEmpty(this.textString) ) 
				{
					// Empty text is given zero height so its item takes no space.
					_textControl.DesignSize = new Vector2(_textControl.DesignSize.x, 0);
				}
				ResetContent();
				ScrollToPos( 0, false );
			}
			
			// A size change re-lays all items and scrolls to the first one; prevSize starts at
			// zero, so the first layout with any real size does this too.
			if( prevSize != this.size)
			{
			    prevSize = this.size;
                ResetContent();
                ScrollToItem(0,0,false);
			}
            base.OnLayout();
		}
		
		public override bool WillItemDestroy (Control ctrl, int section, int index)
		{
			// Items here are fixed serialized controls, so the list is never allowed to destroy
			// them.
			return false;
		}
		
		public void SetText(string text)
		{
			textString = text;
			_shouldUpdateTexts = true;
		}
		
		public virtual bool IsViewButtonHidden
		{
			get { return _isViewButtonHidden; }
			set
			{
				// Setting the same value is ignored; a change rebuilds the content and scrolls to
				// the top.
				if( value == _isViewButtonHidden ) return ;
				
				_isViewButtonHidden = value;
				ResetContent();
				ScrollToPos( 0, false );
			}
		}

	}
	
}
