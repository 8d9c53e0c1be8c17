/*
 * Event detail screen: a header picture above an info list, with a full-screen gallery. UpdateData
 * loads a "medium_2_" image for the event's media id and sizes the picture 16:9. ImageUpdated then
 * resizes it to the real aspect ratio. OnLayout passes the list's scroll measure to the picture as
 * modeProgress. The gallery opens only while the list is barely scrolled and the picture has
 * media.
 */
using Evrerel.Interface;
using UnityEngine;
using ScaleMode = Evrerel.Interface.ScaleMode;

namespace Evrerel.SolarWalk
{
    public class InfoCalendarEventView : CalendarEventView
    {
        [SerializeField]
        private InfoCalendarPicture _imageControl;
        [SerializeField]
        private Button _bigGalleryButton;

        protected override bool Init() {
            if (!base.Init())
                return false;

            if (InfoList is InfoCalendarInfoList) {
                Button backButton = (InfoList as InfoCalendarInfoList).BackButton;
                backButton.OnButtonClick += BackButtonClicked;
            }

            _imageControl.imageUpdated += ImageUpdated;

            // The gallery prefab is loaded and parented to this view, kept hidden, and wired to
            // close through HideBigGallery.
            _bigGalleryView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/BigGallery"))).GetComponent<BigGalleryView>();
            _bigGalleryView.transform.parent = transform;
            _bigGalleryView.ImageScaleMode = ScaleMode.ASPECT_FILL_TO_FIT_CALINFO;
            _bigGalleryView.Anchor = new Control.anchor[] { Control.anchor.NONE, Control.anchor.NONE};

            if (_bigGalleryView != null) 
            {
                _bigGalleryView.SetActive(false);
                _bigGalleryView.PictureProvider = Provider.imageProvider;
                _bigGalleryView.CloseDelegate = this.HideBigGallery;
            }
            (_infoList as InfoCalendarInfoList).FullscreenButton.OnButtonClick = OpenBigGallery;

            if (_bigGalleryButton != null) 
            {
                _bigGalleryButton.OnButtonClick = OpenBigGallery;
            }

            return true;
        }

        void BackButtonClicked(Button sender) {
            Audio.PlayClick();
            CalendarView.DismissAnimated();
        }
		
		public override void UpdateData()
		{	
			base.UpdateData();
			
			CalendarProvider provider = Provider;
            CalendarEvent e = Event;

            (_infoList as InfoCalendarInfoList).SetTitleAndDate(provider.Formatter.FormatName(e), provider.Formatter.FormatDate(e));

            if (! string.IsNullOrEmpty(e.MediaID)) 
            {
                SetImage(provider.imageProvider, "medium_2_" + e.MediaID);
            } 
            else 
            {
                SetImage(provider.imageProvider, null);
            }

            (_infoList as InfoCalendarInfoList).IsViewButtonHidden = provider.IsViewEventButtonHidden(e); 
		}

        public void SetImage(CalendarImageProvider provider, string imageId) {
            // The provider's thumbnail width is set before Initialize, because Initialize starts
            // the request.
            provider.targetThumbWidth = (int)_imageControl.get_size(false).x;
            _imageControl.Initialize(provider, imageId);
            _imageControl.ImageMode = ScaleMode.ASPECT_FIT;
            if (_imageControl.ImageId != null)
            {
                Vector2 pictureSize = _imageControl.get_size(true);
                // Placeholder height at 16:9, so a width of 640 gives 360.
                _imageControl.DesignSize = new Vector2(pictureSize.x, (int)(pictureSize.x * 9.0f / 16.0f));
            }
            else
                _imageControl.DesignSize = Vector2.zero;
        }

        void ImageUpdated()
        {
            if (_imageControl.ImageId != null)
            {
                Vector2 pictureSize = _imageControl.get_size(true);

                Vector2 imgSize = _imageControl.ImageSize;
                // Height follows the loaded image: width 640 and a 1600x900 image give
                // (int)(640*900/1600) = 360.
                _imageControl.DesignSize = new Vector2(pictureSize.x, (int)(pictureSize.x * imgSize.y / imgSize.x));
            }
            else
                _imageControl.DesignSize = Vector2.zero;
        }

        Vector2 GetPicturePos(BigGalleryView bigGalleryView)
        {
            Vector2 imageSize = _imageControl.get_size(false);
            Vector2 imagePos = _imageControl.get_position();
            Vector2 pos = bigGalleryView.get_position();
            Vector2 gallerySize = bigGalleryView.get_size(false);
            // The picture's offset from the gallery centre, in design units, so open and close
            // animations start and end on the picture.
            return (imagePos - pos + gallerySize * 0.5f - imageSize * 0.5f) / bigGalleryView.PixelScale;
        }
		
		private void OpenBigGallery(Button sender)
		{
            // Above 0.05 the list is scrolled and the picture is fading, so the gallery does not
            // open.
            if (_imageControl.modeProgress > 0.05f || ! _imageControl.HasMedia) {
                return;
            }
            
			if (_bigGalleryView != null) 
			{
				_bigGalleryView.pictures = new string[] {_imageControl.ImageId};
				_bigGalleryView.DesignSize = new Vector2(Screen.width, Screen.height) / PixelScale;
				// Places the screen-sized gallery relative to this view's position and size.
				_bigGalleryView.BorderMin = - this.get_position() / PixelScale + this.get_size(false) * 0.5f / PixelScale - _bigGalleryView.DesignSize * 0.5f;
				_bigGalleryView.SetActive(true);
                _bigGalleryView.ShowImage(0, GetPicturePos(_bigGalleryView), _imageControl.get_size(true));
            }    
		}
		
        public override void HideBigGallery()
        {
            if (_bigGalleryView != null) 
            {
                // Animates back to the picture's rectangle rather than hiding at once.
                _bigGalleryView.CloseImage(GetPicturePos(_bigGalleryView), _imageControl.get_size(true));
            }
        }
        
        public override void OnLayout()
        {	
			if (_imageControl != null && _infoList != null) 
			{
                // The list's scroll measure drives the picture's fade and zoom.
                _imageControl.modeProgress = (_infoList as InfoCalendarInfoList).fakeOffset;
			}
        }
    }
}
