/*
 * Switches the calendar's main subview between an event list, a category list and a search-result
 * list, and fills them from Provider. Init wires up the tabs, search field, back button and list
 * clicks; UpdateView chooses the active list from the search text and the selected tab, then fits
 * the shared clipping panel to it; UpdateData loads search results, or events and categories, into
 * the lists. Typing in the search field calls UpdateView and then UpdateData, so the visible list
 * and its contents change together. Clicks on list items open event or category subviews through
 * CalendarView.
 */
using UnityEngine;
using System;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class CalendarEventsCategoriesView : CalendarSubview
	{
		[SerializeField]
		TabControl _eventsCategoriesTabControl;
		[SerializeField]
		CalendarGeneralEventList _eventList;
		[SerializeField]
		CalendarCategoryList _categoryList;
		[SerializeField]
		CalendarEventList _searchList;
		[SerializeField]
		NavigationBar _searchBar;

		/// <summary>
		/// Not serialized: Init finds these by child path under _searchBar.
		/// </summary>
		EditText _searchText;
		Button _backButton;

		/// <summary>
		/// A subscriber receives a callback to run once it has moved to the current time; with no
		/// subscriber the callback runs at once.
		/// </summary>
		public event Action<Action> NowSelected;

		/// <summary>
		/// Detaches the six list item handlers that Init attaches.
		/// </summary>
		void OnDestroy()
		{
			_eventList.ItemClicked -= EventList_ItemClicked;
			_eventList.ItemInfoClicked -= EventList_ItemInfoClicked;
			_categoryList.ItemClicked -= CategoryList_ItemClicked;
			_categoryList.ItemDetailClicked -= CategoryList_ItemDetailClicked;
			_searchList.ItemClicked -= EventList_ItemClicked;
			_searchList.ItemInfoClicked -= EventList_ItemInfoClicked;
		}

		/// <summary>
		/// Also called from UpdateView and UpdateData; the setup below runs only when base.Init
		/// returns true.
		/// </summary>
		protected override bool Init()
		{
			if (!base.Init())
				return false;

			// Lists with no clipping panel of their own share the calendar's panel, which
			// UpdateView later resizes to fit whichever list is active.
			var clippingPanel = CalendarView.ListClippingPanel;

			if (_eventList.clippingPanel == null)
				_eventList.clippingPanel = clippingPanel;
			if (_categoryList.clippingPanel == null)
				_categoryList.clippingPanel = clippingPanel;
			if (_searchList.clippingPanel == null)
				_searchList.clippingPanel = clippingPanel;

			_categoryList.SetActive(false);
			_searchList.SetActive(false);

			// Every child of the tab control is expected to carry a CheckBox; the one named
			// "Events" starts selected, and UpdateView also tells tabs apart by name.
			foreach (Transform child in _eventsCategoriesTabControl.transform)
			{
				var ctrl = child.GetComponent<CheckBox>();
				_eventsCategoriesTabControl.AddElement(ctrl, false);
				if (ctrl.name == "Events")
					_eventsCategoriesTabControl.SelectElement(ctrl);
			}
			_eventsCategoriesTabControl.OnElementSelected += TabSelected;

			// Reading these buttons makes CalendarGeneralEventList create its today row if it has
			// none yet.
			_eventList.CurrentTimeButton.OnButtonClick += CurrentTimeButtonClicked;
			_eventList.TimePickerButton.OnButtonClick += TimePickerButtonClicked;

			_searchText = _searchBar.transform.Find("SearchBar/EditField").GetComponent<EditText>();
			_searchText.SetActive(true);
			_searchText.OnTextChanged += SearchTextChanged;
			_backButton = _searchBar.transform.Find("BackButton").GetComponent<Button>();
			_backButton.OnButtonClick += BackButtonClicked;

			_eventList.ItemClicked += EventList_ItemClicked;
			_eventList.ItemInfoClicked += EventList_ItemInfoClicked;
			_categoryList.ItemClicked += CategoryList_ItemClicked;
			_categoryList.ItemDetailClicked += CategoryList_ItemDetailClicked;
			_searchList.ItemClicked += EventList_ItemClicked;
			_searchList.ItemInfoClicked += EventList_ItemInfoClicked;

			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			return true;
		}

		void UpdateView()
		{
			UpdateView(false);
		}

		/// <summary>
		/// True keeps the event list's scroll position; WillBePresented passes true when coming
		/// back from an event view.
		/// </summary>
		void UpdateView(bool doNotResetEventListScrollPos)
		{
			Init();
			var text = _searchText != null ? _searchText.GetText() : null;
			// Any search text hides the tabs and both other lists, whichever tab is selected.
			if (!string.IsNullOrEmpty(text))
			{
				_eventsCategoriesTabControl.SetActive(false);
				_categoryList.SetActive(false);
				_eventList.SetActive(false);
				_searchList.SetActive(true);

				// Only the vertical borders of the active list are used; x is zero.
				CalendarView.LayoutListClippingPanel(
					new Vector2(0, _searchList.BorderMin.y),
					new Vector2(0, _searchList.BorderMax.y));
			}
			else
			{
				var selectedItem = _eventsCategoriesTabControl.GetSelected();
				var selected = selectedItem != null ? selectedItem.name : null;
				// With no selected tab, or a tab with another name, the visibility of the lists is
				// left unchanged.
				if (selected == "Events")
				{
					_searchList.SetActive(false);
					_categoryList.SetActive(false);
					_eventList.SetActive(true);
					if (!doNotResetEventListScrollPos)
						_eventList.InitialViewIndex = Provider.FindSolarWalkNowIndex(_eventList.Events);
					_eventsCategoriesTabControl.SetActive(true);

					CalendarView.LayoutListClippingPanel(
						new Vector2(0, _eventList.BorderMin.y),
						new Vector2(0, _eventList.BorderMax.y));
				}
				else if (selected == "Categories")
				{
					_searchList.SetActive(false);
					_eventList.SetActive(false);
					_categoryList.SetActive(true);
					_eventsCategoriesTabControl.SetActive(true);

					CalendarView.LayoutListClippingPanel(
						new Vector2(0, _categoryList.BorderMin.y),
						new Vector2(0, _categoryList.BorderMax.y));
				}
			}
		}

		public override void WillBePresented(CalendarSubview previousView)
		{
			base.WillBePresented(previousView);
			UpdateView(previousView is CalendarEventView);
		}

		public override void DidPresented(CalendarSubview previousView)
		{
			base.DidPresented(previousView);
			// The search field is visible only while this subview is on screen.
			_searchText.SetVisibility(true);
		}

		public override void WillBeDismissed(CalendarSubview nextView)
		{
			base.WillBeDismissed(nextView);
			_searchText.SetVisibility(false);
		}

		public override void UpdateData()
		{
			Init();

			var provider = Provider;
			// Without a provider nothing is loaded and the wait wheel is not touched.
			if (provider == null)
				return;

			var text = _searchText != null ? _searchText.GetText() : null;
			if (!string.IsNullOrEmpty(text))
			{
				var found = provider.GetEvents(text);

				_searchList.Formatter = provider.Formatter;

				// The list is updated and the wait wheel hidden when results exist or the provider
				// reports a failure; when found is null and no failure is reported, both are left
				// as they are.
				if (provider.FailedToUpdateData || (found != null))
				{
					_searchList.Events = found;
					_searchList.Layout(_searchList.get_parent());
					CalendarView.WaitWheel.SetActive(false);
				}
			}
			else
			{
				var events = provider.GetEvents();

				_eventList.Formatter = provider.Formatter;

				if (provider.FailedToUpdateData || (events != null))
				{
					_eventList.Events = events;
					// TodayIndex is set before InitialViewIndex because the scroll position adds
					// one row for the today row.
					_eventList.TodayIndex = provider.FindTodayIndex(events);
					_eventList.InitialViewIndex = provider.FindSolarWalkNowIndex(events);
					_eventList.Layout(_eventList.get_parent());
					CalendarView.WaitWheel.SetActive(false);
				}

				var categories = provider.GetCategories();

				_categoryList.Formatter = provider.Formatter;

				if (provider.FailedToUpdateData || (categories != null))
				{
					_categoryList.Categories = categories;
					_categoryList.Layout(_categoryList.get_parent());
					CalendarView.WaitWheel.SetActive(false);
				}
			}

		}

		void TabSelected(TabControl who, CheckBox sender)
		{
			Audio.PlayClick();
			UpdateView();
		}

		void BackButtonClicked(Button sender)
		{
			Audio.PlayClick();

			// With search text, the first press clears it and hides then shows the field again;
			// with an empty field, the press closes the calendar.
			if (!string.IsNullOrEmpty(_searchText.GetText()))
			{
				_searchText.SetText(string.Empty);
				_searchText.SetVisibility(false);
				_searchText.SetVisibility(true);
			}
			else
			{
				CalendarView.Close();
			}
		}

		void SearchTextChanged(EditText who, string text)
		{
			// UpdateView runs first so the list that UpdateData fills is already the active one.
			UpdateView();
			UpdateData();
		}

		void CurrentTimeButtonClicked(Button sender)
		{
			Audio.PlayClick();
			// UpdateView is queued on Dispatcher instead of running inside the callback.
			Action act = () =>
			{
				Dispatcher.Add(() =>
				{
					UpdateView();
				});
			};
			if (NowSelected != null)
				NowSelected(act);
			else
				act();
		}

		void TimePickerButtonClicked(Button sender)
		{
			var subview = CalendarView.GetCalendarSubview<CalendarTimePickView>("TimePickView");
			// If "TimePickView" is not found, the click is ignored and no sound plays.
			if (subview == null)
				return;

			Audio.PlayClick();
			CalendarView.PresentAnimated(subview);
		}

		void EventList_ItemClicked(object sender, CalendarListItemClickedEventArgs e)
		{
			// Shared by the event and search lists; the sender tells which list was clicked, and
			// an index past its Events count is ignored.
			var list = sender as CalendarEventList;
			if ((list == null) || (e.Index >= list.Events.Count))
				return;

			var ev = list.Events[e.Index];

			// Logs an analytics event with the event's name before opening it.
			FlurryAgent.Instance.logEvent("Calendar event selected", new System.Collections.Generic.Dictionary<string, string>() { { "Event", ev.Name } });

			CalendarEventView.PresentEventViewAnimated(CalendarView, ev);
		}

		void EventList_ItemInfoClicked(object sender, CalendarListItemClickedEventArgs e)
		{
			var list = sender as CalendarEventList;
			if ((list == null) || (e.Index >= list.Events.Count))
				return;

			// Opens the same event view as a row click, without logging.
			CalendarEventView.PresentEventViewAnimated(CalendarView, list.Events[e.Index]);
		}

		/// <summary>
		/// Opens CategoryView on its info tab; CategoryList_ItemDetailClicked opens it on the
		/// events tab. In both, the tab is chosen before Category is assigned.
		/// </summary>
		void CategoryList_ItemClicked(object sender, CalendarListItemClickedEventArgs e)
		{
			if (e.Index >= _categoryList.Categories.Count)
				return;

			var subview = CalendarView.GetCalendarSubview<CalendarCategoryView>("CategoryView");

			if (subview == null)
				return;

			var category = _categoryList.Categories[e.Index];

			FlurryAgent.Instance.logEvent("Calendar category info selected", new System.Collections.Generic.Dictionary<string, string>() { { "Category", category.Name } });

			subview.SelectInfoTab();
			subview.Category = category;
			CalendarView.PresentAnimated(subview);
		}

		void CategoryList_ItemDetailClicked(object sender, CalendarListItemClickedEventArgs e)
		{
			if (e.Index >= _categoryList.Categories.Count)
				return;

			var subview = CalendarView.GetCalendarSubview<CalendarCategoryView>("CategoryView");

			if (subview == null)
				return;

			var category = _categoryList.Categories[e.Index];

			FlurryAgent.Instance.logEvent("Calendar category events selected", new System.Collections.Generic.Dictionary<string, string>() { { "Category", category.Name } });

			subview.SelectEventsTab();
			subview.Category = category;
			CalendarView.PresentAnimated(subview);
		}
	}
}
