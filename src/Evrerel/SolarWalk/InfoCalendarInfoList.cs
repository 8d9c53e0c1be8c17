/*
 * Info list with exactly three items: a full-height transparent spacer that acts as the
 * full-screen button, a header with title, date and view button, and the text body. fakeOffset
 * measures how far the header has scrolled up. It drives a shader value, the backgrounds' alpha,
 * the arrow and the picture fade in the event view. SetTitleAndDate sizes the header and scrolls
 * back to the top.
 */
using System;
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel.SolarWalk
{
    public class InfoCalendarInfoList : CalendarInfoList
    {
        [SerializeField]
        protected Button _fakeControl;
        [SerializeField]
        protected Control _fakeControlBackrgrounds;
        [SerializeField]
        protected Material _specialMaterial;
        [SerializeField]
        protected SpriteText _titleControl;
        [SerializeField]
        protected SpriteText _dateControl;
        [SerializeField]
        protected Control _arrowControl;
        [SerializeField]
        private Button _backButton;
        [SerializeField]
        private Control textContainer;

		public float fakeOffset {
			get {
				// With height 800, header 100 and text 200: ground is 700, the half point is 400,
				// the minimum is 500; a header edge at 600 gives offset 0.5, so 0.5 is returned.
				// Text taller than half the height clamps the minimum to 400.
				float groundPos = get_size(true).y - _viewButtonItem.DesignSize.y;
				float maximumPos = get_size(true).y * 0.5f;
                float minimumPos = get_size(true).y - _viewButtonItem.DesignSize.y - _textControlItem.DesignSize.y;
				minimumPos = Mathf.Max(maximumPos, minimumPos);
				float pos = Mathf.Clamp(_viewButtonItem.BorderMax.y, minimumPos, groundPos);
				// Maps the scroll position into 0..1 and inverts it, so 0 is unscrolled and 1 is
				// fully scrolled. When the text fits, ground and minimum can be equal; that case
				// counts as unscrolled.
				float offset = groundPos != minimumPos ? (pos - minimumPos) / (groundPos - minimumPos) : 1.0f;
				
				return 1.0f - offset;
			}
		}

		public Button FullscreenButton {
			get {
				return _fakeControl;
			}
		}
		
        public Button BackButton {
            get {
                return _backButton;
            }
        }

        public override void OnLayout()
        {
            // The first SpriteText child, inactive ones included, is taken as the back button's
            // label; its width is rounded to whole pixels and made even.
            SpriteText backButtonLabel = _backButton.GetComponentsInChildren<SpriteText>(true)[0];            
            
            float textWidth = backButtonLabel.GetTextWidth(backButtonLabel.Text);
            float newWidth = EvenSize(WholePixel(textWidth));
            backButtonLabel.DesignSize.x = newWidth;

            // The back button is at least 120 wide.
            _backButton.DesignSize.x = Mathf.Max(120.0f, _backButton.get_sufficient_size(false, true).x);
            float labelWidth = _backButton.DesignSize.x + 15.0f;
            _backButton.BorderMax.x = 5.0f;
            
            if (_viewButton.gameObject.activeInHierarchy) 
            {
                labelWidth += _viewButton.DesignSize.x;
                // The view button sits next to the back button, and its width is added so the text
                // container leaves room for both.
                _viewButton.BorderMax.x = 5.0f + _backButton.DesignSize.x;
            }

            textContainer.DesignSize.x = get_size(true).x - 10.0f - labelWidth;

            // The spacer takes item 0's height, so the header starts at the bottom of the control.
            _fakeControl.DesignSize.y = GetItemSpace(0, 0);

            _specialMaterial.SetFloat("_Full", fakeOffset);
            _fakeControlBackrgrounds.alpha = fakeOffset;
            // (2(f-0.5))^4 is 0 at 0.5 and 1 at both ends; the sign flips the arrow vertically
            // once f drops below 0.5.
            _arrowControl.alpha = Mathf.Pow((fakeOffset - 0.5f) * 2.0f, 4.0f);
            _arrowControl.transform.localScale = new Vector3(1.0f, 1.0f * Mathf.Sign(fakeOffset - 0.5f), 1.0f);
            base.OnLayout();
        }

        public override int ItemCount(int section) 
        {
            return 3;
        }
        
        public override float GetItemSpace(int section, int index) 
        {
            float result = 0.0f;
            switch (index) 
            {
                case 0:
					// Everything except the header, so unscrolled only the header shows under the
					// picture.
					result = (int)Mathf.Ceil(get_size(true).y - _viewButtonItem.DesignSize.y);
                    break;
                case 1:
                    result = (int)Mathf.Ceil(_viewButtonItem.DesignSize.y);
                    break;
                case 2:
                    // Recomputes the text item's height from the text control and its borders on
                    // each query.
                    _textControlItem.DesignSize = new Vector2(_textControlItem.DesignSize.x, _textControl.DesignSize.y + 
                        _textControl.BorderMin.y + _textControl.BorderMax.y);
                    result = (int)Mathf.Ceil(_textControlItem.DesignSize.y);
                    break;
            }
            
            return result;
        }
        
        public override Control CreateItem(int section, int index) 
        {
            Control result = null;
            switch (index) 
            {
                case 0:
                    result = _fakeControl;
                    break;
                case 1:
                    result = _viewButtonItem;
                    break;
                case 2:
                    result = _textControlItem;
                    break;
            }
            
            return result;
        }

        public override bool IsViewButtonHidden {
            set 
            {
                _viewButton.SetActive(! value);
                // When shown, the view button is moved into the header item; when hidden it is
                // detached.
                _viewButton.transform.parent = ! value ? ViewButtonItem.transform : null;
                base.IsViewButtonHidden = value;
            }
        }

        public void SetTitleAndDate(string titleText, string dateText)
        {
            _titleControl.Text = titleText;

            if (String.IsNullOrEmpty(titleText))
                _titleControl.DesignSize = new Vector2(_titleControl.DesignSize.x, 0.0f);

            _dateControl.Text = dateText;

            if (String.IsNullOrEmpty(dateText))
                _dateControl.DesignSize = new Vector2(_dateControl.DesignSize.x, 0.0f);

            // The date sits 10 below the title; an empty title or date collapses to zero height.
            _dateControl.BorderMax.y = _titleControl.DesignSize.y + 10.0f;

            float imageHeight = 64.0f;

            // The header is at least 64 tall: title + date + 18, or 64 if that is larger.
            _viewButtonItem.DesignSize.y = Mathf.Max(_titleControl.DesignSize.y + _dateControl.DesignSize.y + 8.0f + 10.0f, imageHeight);

            ResetContent();
            // Content is rebuilt and scrolled to the top without animation.
            ScrollToPos(0.0f, false, false);
        }
    }
}
