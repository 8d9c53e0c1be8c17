using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>Check boxes used as tabs: exactly one is on, and selecting one raises OnElementSelected.</summary>
	public class TabControl : Control
	{
		public event Action<TabControl, CheckBox> OnElementSelected;
		readonly List<CheckBox> elements = new List<CheckBox>();
		CheckBox selected;

		public void AddElement(CheckBox element, bool selected)
		{
			elements.Add(element);
			element.OnButtonClick += who => SelectElement(element);
			element.SetOn(selected);
			if (selected)
				this.selected = element;
		}

		public void SelectElement(CheckBox element)
		{
			selected = element;
			foreach (CheckBox e in elements)
				e.SetOn(e == element);
			if (OnElementSelected != null)
				OnElementSelected(this, element);
		}

		public CheckBox GetSelected()
		{
			return selected;
		}

		public string Selected {
			get { return selected == null ? null : selected.name; }
		}
	}

	/// <summary>A bar with a title and buttons along the top of a panel.</summary>
	public class NavigationBar : Control
	{
		/// <summary>Lays the bar out at once, so its children have their sizes before the first frame.</summary>
		public void ForceInit()
		{
			Layout();
		}
	}

	/// <summary>A scrolling block of text, one row per paragraph and a copyright line at the end.</summary>
	public class TextList : ListControl
	{
		public event Action OnItemClickAction;
		public float textSize = 16;
		string text = "";
		string copyright = "";
		string[] paragraphs = new string[0];

		public string Text {
			get { return text; }
			set {
				text = value ?? "";
				paragraphs = text.Split('\n');
				ResetContent();
			}
		}

		public string Copyright {
			get { return copyright; }
			set { copyright = value ?? ""; ResetContent(); }
		}

		string Row(int index)
		{
			return index < paragraphs.Length ? paragraphs[index] : copyright;
		}

		public override int ItemCount(int section)
		{
			return paragraphs.Length + 1;
		}

		public override float GetItemSpace(int section, int index)
		{
			float width = get_size(true).x;
			int perLine = Mathf.Max(1, (int)(width / (textSize * 0.5f)));
			int lines = Mathf.Max(1, (Row(index).Length + perLine - 1) / perLine);
			return lines * textSize * 1.25f;
		}

		public override Control CreateItem(int section, int index)
		{
			GameObject go = new GameObject("Row " + index);
			go.transform.parent = transform;
			SpriteText row = go.AddComponent<SpriteText>();
			row.characterSize = textSize;
			row.SetExpectedWidth(get_size(true).x);
			row.Text = Row(index);
			return row;
		}

		public override void OnItemClick(int section, int index)
		{
			if (OnItemClickAction != null)
				OnItemClickAction();
		}
	}

	/// <summary>A scrolling two-column table of names and values.</summary>
	public class TableList : ListControl
	{
		public event Action OnItemClickAction;
		public float rowHeight = 32;
		readonly List<string> keys = new List<string>();
		readonly List<string> values = new List<string>();

		public void UpdateTable(IEnumerable<string> keys, IEnumerable<string> values)
		{
			this.keys.Clear();
			this.values.Clear();
			if (keys != null)
				this.keys.AddRange(keys);
			if (values != null)
				this.values.AddRange(values);
			ResetContent();
		}

		public override int ItemCount(int section)
		{
			return keys.Count;
		}

		public override float GetItemSpace(int section, int index)
		{
			return rowHeight;
		}

		public override Control CreateItem(int section, int index)
		{
			GameObject go = new GameObject("Row " + index);
			go.transform.parent = transform;
			Control row = go.AddComponent<Control>();
			AddCell(row, "Key", keys[index], anchor.MIN_SIDE);
			AddCell(row, "Value", index < values.Count ? values[index] : "", anchor.MAX_SIDE);
			return row;
		}

		void AddCell(Control row, string name, string value, anchor x)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = row.transform;
			SpriteText cell = go.AddComponent<SpriteText>();
			cell.Text = value;
			cell.DesignSize = new Vector2(cell.GetTextWidth(value), rowHeight);
			cell.Anchor = new anchor[] { x, anchor.CENTER };
		}

		public override void OnItemClick(int section, int index)
		{
			if (OnItemClickAction != null)
				OnItemClickAction();
		}
	}

	/// <summary>A one-line text field. Headless it has no keyboard: the text comes through SetText.</summary>
	public class EditText : Control
	{
		public event Action<EditText, string> OnTextChanged;
		string text = "";

		public void SetVisibility(bool v)
		{
		}

		public string GetText()
		{
			return text;
		}

		public void SetText(string s)
		{
			text = s ?? "";
			if (OnTextChanged != null)
				OnTextChanged(this, text);
		}
	}

	/// <summary>A web page inside the interface. Headless it logs the address.</summary>
	public class WebView : Control
	{
		public void Init()
		{
		}

		public void SetVisibility(bool v)
		{
		}

		public void LoadURL(string url)
		{
			Debug.Log("WebView " + name + " loads " + url);
		}
	}

	/// <summary>A spinner shown while something loads.</summary>
	public class SimpleWaitWheel : Control
	{
		public float degreesPerSecond = 360;
		float angle;

		void Update()
		{
			angle = (angle - degreesPerSecond * Time.deltaTime) % 360;
			transform.localRotation = Quaternion.Euler(0, 0, angle);
		}
	}

	/// <summary>Base of rows that are split into portions (the infographics rows).</summary>
	public class PortionsControl : Control
	{
	}

	/// <summary>
	/// The right-hand part of a list row: nothing, an info button (child "InfoButton", tapped:
	/// OnDetailClick) or a separator (child "Separator").
	/// </summary>
	public class ListItemDetails : Control
	{
		public enum ItemDetailsType { None, WithInfo, WithSeparator }

		public Button.OnClickDelegate OnDetailClick;
		ItemDetailsType currentType;

		public ItemDetailsType CurrentType {
			get { return currentType; }
			set {
				currentType = value;
				Show("InfoButton", value == ItemDetailsType.WithInfo);
				Show("Separator", value == ItemDetailsType.WithSeparator);
			}
		}

		void Show(string child, bool on)
		{
			Transform t = transform.Find(child);
			if (t != null)
				t.gameObject.SetActive(on);
		}

		public override void Awake()
		{
			base.Awake();
			Transform t = transform.Find("InfoButton");
			Button info = t == null ? null : t.GetComponent<Button>();
			if (info != null)
				info.OnButtonClick = who => {
					if (OnDetailClick != null)
						OnDetailClick(who);
				};
		}
	}

	public enum ScaleMode
	{
		SCALE_FILL,
		ASPECT_FIT,
		ASPECT_FILL,
		ASPECT_FILLPIXELPERF,
		ASPECT_FILL_TO_FIT,
		ASPECT_FILLPIXELPERF_TO_FIT,
		ASPECT_FILL_TO_FIT_CALINFO,
		ASPECT_FILLPIXELPERF_TO_FIT_CALINFO
	}
}
