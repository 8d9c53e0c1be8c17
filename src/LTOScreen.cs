/*
 * Drives the limited-time offer panel. Start wires the back and buy buttons and sets the localized
 * texts. OnLayout refreshes the prices, the discount badge, the countdown, and the background and
 * description layout. Accepting the offer through LimitedTimeOfferEngine closes this panel and
 * opens PremiumView, but only while the panel is open or opening. _panelManager is found in Start,
 * so CloseAndOpenStore relies on Start having run.
 */
using System;
using UnityEngine;
using Evrerel;
using Evrerel.Interface;

public class LTOScreen : Panel {
	
	[SerializeField] private NavigationBar _navigationBar = null;
	
	[SerializeField] private SpriteText title = null;
	[SerializeField] private SpriteText clock = null;
	
	[SerializeField] private Control star = null;
	[SerializeField] private SpriteText starText = null;
	[SerializeField] private SpriteText prevPrice = null;
	
	
	[SerializeField] private SpriteText btnTitle = null;
	
	[SerializeField] private SpriteText dscTitle = null;
	[SerializeField] private SpriteText dscText = null;
	
	[SerializeField] private Button buyButton = null;
	
	private PanelManager _panelManager;
	
	private string price = string.Empty;
	
	[SerializeField] private Evrerel.Interface.Sprite background = null;
	private bool congratulationShown;
	private bool willShowCongrats;
	private bool shouldFill = true;
	private bool shouldUpdatePrice = true;
	
	public LTOScreen(){}
	
	public override void Awake() {
		base.Awake();
		btnTitle.SetExpectedWidth(200);
		LimitedTimeOfferEngine.Instance.LimitedOfferAccepted += CloseAndOpenStore;
	}
	
	private void Start () {
		_panelManager = GameObject.Find("PanelManager").GetComponent<PanelManager>();
		Button button1 = _navigationBar.transform.Find("BackButton").GetComponent<Button>();
		button1.OnButtonClick= x=> Close();
		button1.normal.GetComponent<Colored>().colorTag = "LTOTextColor";
		button1.pressed.GetComponent<Colored>().colorTag = "LTOTextColor";
		
		buyButton.OnButtonClick = x=>LimitedTimeOfferEngine.Instance.BuyProductWithSale();
		
		title.Text = Localization.Localize("LTO_TITLE");
		// Description keys are suffixed with the engine's ApplicationIdentifier, so each app needs
		// its own localization entries.
		dscTitle.Text = Localization.Localize("LTO_DESCRIPTION_TITLE_" + LimitedTimeOfferEngine.Instance.ApplicationIdentifier);
		dscText.Text = Localization.Localize("LTO_DESCRIPTION_TEXT_" + LimitedTimeOfferEngine.Instance.ApplicationIdentifier);
		
		
		background.SetTexture("Textures/Interface/NagScreen", "fon");

		Evrerel.Interface.UIUtils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
	}
	
	
	public override void OnLayout() {
		string buyLabel = Localization.Localize("BUY_FOR");
		btnTitle.Text = buyLabel.Replace("%PRICE%", LimitedTimeOfferEngine.Instance.SalePrice);
		
		string prevPriceLabel = Localization.Localize("PREV_PRICE");
		prevPrice.Text = prevPriceLabel.Replace("%PRICE%", LimitedTimeOfferEngine.Instance.BasePrice);
		
		// The discount badge is computed once, while later layouts only refresh the two price
		// labels.
		if (shouldUpdatePrice) {
			string discount = StoreUtils.GetDiscountString(LimitedTimeOfferEngine.Instance.BasePrice, LimitedTimeOfferEngine.Instance.SalePrice);
			if (string.IsNullOrEmpty(discount)){
				star.SetActive(false);
			} else {
				star.SetActive(true);
				starText.Text = "-" + discount;
				
			}
			shouldUpdatePrice = false;
		}

		
		// The button width follows the label's measured text width, plus 48 of padding.
		buyButton.DesignSize.x = EvenSize(btnTitle.RealTextWidth) + 48;
		
		background.Anchor[0] = Control.anchor.CENTER;
		background.Anchor[1] = Control.anchor.CENTER;
		// This runs once and scales the texture by the smaller texture-to-panel ratio, so it
		// covers the panel on both axes. For example, a 2048x1024 texture on a 1024x768 panel
		// gives kx 2, ky 1.33, k 1.33 and a 1536x768 background.
		if (background.optionalTexture != null && shouldFill) {
			Vector2 s = new Vector2(background.optionalTexture.width, background.optionalTexture.height);
			Vector2 bgSize = this.get_size(true);
			
			double kx = s.x/bgSize.x;
			double ky = s.y/bgSize.y;
			
			double k = Math.Min(kx, ky);
			
			background.DesignSize.x = (float) (s.x/k);
			background.DesignSize.y = (float) (s.y/k);
			shouldFill = false;
		}
		
		
		float dscTitleYSize = dscTitle.get_size(true).y;
		float dscTextYSize = dscText.get_size(true).y;
		float summarySize = dscTitleYSize + dscTextYSize;
		// Centers the title and text vertically as one block. A 600-high panel with a 40-high
		// title and 160-high text gives delta 200, a text offset of 200 and a title offset of 360
		// stacked on it.
		float delta = (this.get_size(true).y - summarySize) / 2;

		dscText.BorderMin.y = delta;
		dscTitle.BorderMin.y = dscText.BorderMin.y + dscTextYSize;
		
		// The difference is in days, and 1 minus it is the time left of a one-day window. For
		// example, 0.1 day left gives 8640 s, shown as 02 : 24 : 00.
		double clockw = TimeUtils.GetNowJD() - LimitedTimeOfferEngine.Instance.CurrentOfferStartJD; 
		
		clockw = 1 - clockw;
		int secClockw = (int)(clockw * 24 * 60 * 60);
		int hourClockw = secClockw/3600;
		int minClockw = (secClockw - hourClockw*60*60)/60;
		int secCl = secClockw%60;
		string clockwString = string.Format("{0:00} : {1:00} : {2:00}", hourClockw, minClockw, secCl);
		clock.Text = clockwString;
		
		star.BorderMax = -buyButton.get_size(true);
	}
	
	public void CloseAndOpenStore () {
		if (this.IsOpened || this.IsOpening)
		{
			Close();
			_panelManager.Open<PremiumView>();
			
		}
	}
}
