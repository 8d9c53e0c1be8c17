/*
 * Runs the premium store screen: Start wires the navigation bar's back and restore buttons, builds
 * the product list from a prefab under this view and sets the title. Subscription changes from
 * StoreManager reset the list and update the title. The hardware back key closes the view only
 * between DidOpen and DidClose.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class PremiumView : Panel
	{
		[SerializeField]
		private NavigationBar _navigationBar;
		[SerializeField]
		protected GameObject _viewListPrefab;

		private PremiumViewList _viewList;
		SpriteText title;

		void Start()
		{
			// The handler is removed when this view is destroyed.
			StoreManager.Instance.OnSubscriptionChanged += HandleSubscriptionChanged;

			// The title label, back button and restore button are all found by child name under
			// the navigation bar.
			title = _navigationBar.transform.Find("Title").GetComponent<SpriteText>();
			
			_navigationBar.transform.Find("BackButton").GetComponent<Button>().OnButtonClick = (x) =>
			{ 
				Close();
			};

			Button restoreButton = _navigationBar.transform.Find ("RestoreButton").GetComponent<Button> ();
			restoreButton.OnButtonClick = (x) =>
			{
				RestorePurchases();
			};
			var normal = restoreButton.GetChild<SpriteText>("RestoreTextNormal");
			var pressed = restoreButton.GetChild<SpriteText>("RestoreTextPressed");
			restoreButton.SetButtonStates(normal.transform, pressed.transform);
			normal.SetExpectedWidthAndHeight(64,64);
			normal.Text = Localization.Localize("Restore", "store");
			pressed.SetExpectedWidthAndHeight(64,64);
			pressed.Text = Localization.Localize("Restore", "store");
			

			_viewList = (Instantiate(_viewListPrefab) as GameObject).GetComponent<PremiumViewList>();
			// The list is parented before the style pass so that ChangeStyleRecursively reaches it
			// too; its BorderMax.y is set to the bar's height and x is kept.
			_viewList.transform.parent = transform;
			_viewList.BorderMax = new Vector2(_viewList.BorderMax.x, _navigationBar != null ? _navigationBar.DesignSize.y : 0);

			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			
			UpdateTitle();
			Layout();
		}
		
		public override void DidOpen ()
		{
			base.DidOpen ();

			HardwareInputManager.BackPressed += OnBackButton;
		}
		
		public override void DidClose ()
		{
			HardwareInputManager.BackPressed -= OnBackButton;
			
			base.DidClose ();
		}

		void OnBackButton()
		{
			Close();
		}

		void HandleSubscriptionChanged()
		{
			_viewList.ResetContent();
			UpdateTitle();
		}

		public override void OnDestroy()
		{
			StoreManager.Instance.OnSubscriptionChanged -= HandleSubscriptionChanged;
		}

		void UpdateTitle()
		{
			string current = StoreManager.Instance.CurrentSubscription;
			// With no subscription the title is the plain localized text; otherwise the current
			// subscription follows in parentheses, as "Title (X)".
			if(string.IsNullOrEmpty(current))
			{
				title.Text = Localization.Localize("STORE_TITLE_PA", "store");
			}else{
				title.Text = string.Format("{0} ({1})", Localization.Localize("STORE_TITLE_PA", "store"), current);
			}
		}

		/// <summary>
		/// Plays the click and logs an analytics event before asking Billing to restore earlier
		/// purchases.
		/// </summary>
		void RestorePurchases()
		{
			Audio.PlayClick();
			FlurryAgent.Instance.logEvent("Restore button clicked");
			Billing.Instance.restoreItems();
		}
	}
}
