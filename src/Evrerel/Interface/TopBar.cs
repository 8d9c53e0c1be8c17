/*
 * Holds the top bar's title, back, info, sale, orrery, menu and title controls and exposes them
 * read-only. Each frame it redoes the horizontal layout: the back button widens to fit the
 * previous-screen label, the title gets equal insets that clear the back and info buttons, and the
 * title button matches the title text width.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

namespace Evrerel.Interface
{
public class TopBar : Control
{
	[SerializeField]
	private ScrollingText _title;
	[SerializeField]
	private SpriteText _previous;
	[SerializeField]
	private Button _backButton;
	[SerializeField]
	private CheckBox _infoButton;
	[SerializeField]
	private Button _saleButton;
	[SerializeField]
	private AnimatedCheckBox _orreryButton;
	[SerializeField]
	private Button _menuButton;
	[SerializeField]
	private Button _titleButton;


	public SpriteText Title {
		get {
			return _title;
		}
	}

	public SpriteText Previous {
		get {
			return _previous;
		}
	}

	public Button BackButton {
		get {
			return _backButton;
		}
	}

	public Button SaleButton {
		get {
			return _saleButton;
		}
	}

	public CheckBox InfoButton {
		get {
			return _infoButton;
		}
	}

	public AnimatedCheckBox OrreryButton {
		get {
			return _orreryButton;
		}
	}

	public Button MenuButton {
		get {
			return _menuButton;
		}
	}

	public Button TitleButton {
		get {
			return _titleButton;
		}
	}

	/// <summary>
	/// Only direct children of the button are examined; each child with a Colored component gets
	/// the new tag and has its whole subtree recolored through the style table, while other
	/// children keep their colors.
	/// </summary>
	public void UpdateColorTag(Button b, string newColorTag)
	{
		foreach (Transform t in b.transform) {
			Colored cs = t.GetComponent<Colored>();
			if (cs != null) {
				cs.colorTag = newColorTag;
				UIUtils.ColorizeRecursively(t, Styles.Instance.ColorByKey);
			}
		}
	}

	void Update() {
		// Width is a square of the button's height plus the label text, with the text capped at
		// the label's design width; e.g. height 44, text 120, design width 100 gives 144.
		BackButton.DesignSize.x = BackButton.DesignSize.y + Mathf.Min(Previous.RealTextWidth, Previous.DesignSize.x);
		// Both borders get the same value so the title stays centered, using whichever is wider:
		// the back button or the info button's offset plus width.
		Title.BorderMin.x = Title.BorderMax.x = Mathf.Max(BackButton.DesignSize.x, 
			InfoButton.BorderMax.x + InfoButton.DesignSize.x);
		TitleButton.DesignSize.x = Title.GetTextWidth(Title.Text);
	}
}
}
