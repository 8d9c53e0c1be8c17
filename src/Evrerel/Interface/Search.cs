/*
 * Models a searchable menu and its panel: SearchItem rows sit in SearchSection lists inside
 * SearchTab pages, and SearchProvider supplies the tabs and fills a results tab by filtering its
 * Items. SearchView holds the current tab and a SearchList. Typing calls Search, which switches to
 * the results tab, while tapping a row either descends into its child tab or asks the provider to
 * select it. SearchList reads the view's current tab afresh on every call, so after any change of
 * tab the view calls ResetContent on the list to drop rows built from the old one. SearchIndex is
 * a separate shared store that providers can add items to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.Interface
{
	/// <summary>A row of the search: names, comment, icon, and an optional child tab.</summary>
	public class SearchItem
	{
		string _displayName;
		/// <summary>
		/// Texts a query is matched against; displayName fills it only while it is empty, so custom
		/// texts must be set before displayName to survive.
		/// </summary>
		public IList<string> searchTexts;
		/// <summary>
		/// A row with children and isSelectable false acts as a group that opens its child tab.
		/// isSearchable false hides the item from Matches, and isAccessible false makes the base
		/// SelectItem refuse it.
		/// </summary>
		public bool isSelectable = true;
		public bool isSearchable = true;
		public bool isAccessible = true;
		SearchTab children;

		public virtual string name { get; set; }
		public virtual string comment { get; set; }
		public virtual Texture itemImage { get; set; }
		public virtual object optionalParam { get; set; }

		/// <summary>The first name given also becomes the search text when there is none.</summary>
		public virtual string displayName {
			get { return _displayName; }
			set {
				_displayName = value;
				// A new item given displayName Alpha gets searchTexts [Alpha]; renaming it later
				// to Beta leaves searchTexts as [Alpha].
				if (value != null && (searchTexts == null || searchTexts.Count == 0))
					searchTexts = new List<string> { value };
			}
		}

		public bool HasChildren {
			get { return children != null; }
		}

		public SearchTab Children {
			get { return children; }
		}

		public SearchTab AddChildren(SearchTab childTab, SearchTab parentTab)
		{
			// Setting the child's Parent is what lets the view's Back return from it; the child is
			// returned for chaining.
			children = childTab;
			childTab.Parent = parentTab;
			return childTab;
		}
	}

	public class SearchSection
	{
		public string Name;
		public readonly List<SearchItem> Items = new List<SearchItem>();

		public SearchSection(string name)
		{
			Name = name;
		}

		public void AddItem(SearchItem i)
		{
			Items.Add(i);
		}

		public void AddItems(IEnumerable<SearchItem> items)
		{
			Items.AddRange(items);
		}

		public void Clear()
		{
			Items.Clear();
		}
	}

	/// <summary>A page of the search: sections of items, loaded once through LoadImpl.</summary>
	public class SearchTab
	{
		public string Title;
		public SearchTab Parent;
		public SearchItem NothingFoundItem;
		public readonly List<SearchSection> Sections = new List<SearchSection>();
		public event Action Loaded;

		// The provider whose results this tab shows, when it is the results tab.
		internal SearchProvider resultsOf;
		/// <summary>
		/// The last query, empty when there is none, kept so UpdateResults can repeat it.
		/// </summary>
		internal string query = "";

		public SearchTab(string title, bool isSearchable)
		{
			Title = title;
		}

		public SearchSection this[int index] {
			get { return Sections[index]; }
		}

		public SearchSection AddSection(string name = null)
		{
			SearchSection s = new SearchSection(name);
			Sections.Add(s);
			return s;
		}

		public void Load()
		{
			// When LoadImpl returns false, Loaded is not raised here; OnLoaded is public so it can
			// be raised once loading finishes.
			if (LoadImpl())
				OnLoaded();
		}

		protected virtual bool LoadImpl()
		{
			return true;
		}

		public void OnLoaded()
		{
			if (Loaded != null)
				Loaded();
		}

		/// <summary>Runs the last query again (for the results tab).</summary>
		public void UpdateResults()
		{
			// Does nothing on an ordinary tab, since only a provider's results tab has resultsOf
			// set.
			if (resultsOf != null)
				resultsOf.Search(query);
		}
	}

	public class SearchColorTags
	{
		public string TitleColorTag { get; private set; }
		public string CommentColorTag { get; private set; }
		public string IconColorTag { get; private set; }

		public SearchColorTags(string titleColorTag, string commentColorTag, string iconColorTag = null)
		{
			TitleColorTag = titleColorTag;
			CommentColorTag = commentColorTag;
			IconColorTag = iconColorTag;
		}
	}

	/// <summary>Items found by a part of any of their search texts, ignoring case; an object that
	/// several items stand for (their optionalParam) is found once.</summary>
	public class SearchIndex
	{
		static SearchIndex instance;
		readonly List<SearchItem> items = new List<SearchItem>();

		/// <summary>
		/// One shared index, created on first access.
		/// </summary>
		public static SearchIndex Instance {
			get {
				if (instance == null)
					instance = new SearchIndex();
				return instance;
			}
		}

		public void AddItem(SearchItem i)
		{
			// SearchItem does not override Equals, so Contains compares references and the same
			// object is stored once.
			if (!items.Contains(i))
				items.Add(i);
		}

		public static bool Matches(SearchItem item, string s)
		{
			// Items without search texts never match. An empty query matches every other item with
			// a non-null text, since IndexOf of an empty string is 0.
			if (!item.isSearchable || item.searchTexts == null)
				return false;
			foreach (string t in item.searchTexts)
				if (t != null && t.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0)
					return true;
			return false;
		}

		public void FindExactSubsting(string s, ref List<SearchItem> result)
		{
			// Two items count as the same when they share an optionalParam object, or are the same
			// object when it is null. Both sides are typed object, so == compares references.
			// Entries already in result, from earlier calls too, block later items that stand for
			// the same object.
			foreach (SearchItem item in items)
				if (Matches(item, s) && !result.Exists(r => (r.optionalParam ?? r) == (item.optionalParam ?? item)))
					result.Add(item);
		}
	}

	/// <summary>What the search view shows: the tabs, and a results tab filled by Search.</summary>
	public class SearchProvider
	{
		public readonly List<SearchTab> Tabs = new List<SearchTab>();
		/// <summary>
		/// Made once per provider with one unnamed section, which Search refills; SearchList draws
		/// no header for it because its name is null.
		/// </summary>
		public readonly SearchTab SearchResults;

		/// <summary>The source the view also asks with each query, or null.</summary>
		public IExternalSearchSource ExternalSearchSource { get; protected set; }

		public SearchProvider()
		{
			SearchResults = new SearchTab("Search", false);
			SearchResults.resultsOf = this;
			SearchResults.AddSection();
		}

		public virtual IEnumerable<SearchItem> Items {
			get { return new SearchItem[0]; }
		}

		public void Search(string query)
		{
			// A null query is stored as empty, and an empty query leaves the section cleared, so
			// the results tab shows no rows.
			SearchResults.query = query ?? "";
			SearchSection section = SearchResults[0];
			section.Clear();
			if (SearchResults.query.Length == 0)
				return;
			List<SearchItem> found = new List<SearchItem>();
			FilterItems(SearchResults.query, ref found);
			// NothingFoundItem is shown only when it is set and nothing matched; otherwise an
			// empty result leaves the section empty.
			if (found.Count == 0 && SearchResults.NothingFoundItem != null)
				section.AddItem(SearchResults.NothingFoundItem);
			else
				section.AddItems(found);
		}

		/// <summary>Whether the item may be picked; the provider acts on it when true.</summary>
		public virtual bool SelectItem(SearchItem searchItem)
		{
			// The base only checks access; the view closes itself when this returns true and the
			// item is selectable.
			return searchItem != null && searchItem.isAccessible;
		}

		public virtual string GetItemPrefabPath(int tabIndex, int section, int index)
		{
			return null;
		}

		public virtual SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab)
		{
			return new SearchColorTags("cellTextColor", "cellBottomTextColor");
		}

		public virtual ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchItem, SearchTab searchTab)
		{
			return ListItemDetails.ItemDetailsType.None;
		}

		public virtual bool GetPlayClickOnItemAudio(int tabIndex, int section, int index)
		{
			return true;
		}

		public virtual Control GetCustomIcon(SearchItem searchItem)
		{
			return null;
		}

		public virtual void AddToSearchableItems(SearchItem item)
		{
			SearchIndex.Instance.AddItem(item);
		}

		public virtual void FilterItems(string filterString, ref List<SearchItem> result)
		{
			// Base filter: every item from Items that Matches the query, in order, with duplicates
			// kept.
			foreach (SearchItem item in Items)
				if (SearchIndex.Matches(item, filterString))
					result.Add(item);
		}
	}

	/// <summary>
	/// The search panel: a row of tab buttons, a query field and a list of the current tab's items.
	/// A group row opens its child tab (the back key returns); any other row goes to
	/// SearchProvider.SelectItem, and the panel closes when the provider took it.
	/// </summary>
	public class SearchView : Panel
	{
		SearchProvider provider;
		SearchTab tab;
		int tabIndex;
		SearchList list;
		EditText field;

		public SearchProvider SearchProvider {
			get { return provider; }
			set {
				// A new provider sends the view back to its first tab and rebuilds the tab bar and
				// list.
				provider = value;
				tabIndex = 0;
				tab = null;
				ResetContent();
			}
		}

		public SearchTab CurrentTab {
			get { return tab; }
		}

		public override void Awake()
		{
			base.Awake();
			// Uses a SearchList already in the prefab, inactive ones included. Otherwise it makes
			// one that fills the panel below a 96-unit top strip, which holds the 48-unit tab bar
			// and the 48-unit field beneath it.
			SearchList[] lists = GetComponentsInChildren<SearchList>(true);
			list = lists.Length > 0 ? lists[0] : null;
			if (list == null) {
				GameObject go = new GameObject("SearchList");
				go.transform.parent = transform;
				list = go.AddComponent<SearchList>();
				list.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
				list.BorderMax.y = 96;
			}
			list.view = this;
			EditText[] fields = GetComponentsInChildren<EditText>(true);
			field = fields.Length > 0 ? fields[0] : null;
			if (field == null) {
				GameObject go = new GameObject("SearchField");
				go.transform.parent = transform;
				field = go.AddComponent<EditText>();
				field.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
				field.DesignSize.y = 48;
				field.BorderMax.y = 48;
			}
			// Every text change runs a new search.
			field.OnTextChanged += (who, text) => Search(text);
		}

		public override void DidOpen()
		{
			base.DidOpen();
			// Back is subscribed only once the panel has fully opened and removed in DidClose, so
			// the key has no effect while the panel animates in.
			HardwareInputManager.BackPressed += Back;
		}

		public override void DidClose()
		{
			HardwareInputManager.BackPressed -= Back;
			base.DidClose();
		}

		public void ResetContent()
		{
			if (provider == null)
				return;
			// Keeps the current tab when one is set, so a starting tab is chosen only on first use
			// or after a provider change; with no tabs the results tab is shown.
			if (tab == null)
				tab = provider.Tabs.Count > 0 ? provider.Tabs[tabIndex] : provider.SearchResults;
			BuildTabButtons();
			if (list != null) {
				list.ResetContent();
				list.ScrollToPos(0, false);
			}
		}

		void BuildTabButtons()
		{
			// The old bar is destroyed and a new one built on each call; Destroy takes effect at
			// the end of the frame.
			Transform bar = transform.Find("Tabs");
			if (bar != null)
				Destroy(bar.gameObject);
			GameObject go = new GameObject("Tabs");
			go.transform.parent = transform;
			Control tabs = go.AddComponent<Control>();
			tabs.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
			tabs.DesignSize.y = 48;
			for (int i = 0; i < provider.Tabs.Count; i++) {
				// Copied per iteration because a for loop shares one variable, and the handlers
				// would otherwise all see its final value.
				int index = i;
				Button b = SearchList.NewRow(tabs.transform, "Tab" + i, Localization.Localize(provider.Tabs[i].Title), null);
				b.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.BOTH_SIDE };
				b.DesignSize.x = 120;
				// Buttons are 120 units wide and laid side by side, so tab 2 starts at 240.
				b.BorderMin.x = i * 120;
				b.OnButtonClick = who => SelectTab(index);
			}
		}

		public void SelectTab(int index)
		{
			tabIndex = index;
			tab = provider.Tabs[index];
			ResetContent();
		}

		public void Search(string query)
		{
			IExternalSearchSource source = provider.ExternalSearchSource;
			// The external source is stopped on every change, including an emptied field, which
			// returns to the tab the user was on.
			if (source != null)
				source.StopSearching();
			if (string.IsNullOrEmpty(query)) {
				tab = provider.Tabs.Count > 0 ? provider.Tabs[tabIndex] : provider.SearchResults;
			} else {
				provider.Search(query);
				tab = provider.SearchResults;
				// What the source finds, the provider adds after the filter's own rows.
				if (source != null)
					source.StartSearching(query);
			}
			// The list is rebuilt and returned to the top on every change of text.
			list.ResetContent();
			list.ScrollToPos(0, false);
		}

		/// <summary>Makes the current tab's rows again where the list stands, after rows changed.</summary>
		public void UpdateContent()
		{
			list.ResetContent();
		}

		void Back()
		{
			// Back climbs one level of child tabs and keeps the scroll position; at a top-level
			// tab it closes the panel.
			if (tab != null && tab.Parent != null) {
				tab = tab.Parent;
				list.ResetContent();
			} else {
				Close();
			}
		}

		internal void ItemTapped(SearchItem item, int section, int index)
		{
			if (provider.GetPlayClickOnItemAudio(tabIndex, section, index))
				Audio.PlayClick();
			// A group row only navigates and never reaches SelectItem.
			if (item.HasChildren && !item.isSelectable) {
				tab = item.Children;
				list.ResetContent();
				list.ScrollToPos(0, false);
				return;
			}
			// SelectItem runs for every other row, including unselectable ones without children,
			// but the panel closes only when the provider accepted the item and it is selectable.
			if (provider.SelectItem(item) && item.isSelectable)
				Close();
		}

		internal void DetailTapped(SearchItem item)
		{
			// The info button opens the child tab even for a selectable item; a null child tab
			// leaves the list with no sections.
			tab = item.Children;
			list.ResetContent();
			list.ScrollToPos(0, false);
		}
	}

	/// <summary>
	/// The list of a SearchView: one section per search section, its name (when it has one) as a
	/// header above a row per item.
	/// </summary>
	public class SearchList : ListControl
	{
		/// <summary>
		/// Every row, headers included, takes this height, so ContentSize is the row count times
		/// rowHeight.
		/// </summary>
		public float rowHeight = 56;
		internal SearchView view;

		SearchTab Tab {
			get { return view == null ? null : view.CurrentTab; }
		}

		public override int SectionCount()
		{
			// Without a view or tab there are no sections; ItemCount and CreateItem rely on a tab
			// existing once this count is non-zero.
			return Tab == null ? 0 : Tab.Sections.Count;
		}

		public override int ItemCount(int section)
		{
			SearchSection s = Tab.Sections[section];
			// A named section gets one extra leading row for its header: a section named Recent
			// with 3 items reports 4.
			return s.Items.Count + (string.IsNullOrEmpty(s.Name) ? 0 : 1);
		}

		public override float GetItemSpace(int section, int index)
		{
			return rowHeight;
		}

		public override Control CreateItem(int section, int index)
		{
			SearchTab tab = Tab;
			SearchSection s = tab.Sections[section];
			if (!string.IsNullOrEmpty(s.Name)) {
				if (index == 0) {
					GameObject header = new GameObject("Section " + section);
					header.transform.parent = transform;
					Control control = header.AddComponent<Control>();
					SpriteText name = NewText(header.transform, "Text", s.Name, "cellBottomTextColor");
					name.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.CENTER };
					name.BorderMin.x = 16;
					UIUtils.ChangeStyleRecursively(header.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
					return control;
				}
				// Shifts past the header so index points into s.Items; this shifted value also
				// goes into the row's name and into ItemTapped.
				index--;
			}
			SearchItem item = s.Items[index];
			SearchProvider provider = view.SearchProvider;
			SearchColorTags tags = provider.GetColorTags(item, tab);
			Button row = NewRow(transform, "Row " + section + " " + index, item.displayName, tags.TitleColorTag);
			if (!string.IsNullOrEmpty(item.comment)) {
				SpriteText comment = NewText(row.transform, "Comment", item.comment, tags.CommentColorTag);
				comment.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.MIN_SIDE };
				comment.BorderMin = new Vector2(16, 4);
			}
			Control icon = provider.GetCustomIcon(item);
			if (icon != null) {
				// The provider's icon is reparented into the row and pinned to its far edge,
				// centred across it.
				icon.transform.parent = row.transform;
				icon.Anchor = new anchor[] { anchor.MAX_SIDE, anchor.CENTER };
			}
			ListItemDetails.ItemDetailsType details = provider.GetItemDetailType(item, tab);
			if (details == ListItemDetails.ItemDetailsType.WithInfo) {
				Button more = NewRow(row.transform, "InfoButton", ">", tags.TitleColorTag);
				more.Anchor = new anchor[] { anchor.MAX_SIDE, anchor.BOTH_SIDE };
				more.DesignSize.x = 48;
				// The info button is a child of the row, pinned to its far edge with a width of
				// 48.
				more.OnButtonClick = who => view.DetailTapped(item);
			}
			row.OnButtonClick = who => view.ItemTapped(item, section, index);
			UIUtils.ChangeStyleRecursively(row.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			return row;
		}

		internal static Button NewRow(Transform parent, string name, string text, string colorTag)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			Button row = go.AddComponent<Button>();
			SpriteText title = NewText(go.transform, "Text", text, colorTag);
			title.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.CENTER };
			title.BorderMin.x = 16;
			return row;
		}

		static SpriteText NewText(Transform parent, string name, string text, string colorTag)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			SpriteText t = go.AddComponent<SpriteText>();
			t.colorTag = colorTag;
			t.Text = text ?? "";
			// The text is sized to its measured width and to 1.25 times the character size in
			// height, and Anchor places that box.
			t.DesignSize = new Vector2(t.GetTextWidth(t.Text), t.characterSize * 1.25f);
			return t;
		}
	}
}
