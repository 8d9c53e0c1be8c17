/*
 * Shows the purchase nag panel. Awake finds the navigation bar, the button row and the restore
 * button, localizes them and assigns store product IDs. WillOpen picks the regular or sale premium
 * button and fills in the price note. A purchase reported by StoreManager while the panel is open
 * only sets a flag, and the next Update shows a congratulation alert whose OK closes the panel.
 * The hardware back button closes the panel between DidOpen and DidClose.
 */
using System;
using UnityEngine;
using Evrerel.Interface;

public class NagScreen : Panel
{
	
	private Control _navigationBar;
	private NagListItemWithButtons nagButtonsItem;
	private Button backButton;
	private Button restoreButton;
	
	private PanelManager panelManager;
	
	private StoreEntry _seFull;
	private StoreEntry _seAll;
	
	private bool congratulationShown;
	private bool willShowCongrats;
	
	public NagScreen()
	{
	}
	
	public override void Awake()
	{
		base.Awake();
		StoreManager.Instance.OnProductBought += this.ProductBought;
		this._navigationBar = _navigationBar = ControlExtensions.GetChild<NavigationBar>(this, "NavigationBar");
		((NavigationBar)_navigationBar).ForceInit();
		Transform transform = this._navigationBar.transform.Find("Title");
		if (transform)
		{
			transform.GetComponent<SpriteText>().Text = Localization.Localize("NAG_SCREEN_TITLE", "nag");
		}
		this.nagButtonsItem = ControlExtensions.GetChild<NagListItemWithButtons>(this, "NagListItemWithButtons");
		this.backButton = ControlExtensions.GetChild<Button>(this._navigationBar, "BackButton");
		this.restoreButton = ControlExtensions.GetChild<Button>(this._navigationBar, "RestoreButton");
		this.backButton.OnButtonClick = (_) => this.CloseNagScreen();
		
		SpriteText restorenormal = ControlExtensions.GetChild<SpriteText>(this.restoreButton, "normal");
		SpriteText restorepressed = ControlExtensions.GetChild<SpriteText>(this.restoreButton, "pressed");
		if (restorenormal != null) {
			restorenormal.SetExpectedWidthAndHeight(64, 64);
			restorenormal.Text = Localization.Localize("Restore", "store");
		}
		if (restorepressed != null) {
			restorepressed.SetExpectedWidthAndHeight(64, 64);
			restorepressed.Text = Localization.Localize("Restore", "store");
		}
		
		this.restoreButton.OnButtonClick = (_) => StoreManager.Instance.Restore();
	
		this.nagButtonsItem.Button2.astericsEnabled = true;
		this.nagButtonsItem.Button2Sale.astericsEnabled = true;

		// Button2Sale sells the product from GetUnlockPremiumIDforSLW1, with the regular premium
		// ID as its cross-store ID. WillOpen shows either it or Button2.
		this.nagButtonsItem.Button1.StoreId = StoreManager.Instance.GetUnlockBaseID();
		this.nagButtonsItem.Button2.StoreId = StoreManager.Instance.GetUnlockPremiumID();
		this.nagButtonsItem.Button2Sale.StoreId = StoreManager.Instance.GetUnlockPremiumIDforSLW1();
		this.nagButtonsItem.Button2Sale.CrossStoreId = StoreManager.Instance.GetUnlockPremiumID();
	}
	
	
	
	
	/// <summary>
	/// congratulationShown is never cleared, so at most one alert is shown per instance. Purchases
	/// made while the panel is closed are ignored.
	/// </summary>
	private void ProductBought(string productID) {
		if (this.IsOpened || this.IsOpening)
		{
			if (!this.congratulationShown)
			{
				this.willShowCongrats = true;
			}
			this.congratulationShown = true;
			
		}
	}
	
	private void Start () {
		// Found by name in Start, so CloseNagScreen depends on Start having run.
		this.panelManager = GameObject.Find("PanelManager").GetComponent<PanelManager>();
	}
	
	public void CloseNagScreen() {
		Audio.PlayClick();
		this.panelManager.Close<NagScreen>();
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	public override void Update()
	{
		base.Update();
		
		if (this.willShowCongrats)
		{
			AlertManager alertManager = GameObject.Find("/PanelManager").GetComponent<AlertManager>();
			string text = Localization.Localize("NAG_SCREEN_CONGRATS_TEXT", "nag");
			// The app name is the product name with " Free" removed, so "Example Free" becomes
			// "Example".
			text = text.Replace("%%APP_NAME%%", Application.productName.Replace(" Free", string.Empty));
			alertManager.ShowAlertOk(Localization.Localize("NAG_SCREEN_CONGRATS_TITLE", "nag"), text, delegate(string _)
			{
				this.CloseNagScreen();
			});
			FlurryAgent.Instance.logEvent("Show congrats");
			// Clearing the flag keeps Update from opening the alert again on the next frame.
			this.willShowCongrats = false;
		}
	}
	
	public override void WillOpen()
	{
		base.WillOpen();
		// When StoreManager.HasFirstSolarInstalled is true, the sale button replaces Button2.
		if (StoreManager.HasFirstSolarInstalled) {
			this.nagButtonsItem.Button2.SetActive(false);
			this.nagButtonsItem.Button2Sale.SetActive(true);
		} else {
			this.nagButtonsItem.Button2.SetActive(true);
			this.nagButtonsItem.Button2Sale.SetActive(false);
		}
		SpriteText child = ControlExtensions.GetChild<SpriteText>(this, "Note");
		if (child != null)
		{
			string text = Localization.Localize("STORE_NOTE_NAG", "nag");
			string text2 = StoreManager.Instance.PriceForProduct(StoreManager.Instance.GetUnlockPremiumID());
			string text3 = StoreManager.Instance.PriceForProduct(StoreManager.Instance.GetUnlockPremiumIDforSLW1());
			// This is the discount between the regular premium price and the price for
			// GetUnlockPremiumIDforSLW1. When that string comes back empty, the note shows 50%.
			string text4 = StoreUtils.GetDiscountString(text2, text3);
			if (string.IsNullOrEmpty(text4)) {
				text4 = "50%";
			}
			text = text.Replace("%%PERCENT%%", text4);
			child.Text = "*" + text;
		}
	}
	
	public override void DidOpen()
	{
		base.DidOpen();
		// Removing in DidClose with a new delegate to the same method works because delegates
		// compare equal by target and method.
		HardwareInputManager.BackPressed += new HardwareInputManager.EventHardwareInputManagerHandler(this.CloseNagScreen);
	}
	
	public override void DidClose()
	{
		HardwareInputManager.BackPressed -= new HardwareInputManager.EventHardwareInputManagerHandler(this.CloseNagScreen);
		base.DidClose();
	}
}
