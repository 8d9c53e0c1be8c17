/*
 * Turns menu.json into a tree of MenuItem entries and shows it as a paged list. NewMenuView.Init
 * loads the tree through MenuBuilder and links a MenuList back to the view. The list asks the view
 * for the enabled rows of the page on top of its page stack, and the view has MenuBuilder build
 * each row and carry out its taps. A page tap pushes that page and the back key pops one. Every
 * change calls ResetContent, so the values shown on the right are read again from the
 * IMenuController.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	/// <summary>
	/// An entry of menu.json. "kind" is "page" (opens its "items"), "switch" (the boolean setting
	/// called "name"), "choice" (the string setting called "name", stepping through "options") or
	/// "action" (runs "action" with "parameter"). "title" is a localisation key.
	/// </summary>
	public class MenuItem
	{
		public string kind { get; set; }
		public string name { get; set; }
		public string title { get; set; }
		public string action { get; set; }
		public string parameter { get; set; }
		public List<MenuOption> options { get; set; }
		public List<MenuItem> items { get; set; }

		/// <summary>
		/// Searches depth-first, starting with this item itself, so the first match in file order
		/// wins; returns null when nothing in the subtree has that name.
		/// </summary>
		public MenuItem Find(string itemName)
		{
			if (name == itemName)
				return this;
			if (items != null)
				foreach (MenuItem child in items) {
					MenuItem found = child.Find(itemName);
					if (found != null)
						return found;
				}
			return null;
		}

		/// <summary>
		/// Null when the item has no options or none has this value, for example when the stored
		/// setting matches no option.
		/// </summary>
		public MenuOption Option(string value)
		{
			if (options != null)
				foreach (MenuOption o in options)
					if (o.value == value)
						return o;
			return null;
		}
	}

	public class MenuOption
	{
		public string value { get; set; }
		public string title { get; set; }
	}

	/// <summary>Reads menu.json and makes the menu's rows.</summary>
	public class MenuBuilder
	{
		static MenuBuilder instance;

		public static MenuBuilder Instance {
			get {
				if (instance == null)
					instance = new MenuBuilder();
				return instance;
			}
		}

		/// <summary>
		/// The lower-case property names match the file's keys. The root's kind is forced to page,
		/// so its items list as the first page whatever the file says.
		/// </summary>
		public MenuItem Load(string path)
		{
			MenuItem root = JsonSerializer.Deserialize<MenuItem>(File.ReadAllText(path));
			root.kind = "page";
			return root;
		}

		/// <summary>The text shown on the right of a row: the state of a switch or choice.</summary>
		public string ValueText(MenuItem item, IMenuController controller)
		{
			if (item.kind == "switch")
				return Localization.Localize(controller.GetBoolean(item.name) ? "MENU_ON" : "MENU_OFF");
			if (item.kind == "choice") {
				MenuOption option = item.Option(controller.GetString(item.name));
				return option == null ? "" : Localization.Localize(option.title);
			}
			if (item.kind == "page")
				return ">";
			return "";
		}

		/// <summary>A row: a button named after the item with its title and its value.</summary>
		public Button BuildRow(Transform parent, MenuItem item, IMenuController controller)
		{
			// A row whose item has no name is named by its title key instead.
			GameObject go = new GameObject(item.name ?? item.title);
			go.transform.parent = parent;
			Button row = go.AddComponent<Button>();
			AddText(row, "Title", Localization.Localize(item.title), Control.anchor.MIN_SIDE);
			AddText(row, "Value", ValueText(item, controller), Control.anchor.MAX_SIDE);
			return row;
		}

		static void AddText(Button row, string name, string text, Control.anchor x)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = row.transform;
			SpriteText t = go.AddComponent<SpriteText>();
			t.colorTag = "cellTextColor";
			t.Text = text;
			// The text is sized to its own width at a fixed height of 20, then kept 16 units from
			// the side of the row it is anchored to.
			t.DesignSize = new Vector2(t.GetTextWidth(text), 20);
			t.Anchor = new Control.anchor[] { x, Control.anchor.CENTER };
			t.BorderMin.x = t.BorderMax.x = 16;
		}

		/// <summary>Carries out a tap on a row that is not a page.</summary>
		public void Perform(MenuItem item, IMenuController controller)
		{
			controller.PlayClick();
			if (item.kind == "switch") {
				controller.SetBoolean(item.name, !controller.GetBoolean(item.name));
			} else if (item.kind == "choice" && item.options != null && item.options.Count > 0) {
				// A stored value that matches no option gives IndexOf -1, so the step lands on the
				// first option. With three options, index 2 wraps to (2+1)%3 = 0.
				int i = item.options.IndexOf(item.Option(controller.GetString(item.name)));
				controller.SetString(item.name, item.options[(i + 1) % item.options.Count].value);
			} else if (item.kind == "action") {
				// The %BUNDLE_ID% placeholder in a parameter is replaced by the app's bundle
				// identifier before the action runs.
				string parameter = item.parameter == null ? null : item.parameter.Replace("%BUNDLE_ID%", Application.bundleIdentifier);
				controller.PerformAction(item.action, parameter);
			}
		}
	}

	/// <summary>
	/// The menu panel: the rows of the current page of menu.json in a list; a page row opens it,
	/// the back key goes up a page, then closes.
	/// </summary>
	public class NewMenuView : Panel
	{
		IMenuController controller;
		MenuBuilder builder;
		MenuItem root;
		/// <summary>
		/// The pages opened, newest on top; when it is empty, the root page is shown. The stack
		/// follows the order of opening, so Back returns to the page opened before, which need not
		/// be the parent in the file.
		/// </summary>
		readonly Stack<MenuItem> pages = new Stack<MenuItem>();
		MenuList list;

		public MenuItem CurrentPage {
			get { return pages.Count > 0 ? pages.Peek() : root; }
		}

		public void Init(IMenuController controller, MenuBuilder builder, string menuJsonPath)
		{
			this.controller = controller;
			this.builder = builder;
			root = builder.Load(menuJsonPath);
			pages.Clear();
			if (list == null) {
				MenuList[] lists = GetComponentsInChildren<MenuList>(true);
				list = lists.Length > 0 ? lists[0] : null;
				if (list == null) {
					GameObject go = new GameObject("MenuList");
					go.transform.parent = transform;
					list = go.AddComponent<MenuList>();
					list.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
				}
			}
			list.view = this;
			ResetContent();
		}

		public override void DidOpen()
		{
			base.DidOpen();
			// Subscribing on open and leaving on close makes this panel the receiver of
			// BackPressed while it is the last screen that subscribed.
			HardwareInputManager.BackPressed += Back;
		}

		public override void DidClose()
		{
			HardwareInputManager.BackPressed -= Back;
			base.DidClose();
		}

		void Back()
		{
			if (pages.Count > 0) {
				pages.Pop();
				ResetContent();
			} else {
				Close();
			}
		}

		internal List<MenuItem> Rows {
			get {
				List<MenuItem> rows = new List<MenuItem>();
				// Items the controller reports as disabled are left out, so row indexes count only
				// the enabled items.
				if (CurrentPage != null && CurrentPage.items != null)
					foreach (MenuItem item in CurrentPage.items)
						if (controller.IsItemEnabled(item.name))
							rows.Add(item);
				return rows;
			}
		}

		public void ResetContent()
		{
			if (list != null)
				list.ResetContent();
		}

		/// <summary>Opens the page with this id, or carries out the item.</summary>
		public void OpenItem(string id)
		{
			// The id is looked up anywhere in the tree, not only on the current page.
			MenuItem item = root == null ? null : root.Find(id);
			if (item == null)
				return;
			if (item.kind == "page") {
				pages.Push(item);
				ResetContent();
				list.ScrollToPos(0, false);
			} else {
				builder.Perform(item, controller);
				ResetContent();
			}
		}

		public void ScrollToRow(int row)
		{
			list.ScrollToItem(0, row, true);
		}

		internal Button BuildRow(MenuItem item)
		{
			Button row = builder.BuildRow(list.transform, item, controller);
			// Page rows play the click here; other rows get it from Perform. After either,
			// ResetContent rebuilds the rows, so a changed value shows at once.
			row.OnButtonClick = who => {
				if (item.kind == "page") {
					controller.PlayClick();
					pages.Push(item);
					ResetContent();
					list.ScrollToPos(0, false);
				} else {
					builder.Perform(item, controller);
					ResetContent();
				}
			};
			UIUtils.ChangeStyleRecursively(row.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			return row;
		}
	}

	public class MenuList : ListControl
	{
		public float rowHeight = 48;
		internal NewMenuView view;
		List<MenuItem> rows = new List<MenuItem>();

		public override int ItemCount(int section)
		{
			// The enabled rows are read again and cached here. CreateItem indexes this cache, so
			// it relies on ItemCount having been called for the current content.
			rows = view == null ? new List<MenuItem>() : view.Rows;
			return rows.Count;
		}

		public override float GetItemSpace(int section, int index)
		{
			return rowHeight;
		}

		public override Control CreateItem(int section, int index)
		{
			return view.BuildRow(rows[index]);
		}
	}
}
