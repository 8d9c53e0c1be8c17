/*
 * Shows one calendar category as a subview with two tabs: a general-info panel (title,
 * description, image, fullscreen gallery) and a list of the category's events. Init builds the
 * info list and gallery, wires the tab, back-button and list handlers, and returns false if the
 * base init fails. UpdateData and UpdateView both call Init first. UpdateData fills the title, the
 * info panel and the events from Provider and Category. UpdateView runs on presentation and on
 * each tab change; it activates the list for the selected tab and fits the shared clipping panel
 * to it.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class CalendarCategoryView : CalendarSubview
	{
		#region Serialized properties
		// 列表对象
		[SerializeField] private CalendarEventList _eventList;

		/// <summary>
		/// Instantiated once in Init to create _infoList.
		/// </summary>
		[SerializeField] private GameObject _infoListPrefab;

		/// <summary>
		/// Holds the two tab checkboxes; OnLayout splits its width between them.
		/// </summary>
		[SerializeField] private TabControl _tabControl;

		[SerializeField] private CheckBox _infoCheckBox;
		[SerializeField] private CheckBox _eventsCheckBox;

		[SerializeField] private NavigationBar _titleBar;
		#endregion

		/// <summary>
		/// Null until Init has run, so every method that touches it calls Init first.
		/// </summary>
		private CalendarGeneralInfoList _infoList;
		/// <summary>
		/// Loaded from a Resources prefab in Init and parented under this view.
		/// </summary>
		private BigGalleryView _bigGalleryView;
		private SpriteText _titleControl;
		private Button _backButton;

		private CalendarCategory _category;

		#region Properties
		public CalendarCategory Category
		{
			get { return _category; }
			set
			{
				// Assigning a category doesn't refresh anything; UpdateData reads it on its next
				// call.
				if (_category == value) return;
				_category = value;
			}
		}
		#endregion

		#region MonoBehaviour contract
		void OnDestroy()
		{
			// Detaches the two event-list handlers that Init subscribes.
			_eventList.ItemClicked -= EventList_ItemClicked;
			_eventList.ItemInfoClicked -= EventList_ItemInfoClicked;
		}
		#endregion

		#region Control contract
		public override void OnLayout()
		{
			// calculate half tab width
			base.OnLayout();
			// Splits the tab width so the odd unit goes to the events tab: a width of 301 gives
			// the info box (int)150.5 = 150 with BorderMax.x 151, and the events box 151 wide
			// starting at BorderMin.x 150.
			float tabWidth = _tabControl.get_size(true).x;
			_infoCheckBox.DesignSize = new Vector2((int)(tabWidth / 2), _infoCheckBox.DesignSize.y);
			_infoCheckBox.BorderMax = new Vector2(tabWidth - _infoCheckBox.DesignSize.x, _infoCheckBox.BorderMax.y);
			_eventsCheckBox.DesignSize = new Vector2(tabWidth - _infoCheckBox.DesignSize.x, _eventsCheckBox.DesignSize.y);
			_eventsCheckBox.BorderMin = new Vector2(_infoCheckBox.DesignSize.x, _eventsCheckBox.BorderMin.y);
		}
		#endregion

		protected override bool Init()
		{
			// If the base init fails, none of the lists, handlers or the gallery are set up.
			if (!base.Init()) return false;

			// event list init
			if (_eventList.clippingPanel == null)
			{
				// setup the clipping when we've loaded calendar canvas
				_eventList.clippingPanel = CalendarView.ListClippingPanel;
			}

			// info list init
			_infoList = Instantiate(_infoListPrefab).GetComponent<CalendarGeneralInfoList>();
			// Both lists share CalendarView's clipping panel; UpdateView resizes it to whichever
			// list is shown.
			_infoList.clippingPanel = CalendarView.ListClippingPanel;
			_infoList.transform.parent = transform;
			// Puts the info list's BorderMax.y at the tab control's BorderMax.y plus its height,
			// so the list is offset past the tabs.
			_infoList.BorderMax = new Vector2(_infoList.BorderMax.x, _tabControl.BorderMax.y + _tabControl.DesignSize.y);
			_infoList.ImageTopOffset = 10;
			_infoList.IsViewButtonHidden = true;
			_infoList.FullscreenButton.OnButtonClick = FullscreenButtonClicked;
			_infoList.SetDate(null);
			// Both lists start hidden; nothing shows until UpdateView runs for a selected tab.
			_infoList.SetActive(false);

			// hide events list, tabcontrol init
			_eventList.SetActive(false);
			_tabControl.AddElement(_infoCheckBox, false);
			_tabControl.AddElement(_eventsCheckBox, false);
			// Every tab change goes through TabSelected, which calls UpdateView.
			_tabControl.OnElementSelected += TabSelected;

			// titlebar init
			_titleControl = _titleBar.transform
				.Find("CalendarTitle").GetComponent<SpriteText>();

			// These children are looked up by name; if one is missing, Find returns null and
			// GetComponent throws.
			_backButton = _titleBar.transform
				.Find("BackButton").GetComponent<Button>();
			_backButton.OnButtonClick += BackButtonClicked;

			SimpleWaitWheel wheel = _titleBar.transform
				.Find("NavigationWaitWheel").GetComponent<SimpleWaitWheel>();
			// Only the title bar's own wheel is hidden here; UpdateData hides CalendarView's wheel
			// separately.
			wheel.SetActive(false);

			_eventList.ItemClicked += EventList_ItemClicked;
			_eventList.ItemInfoClicked += EventList_ItemInfoClicked;

			_bigGalleryView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/BigGallery"))).GetComponent<BigGalleryView>();
			_bigGalleryView.transform.parent = base.transform;
			_bigGalleryView.ImageScaleMode = Evrerel.Interface.ScaleMode.ASPECT_FIT;
			_bigGalleryView.Anchor = new Control.anchor[2];
			
			if (_bigGalleryView != null)
			{
				_bigGalleryView.SetActive(false);
				// The gallery takes images from the provider that is set at Init time.
				_bigGalleryView.PictureProvider = Provider.imageProvider;
				_bigGalleryView.CloseDelegate = HideBigGallery;
			}

			// Runs last so the restyle also reaches the info list and gallery parented above.
			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			return true;
		}

		public void SelectInfoTab()
		{
			_tabControl.SelectElement(_infoCheckBox);
		}

		public void SelectEventsTab()
		{
			_tabControl.SelectElement(_eventsCheckBox);
		}

		private void UpdateView()
		{
			Init();
			// Lays out the info list before the tab check, then again after it is activated when
			// the info tab is selected. If neither checkbox is selected, no list is toggled.
			_infoList.Layout(_infoList.get_parent());

			CheckBox current = _tabControl.GetSelected();
			if (current == _infoCheckBox)
			{
				_eventList.SetActive(false);

				_infoList.SetActive(true);
				// Fits the clipping panel to the visible list's vertical borders; the x components
				// are zero.
				CalendarView.LayoutListClippingPanel(
					new Vector2(0, _infoList.BorderMin.y),
					new Vector2(0, _infoList.BorderMax.y));

				_infoList.Layout(_infoList.get_parent());
			}
			else if (current == _eventsCheckBox)
			{
				_infoList.SetActive(false);

				_eventList.SetActive(true);
				CalendarView.LayoutListClippingPanel(
					new Vector2(0, _eventList.BorderMin.y),
					new Vector2(0, _eventList.BorderMax.y));
			}
		}

		public override void WillBePresented(CalendarSubview previousView)
		{
			base.WillBePresented(previousView);
			UpdateView();
		}

		public override void UpdateData()
		{
			Init();

			// refresh list if bound
			CalendarProvider provider = this.Provider;
			CalendarCategory category = this.Category;
			// With no provider or category bound, the previous content stays as it was.
			if (provider == null || category == null) return;

			_titleControl.Text = provider.Formatter.FormatName(category);
			CalendarView.WaitWheel.SetActive(false);


			_infoList.SetText(provider.Formatter.FormatDescription(category));
			if (!string.IsNullOrEmpty(category.MediaID))
			{
				// The image key is "medium_2_" plus the category's MediaID; an empty MediaID
				// passes null instead.
				_infoList.SetImage(provider.imageProvider, "medium_2_" + category.MediaID);
			}
			else
			{
				_infoList.SetImage(provider.imageProvider, null);
			}

			_infoList.SetDate(null);
			_infoList.Layout(_infoList.get_parent());

			IList<CalendarEvent> events = provider.GetEvents(category);

			_eventList.Formatter = provider.Formatter;
			// The list is replaced when events exist, or when the provider reports a failed
			// update; in that case a null list shows zero rows, because ItemCount returns 0 for
			// null.
			if (provider.FailedToUpdateData || events != null)
			{
				// update events list
				_eventList.AreIconsHidden = provider.AreCategoryEventIconsHidden(Category);
				// Setting Events resets the list content and scrolls it back to the top.
				_eventList.Events = events;
				_eventList.Layout(_eventList.get_parent());
			}
		}

		private void BackButtonClicked(Button sender)
		{
			Audio.PlayClick();
			CalendarView.DismissAnimated();
		}

		private void TabSelected(TabControl who, CheckBox sender)
		{
			Audio.PlayClick();
			UpdateView();
		}

		private void FullscreenButtonClicked(Button sender)
		{
			Audio.PlayClick();
			// Sizes the gallery to the full screen in design units; for example a 2048×1536 screen
			// with PixelScale 2 gives 1024×768.
			_bigGalleryView.DesignSize = new Vector2(Screen.width, Screen.height) / PixelScale;
			// Places the gallery's min corner so its centre meets this view's centre, after
			// undoing this view's own position.
			_bigGalleryView.BorderMin = -get_position() / PixelScale + get_size(false) * 0.5f / PixelScale - _bigGalleryView.DesignSize * 0.5f;
			_infoList.ShowFullscreenImage(_bigGalleryView);
		}

		private void HideBigGallery()
		{
			_infoList.HideBigGallery(_bigGalleryView);
		}

		private void EventList_ItemClicked(object sender, CalendarListItemClickedEventArgs e)
		{
			// Ignores indices beyond the current event count, because cells built from an earlier
			// list keep their captured index.
			if (e.Index >= _eventList.Events.Count) return;
			CalendarEvent data = _eventList.Events[e.Index];

			#region FLURRY
			// Logs an analytics event carrying the event's name, then opens the event view.
			FlurryAgent.Instance.logEvent(
			    "Calendar event selected",
			    new Dictionary<string, string>()
			    {
			        { "Event", data.Name }
				});
			#endregion

			CalendarEventView.PresentEventViewAnimated(CalendarView, data);
		}

		private void EventList_ItemInfoClicked(object sender, CalendarListItemClickedEventArgs e)
		{
			// Opens the same event view as a row click, without logging.
			if (e.Index >= _eventList.Events.Count) return;
			CalendarEventView.PresentEventViewAnimated(CalendarView, _eventList.Events[e.Index]);
		}
	}
}
