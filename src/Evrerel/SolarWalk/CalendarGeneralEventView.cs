/*
 * Event detail view that adds a fullscreen image gallery and hardware back handling to
 * CalendarEventView. Once base setup succeeds, Init loads the BigGallery prefab as a child, hides
 * it, and connects it to the provider's image provider and to HideBigGallery. UpdateData passes
 * the event's image id and date to the info list and lays it out again. The back handler is
 * attached only between WillBePresented and WillBeDismissed.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class CalendarGeneralEventView : CalendarEventView
	{
		protected override bool Init()
		{
			if (!base.Init())
				return false;

			((CalendarGeneralInfoList)_infoList).FullscreenButton.OnButtonClick += FullscreenButtonClicked;

			// The gallery is created once per successful Init and parented to this view.
			_bigGalleryView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/BigGallery"))).GetComponent<BigGalleryView>();
			_bigGalleryView.transform.parent = transform;
			_bigGalleryView.ImageScaleMode = Evrerel.Interface.ScaleMode.ASPECT_FIT;
			_bigGalleryView.Anchor = new Control.anchor[] { Control.anchor.ANCHOR_TOP, Control.anchor.ANCHOR_LEFT };
			if (_bigGalleryView != null)
			{
				_bigGalleryView.SetActive(false);
				_bigGalleryView.PictureProvider = Provider.imageProvider;
				_bigGalleryView.CloseDelegate = HideBigGallery;
			}

			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			return true;
		}

		public override void UpdateData()
		{
			base.UpdateData();

			var provider = Provider;
			var e = Event;

			var infoList = (CalendarGeneralInfoList)_infoList;
			// The image id is the MediaID with a prefix added; an empty MediaID clears the image
			// with a null id.
			if (!string.IsNullOrEmpty(e.MediaID))
				infoList.SetImage(provider.imageProvider, "medium_2_" + e.MediaID);
			else
				infoList.SetImage(provider.imageProvider, null);

			infoList.SetDate(e);

			infoList.Layout(infoList.get_parent());
		}

		void FullscreenButtonClicked(Button sender)
		{
			Audio.PlayClick();

			// Screen pixels divided by PixelScale give design units, e.g. 1080x1920 at scale 2
			// gives 540x960; BorderMin then centers the gallery on this view's center.
			_bigGalleryView.DesignSize = new Vector2(Screen.width, Screen.height) / PixelScale;
			_bigGalleryView.BorderMin = -get_position() / PixelScale + get_size(false) * 0.5f / PixelScale - _bigGalleryView.DesignSize * 0.5f;

			((CalendarGeneralInfoList)_infoList).ShowFullscreenImage(_bigGalleryView);
		}

		public override void HideBigGallery()
		{
			((CalendarGeneralInfoList)_infoList).HideBigGallery(_bigGalleryView);
		}

		public override void WillBePresented(CalendarSubview previousView)
		{
			base.WillBePresented(previousView);

			// Paired with the removal in WillBeDismissed, so back presses reach this view only
			// while it is presented.
			HardwareInputManager.BackPressed += BackHandler;
		}

		public override void WillBeDismissed(CalendarSubview previousView)
		{
			HardwareInputManager.BackPressed -= BackHandler;

			base.WillBeDismissed(previousView);
		}

		private void BackHandler()
		{
			// Back closes an open gallery first; only when the gallery is hidden does it dismiss
			// the view.
			if ((_bigGalleryView != null) && _bigGalleryView.gameObject.activeSelf)
			{
				HideBigGallery();
			}
			else
			{
				Audio.PlayClick();
				CalendarView.DismissAnimated();
			}
		}
	}
}
