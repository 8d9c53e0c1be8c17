using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	public class AppIdentifier : MonoBehaviour
	{
		public string ApplicationIdentifier = "";
	}

	/// <summary>
	/// Modal alerts, one at a time, each built as a full-screen control with a title, a text and one
	/// or two buttons ("ButtonOk", "ButtonCancel"); the name of the tapped button goes to the
	/// callback. Alerts wait while IgnoreAlert says so.
	/// </summary>
	public class AlertManager : MonoBehaviour
	{
		public AppIdentifier appIdentifier;
		public Func<bool> IgnoreAlert;
		public string rateUrl = "https://market.example/details?id=";

		class Alert
		{
			public string title, text, ok, cancel;
			public Action<string> onResult;
		}

		readonly Queue<Alert> queue = new Queue<Alert>();
		Control shown;

		public void ShowAlertOk(string title, string text, Action<string> onClose = null)
		{
			ShowAlert(title, text, Localization.Localize("OK"), null, onClose);
		}

		public void ShowAlert(string title, string text, string button1, string button2, Action<string> onResult)
		{
			queue.Enqueue(new Alert { title = title, text = text, ok = button1, cancel = button2, onResult = onResult });
		}

		/// <summary>
		/// Takes the user's rating: a high one (4 or 5) opens the store page, a lower one is thanked
		/// when showAlert.
		/// </summary>
		public void RateResultWithValue(int rating, bool showAlert = true)
		{
			PlayerPrefs.SetInt("RateValue", rating);
			if (rating >= 4)
				Application.OpenURL(rateUrl + appIdentifier.ApplicationIdentifier);
			else if (rating > 0 && showAlert)
				ShowAlertOk(Localization.Localize("RATE_THANKS_TITLE"), Localization.Localize("RATE_THANKS_TEXT"));
		}

		void Update()
		{
			if (shown == null && queue.Count > 0 && (IgnoreAlert == null || !IgnoreAlert()))
				shown = Build(queue.Dequeue());
		}

		// Called by the PanelManager beside it after the panels, so the alert lies over them.
		internal void LayoutShown()
		{
			if (shown != null)
				shown.Layout(null);
		}

		Control Build(Alert alert)
		{
			Control root = NewControl<Control>("Alert", transform);
			root.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
			root.MouseControl = true;
			Control box = NewControl<Control>("Box", root.transform);
			box.DesignSize = new Vector2(280, 160);
			SpriteText title = NewControl<SpriteText>("Title", box.transform);
			title.Anchor = new Control.anchor[] { Control.anchor.CENTER, Control.anchor.MAX_SIDE };
			title.BorderMax.y = 16;
			title.SetExpectedWidth(248);
			title.Text = alert.title;
			SpriteText text = NewControl<SpriteText>("Text", box.transform);
			text.BorderMax.y = 48;
			text.Anchor = new Control.anchor[] { Control.anchor.CENTER, Control.anchor.MAX_SIDE };
			text.SetExpectedWidth(248);
			text.Text = alert.text;
			bool two = alert.cancel != null;
			AddButton(box, "ButtonOk", alert.ok, two ? Control.anchor.MIN_SIDE : Control.anchor.CENTER, alert);
			if (two)
				AddButton(box, "ButtonCancel", alert.cancel, Control.anchor.MAX_SIDE, alert);
			return root;
		}

		void AddButton(Control box, string name, string caption, Control.anchor x, Alert alert)
		{
			Button button = NewControl<Button>(name, box.transform);
			button.DesignSize = new Vector2(120, 40);
			button.BorderMin = button.BorderMax = new Vector2(12, 12);
			button.Anchor = new Control.anchor[] { x, Control.anchor.MIN_SIDE };
			SpriteText label = NewControl<SpriteText>("Caption", button.transform);
			label.Text = caption;
			label.DesignSize = new Vector2(label.GetTextWidth(caption), 20);
			button.OnButtonClick = who => {
				shown.gameObject.SetActive(false);
				Destroy(shown.gameObject);
				shown = null;
				if (alert.onResult != null)
					alert.onResult(who.name);
			};
		}

		static T NewControl<T>(string name, Transform parent) where T : Control
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			go.layer = parent.gameObject.layer;
			return go.AddComponent<T>();
		}
	}

	/// <summary>Raises OrientationChanged when the screen turns between portrait and landscape.</summary>
	public class Orientation : MonoBehaviour
	{
		public event Action OrientationChanged;
		bool landscape;

		void Start()
		{
			landscape = Screen.width > Screen.height;
		}

		void Update()
		{
			bool now = Screen.width > Screen.height;
			if (now != landscape) {
				landscape = now;
				if (OrientationChanged != null)
					OrientationChanged();
			}
		}
	}
}
