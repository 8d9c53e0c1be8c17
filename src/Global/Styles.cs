using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colours and text sizes of the interface by tag, for UIUtils. The screens listen to OnModeChanged
/// to colour themselves again; nothing switches the mode here.
/// </summary>
public class Styles
{
	static Styles instance;

	public static Styles Instance {
		get {
			if (instance == null)
				instance = new Styles();
			return instance;
		}
	}

	public event Action OnModeChanged;

	readonly Dictionary<string, Color> colors = new Dictionary<string, Color> {
		{ "MainInterface", Color.white },
		{ "MainInterfaceDisabled", new Color(1, 1, 1, 0.4f) },
		{ "cellTextColor", Color.white },
		{ "cellBottomTextColor", new Color(0.6f, 0.6f, 0.6f, 1) },
		{ "cellDarkTextColor", new Color(0.45f, 0.45f, 0.45f, 1) },
		{ "cellDarkBottomTextColor", new Color(0.35f, 0.35f, 0.35f, 1) },
		{ "linkColor", new Color(0.35f, 0.65f, 1, 1) },
		{ "LTOMainTitleColor", new Color(1, 0.8f, 0.2f, 1) },
		{ "LTOTextColor", Color.white },
		{ "FilterColor", Color.white },
	};

	readonly Dictionary<string, int> fontSizes = new Dictionary<string, int> {
		{ "Title", 20 },
		{ "Text", 16 },
		{ "Comment", 13 },
		{ "Small", 11 },
	};

	/// <summary>The colour of a tag; white for an unknown tag.</summary>
	public Color ColorByKey(string key)
	{
		Color c;
		if (!ColorByKey(key, out c))
			c = Color.white;
		return c;
	}

	public bool ColorByKey(string key, out Color color)
	{
		Color c = Color.white;
		bool known = key != null && colors.TryGetValue(key, out c);
		color = known ? c : Color.white;
		return known;
	}

	/// <summary>The text size of a tag in design units; 0 (keep the size) for an unknown tag.</summary>
	public int FontSizeByKey(string key)
	{
		int size;
		return key != null && fontSizes.TryGetValue(key, out size) ? size : 0;
	}
}
