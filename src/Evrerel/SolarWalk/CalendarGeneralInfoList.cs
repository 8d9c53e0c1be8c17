/*
 * A fixed three-row info list: image, date with a view button, and text. GetItemSpace measures
 * each row from its content control, and CreateItem returns the same serialized row controls each
 * time instead of building new ones. SetImage, ImageUpdated and ImageTopOffset resize the image,
 * then reset content, scroll to the top and call OnLayout so every row is measured again.
 * GetPicturePos gives the image position that the big gallery opens from and closes back to.
 */
using UnityEngine;
using System;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class CalendarGeneralInfoList : CalendarInfoList
	{
		[SerializeField]
		GalleryPicture _imageControl;
		[SerializeField]
		Control _imageControlItem;
		[SerializeField]
		Button _fullscreenButton;
		[SerializeField]
		Control _dateControlItem;
		[SerializeField]
		SpriteText _dateControl;

		/// <summary>
		/// Taken in Awake, before any resizing, as the smallest date row height while the view
		/// button is shown.
		/// </summary>
		float _originalDateAndButtonItemHeight;

		void Awake()
		{
			base.Awake();
			_originalDateAndButtonItemHeight = _dateControlItem.DesignSize.y;
		}

		void Start()
		{
			_imageControl.imageUpdated += ImageUpdated;
			ResetContent();
		}

		public Button FullscreenButton
		{
			get { return _fullscreenButton; }
		}

		public override float GetItemSpace(int section, int index)
		{
			var space = 0;
			switch (index)
			{
				case 0:
					space = (int)UpdateHeight(_imageControlItem, _imageControl, true);
					break;
				case 1:
					// The date row takes space only when it has text; while the view button is
					// visible it is at least the original height, and the row's DesignSize is
					// raised to match.
					var spaceF = UpdateHeight(_dateControlItem, _dateControl, !string.IsNullOrEmpty(_dateControl.Text));
					if (!_isViewButtonHidden)
					{
						var spaceBounds = _originalDateAndButtonItemHeight;
						spaceF = Mathf.Max(spaceF, spaceBounds);
						_dateControlItem.DesignSize.y = spaceF;
					}

					space = (int)spaceF;
					break;
				case 2:
					space = (int)UpdateHeight(_textControlItem, _textControl, true);
					break;
				default:
					// Only rows 0 to 2 exist, matching ItemCount.
					throw new System.InvalidOperationException();
			}
			return space;
		}

		float UpdateHeight(Control item, Control control, bool show)
		{
			// Row height is the control height plus its two borders, e.g. 40 + 8 + 4 = 52; with
			// show false it returns 0 but still resizes the row.
			item.DesignSize = new Vector2(item.DesignSize.x, control.DesignSize.y + control.BorderMin.y + control.BorderMax.y);
			return show ? (int)item.DesignSize.y : 0;
		}

		public override Control CreateItem(int section, int index)
		{
			Control item = null;
			switch (index)
			{
				case 0:
					item = _imageControlItem;
					break;

				case 1:
					item = _dateControlItem;
					break;

				case 2:
					item = _textControlItem;
					break;
			}
			item.SetActive(true);
			return item;
		}

		public void SetImage(CalendarImageProvider provider, string imageId)
		{
			// The thumbnail width is set to the current image width before the image is requested.
			provider.targetThumbWidth = (int)_imageControl.get_size(false).x;
			_imageControl.Initialize(provider, imageId);
			_imageControl.ImageMode = Evrerel.Interface.ScaleMode.ASPECT_FIT;
			_imageControl.IsThumb = true;
			if (_imageControl.ImageId != null)
			{
				var size = _imageControl.get_size(true);
				// A provisional 16:9 height until the image arrives, e.g. width 320 gives 180.
				_imageControl.DesignSize = new Vector2(size.x, (int)(size.x * 9 / 16));
				_fullscreenButton.SetActive(true);
			}
			else
			{
				_imageControl.DesignSize = Vector2.zero;
				_fullscreenButton.SetActive(false);
			}
			ResetContent();
			ScrollToPos(0, false, false);
			OnLayout();
		}

		public void SetDate(CalendarEvent e)
		{
			if (e != null)
				_dateControl.Text = CalendarProvider.Instance.Formatter.FormatDate(e);
			else
				_dateControl.Text = string.Empty;
		}

		void ImageUpdated()
		{
			if (_imageControl.ImageId != null)
			{
				var size = _imageControl.get_size(true);
				var imgSize = _imageControl.ImageSize;
				// Once loaded, the real aspect ratio is used, e.g. width 320 with an 800x600 image
				// gives 240.
				_imageControl.DesignSize = new Vector2(size.x, size.x * imgSize.y / imgSize.x);
				_fullscreenButton.SetActive(true);
			}
			else
			{
				_imageControl.DesignSize = Vector2.zero;
				_fullscreenButton.SetActive(false);
			}
			ResetContent();
			ScrollToPos(0, false, false);
			OnLayout();
		}

		public void ShowFullscreenImage(BigGalleryView bigGalleryView)
		{
			// Without media, the gallery is not opened.
			if (!_imageControl.HasMedia)
				return;

			if (bigGalleryView != null)
			{
				bigGalleryView.pictures = new string[] { _imageControl.ImageId };
				bigGalleryView.SetActive(true);
				bigGalleryView.ShowImage(0, GetPicturePos(bigGalleryView), _imageControl.DesignSize);
			}
		}

		public void HideBigGallery(BigGalleryView bigGalleryView)
		{
			if (bigGalleryView != null)
				bigGalleryView.CloseImage(GetPicturePos(bigGalleryView), _imageControl.DesignSize);
		}

		Vector2 GetPicturePos(BigGalleryView bigGalleryView)
		{
			var size = _imageControl.get_size(false);
			var pos = _imageControl.get_position();
			var bigPos = bigGalleryView.get_position();
			var bigSize = bigGalleryView.get_size(false);
			// The image's offset from the gallery position, corrected by half the difference in
			// their sizes and divided by the gallery's PixelScale, so the open and close
			// animations start from the image.
			return (pos - bigPos + bigSize * 0.5f - size * 0.5f) / bigGalleryView.PixelScale;
		}

		public int ImageTopOffset
		{
			get
			{
				return (int)_imageControl.BorderMax.y;
			}
			set
			{
				// An unchanged value skips the relayout.
				if (_imageControl.BorderMax.y == value)
					return;

				_imageControl.BorderMax = new Vector2(_imageControl.BorderMax.x, value);
				ResetContent();
				ScrollToPos(0, false, false);
				OnLayout();
			}
		}

		public override int ItemCount(int section)
		{
			return 3;     // Image + date + text
		}

		public override bool IsViewButtonHidden
		{
			set
			{
				// The button is shown or hidden before the base setter stores the flag that
				// GetItemSpace reads.
				_viewButton.SetActive(!value);
				base.IsViewButtonHidden = value;
			}
		}
	}
}
