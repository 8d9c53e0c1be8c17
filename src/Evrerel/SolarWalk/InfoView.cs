/*
 * Runs an object-information panel: a menu strip of section buttons, a sliding content panel
 * showing one section view at a time, and a fact or rating strip shown while the slider is hidden.
 * Section names such as "MenuGenInfo" drive everything: OnButtonClick validates and records the
 * selection, MenuButtonClicked picks the content view and the slider transition, and
 * UpdateSliderActiveView activates only that view. Prepare(true, …) reloads provider data and
 * rebuilds content through UpdateOnEnabled whenever the selected object changes. OnLayout runs
 * every frame: it re-anchors the panels for the orientation when the size changes, advances the
 * slider and object-switch animations, then positions slider, facts, rate strip and menu.
 * SliderState and sliderProgress are the state those layout passes share.
 */
using System.Collections.Generic;

using UnityEngine;

using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;

using Evrerel.MathLib;

using Evrerel.Sky.Atlas;



namespace Evrerel.SolarWalk

{

	/// <summary>
	/// Content views are children of mainView or instantiated from prefabs in Awake, and every menu
	/// button reports through OnButtonClick by its GameObject name.
	/// </summary>
	public class InfoView : Panel

	{

		#region Constants

		/// <summary>
		/// Menu buttons are laid out 2 units apart, so each one takes menuItemHeight + 2 = 52 units
		/// along the strip.
		/// </summary>
		private const int menuItemHeight = 50;

		private const float animationDuration = 0.3f;

		/// <summary>
		/// Seconds after the last camera action during which ShortFactsLayout treats the camera as
		/// recently touched.
		/// </summary>
		private const float infoTouchTimeLimit = 2.0f;



		private const float	sliderPanelOpenBorderLandscape = 58.0f;

		private const float	sliderPanelOpenBorderPortrait = 88.0f;





		/// <summary>
		/// Assigned by infoProvider.Init in Awake; it is invoked with the section name on each
		/// accepted menu selection, and with null when the object changes or the view closes.
		/// </summary>
		public InfoProvider.OnInfoItemOpenDelegate OnInfoItemOpen;



		/// <summary>
		/// Both arrow angles are overwritten by OnLayout for the orientation: 0/180 in landscape,
		/// 270/90 in portrait.
		/// </summary>
		private float arrowAngleClosed = 0.0f;		// rotation of arrow (in degrees).

		private float arrowAngleOpened = 180.0f;	// rotation of arrow (in degrees).



		/// <summary>
		/// Subtracted from the slider panel's computed size and offsets, and from the portrait menu
		/// offset under the top bar.
		/// </summary>
		public float BorderOverlay = 0.0f;

		#endregion



		#region Fields



		/// <summary>
		/// Reset by Prepare(true, …) so the wiki page loads again for a new object; set by
		/// PrepareWebView after a load.
		/// </summary>
		private bool wikiLoaded = false;



		private Control sliderPanel = null;

		private Control sliderLandscape = null;

		private Control sliderPortrait = null;



		private Control menuPanel = null;

		

		[SerializeField]

		private Control menuPanelFadeIcons = null;

		

		private Control menuLandscape = null;

		private Control menuPortrait = null;



		private Control slideButtonView = null;



		private Control mainView = null;

		private Control mainLandscape = null;

		private Control mainPortrait = null;



		private Control factView = null;

		private Control rateView = null;

		private InteriorView	interiorView = null;



		/// <summary>
		/// Shown only while the mission view is the active section and the slider is closed or
		/// hidden; see Update.
		/// </summary>
		private DynamicButton infoButton;



		// List's links

		private ScrollView menuScrollView;



		// List of web views.

		private List<WebView> webViewList = new List<WebView>();



		// Fact view

		private Sprite factShadow = null;



		// SliderState animation. Float variable must change to 0(left/top Control) and 1(right/bottom Control)

		private AnimatedFloat switchAnimation = new AnimatedFloat();



		// Fact animation.

		private AnimatedFloat factAnimation = new AnimatedFloat();



		// Rate animation

		private AnimatedFloat rateAnimation = new AnimatedFloat();



		// Sliderpanel GameObject that is active.

		private GameObject activeSliderGameObject = null;



		// Begin and end points for animation.

		private float sliderPosBegin;

		/// <summary>
		/// Interpolated by SliderLayout with switchAnimation.Current as weight; the Open, Close and
		/// Hide methods set both ends before starting that animation.
		/// </summary>
		private float sliderPosEnd;



		// How visible slider panel is.

		private float sliderProgress;



		// We show facts or rate on screen

		private float factProgress = 1.0f;

		/// <summary>
		/// Only Prepare assigns rateProgress, resetting it to 0; MenuButtonClicked reads it to
		/// choose between hiding the rate strip first and opening the slider directly.
		/// </summary>
		private float rateProgress = 0.0f;



		private GalleryVList galleryVList = null;

		private BigGalleryView bigGalleryView = null;

		private TextList genInfoList = null;

		private TextList interiorList = null;

		private TextList mythList = null;

		private TableList tableList = null;

		private InfographicsList infographicsList = null;

		private Control atlasView = null;

		private Control missionView = null;

		private InfoCalendarView calendarView = null;

		private ClippingPanel clippingPanel = null;

		private WebView webWiki = null;

		private SpriteText factText = null;



		// Switch animation

		private AnimatedFloat switchObjectAnimation = new AnimatedFloat();



		// Appearance id animation

		private float _appearanceProgress = 0.0f;



		// Slider control

		private Button slideButton;



		/// <summary>
		/// Name of the selected menu GameObject, such as "MenuGallery". Clicking the same name
		/// again toggles the slider instead of reselecting, so UpdateOnEnabled clears it before
		/// choosing a section.
		/// </summary>
		private string selectedItem;

		private string prevItem;



		// Back Button;

		private Button backButton;



		// Menu Dictionary

		private SortedDictionary<int, GameObject> menuDict = new SortedDictionary<int, GameObject>();



		private Vector2 infoSize = Vector2.zero;								// Prevent repetetive recalcs



		private InfoProvider infoProvider = InfoProvider.Instance;



		private TopBar topBar;



		/// <summary>
		/// Null until the first Prepare, so the first call records the unit settings without
		/// resetting content.
		/// </summary>
		private bool? _prevIsImperial = null;

		private bool? _prevIsFahrenheit = null;



		private string rateStr = string.Empty;



		#endregion



		#region Public properties



		/// <summary>
		/// Resting states are HIDDEN, CLOSED and OPENED; the other values name transitions, and
		/// switchAnimation's OnFinish settles each of them in a resting state.
		/// </summary>
		public SliderState SliderState { get; private set; }

		public bool IsFactsOpened { get { return FactsHeight > 0.0f; } }

		/// <summary>
		/// Distance from the fact view's top edge to the bottom anchor while it is active. For
		/// example BorderMin.y = -30 with height 100 gives 70; a fully retracted strip gives 0 or
		/// less, and an inactive one gives 0.
		/// </summary>
		public float FactsHeight { get { return factView.gameObject.activeSelf ? factView.BorderMin.y + factView.DesignSize.y : 0.0f; } }



		public bool IsRateOpened { get { return RateHeight > 0.0f; } }

		/// <summary>
		/// Same measure as FactsHeight, applied to the rate view.
		/// </summary>
		public float RateHeight { get { return rateView.gameObject.activeSelf ? rateView.BorderMin.y + rateView.DesignSize.y : 0.0f; } }

		#endregion



		#region Implementation of standard Unity methods and other overrides



		/// <summary>
		/// DoInit creates the info button before OnEnableImplEvrerel clears the active section, and
		/// Awake has already fetched every child view both of them use.
		/// </summary>
		void Start()

		{

			DoInit();



			OnEnableImplEvrerel();



			// subscribe to selected object chnange event to update info

			SkyCore.selection.UpdateSelection += () => {

				// On a selection change while the info panel is shown, any pending rating is
				// dropped and the panel is fully rebuilt without opening the slider.
				if (IsOpened || InterfaceScript.Instance.IsInfo)

				{

					if (null != rateView && rateView.isActiveAndEnabled)

					{

						((RateView)rateView).Close(); // forget last rate action

					}

					Prepare(true, false);

				}

			};

		}



		/// <summary>
		/// Set by CloseAndOpenSlider for its whole close-then-open sequence, which makes RateLayout
		/// keep the rate strip retracted meanwhile.
		/// </summary>
		private bool _blockRate = false;



		/// <summary>
		/// A zero-length animation to 1 leaves switchObjectAnimation at full value, so the info
		/// button and appearance progress are not dimmed at first.
		/// </summary>
		void	DoInit()

		{

			// Init animations

			switchObjectAnimation.StartAnimation(1.0f, 1.0f, Curve.Linear, 0.0f);



			// Info button

			infoButton = (DynamicButton)InterfaceScript.CreateButton(

				"InfoButton", Control.anchor.CENTER, Control.anchor.MIN_SIDE, this.transform, new Button.OnClickDelegate(OnButtonClick));

			// Starts invisible; Update sets the target alpha each frame from the slider state and
			// provider flags.
			infoButton.SetAlpha(0.0f, true);

			infoButton.interfaceAnimationSpeed = 10.0f;



			UIUtils.ChangeStyleRecursively(

				infoButton.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);



			infoButton.Layout(this);

		}



		/// <summary>
		/// Ignored while any slider, object-switch or camera animation runs, so a second tap cannot
		/// chain a new fade onto an unfinished one.
		/// </summary>
		void BackButonClick (Button who)

		{

			if ((switchObjectAnimation.Processing) || (switchAnimation.Processing) || (infoProvider.CameraAnimationProcessing)) 

			{

				return;

			}



			Audio.PlayClick();



			// The object change happens only after the panel fades out: the handler runs when
			// switchObjectAnimation finishes.
			switchObjectAnimation.OnFinish = delegate() {



				this.OnInfoItemOpen(null);



				// RemoveInfoObject returning false means there is no object to go back to, so the
				// whole info view closes.
				bool closeInfo = !infoProvider.RemoveInfoObject();

	

				if (closeInfo)

				{

					this.Opened = false;

				}

				else

				{

					// Fades the panel back in only when the provider reports that the camera move
					// to the previous object is done; ShowPanel unsubscribes itself.
					infoProvider.ShowPanelOnCameraAnimationDone += this.ShowPanel;

					this.Prepare(true, false);

				}



				// Cleared so that a later animation on switchObjectAnimation does not run this
				// handler again.
				switchObjectAnimation.OnFinish = null;

			};

			switchObjectAnimation.StartAnimation(0.0f, 1.0f, Curve.NonLinear, animationDuration);

		}



		/// <summary>
		/// Must find all child views before Start runs, because DoInit, Prepare and the layout
		/// passes use them without null checks.
		/// </summary>
		public override void Awake()

		{

			// The top bar's size is used in OnLayout for the slider and menu heights, and
			// MenuButtonClicked writes its title.
			topBar = GameObject.Find("Interface").GetComponentInChildren<TopBar>();



			base.Awake();



			interiorView = this.GetChild<InteriorView>("InteriorView");

			interiorView.OwnerButtonClick = x => this.OnButtonClick(x);

			interiorView.SetProvider(this.infoProvider);



			// Setup border panel

			menuPanel = this.GetChild<Panel>("PanelMenu");

			menuScrollView = menuPanel.GetChild<ScrollView>("MenuScrollView");



			menuLandscape = menuPanel.GetChild<Control>("BackViewLandscape");

			// Shadow sprites sit at local z = 100, behind their panels' content.
			GameObject shadowH = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadow"));

			shadowH.transform.parent = menuLandscape.gameObject.transform;

			shadowH.transform.localPosition = new Vector3 (0, 0, 100);

			

			menuPortrait = menuPanel.GetChild<Control>("BackViewPortrait");

			GameObject shadowV = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadowVertical"));

			shadowV.transform.parent = menuPortrait.gameObject.transform;

			shadowV.transform.localPosition = new Vector3 (0, 0, 100);



			factView = this.GetChild<Control>("FactView");

			rateView = this.GetChild<Control>("RateView");

			GameObject factShadowGO = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadowVertical"));

			factShadowGO.transform.parent = factView.gameObject.transform;

			factShadowGO.transform.localPosition = new Vector3 (0, 0, 100);

			factShadowGO.transform.localEulerAngles = new Vector3(0, 0, 180);

			// The shared vertical shadow prefab is flipped 180° and re-anchored to the top edge of
			// the fact view: its vertical border moves from BorderMin to BorderMax, and BorderMin
			// is zeroed.
			factShadow = factShadowGO.GetComponent<Sprite> ();

			factShadow.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE };

			factShadow.BorderMax.y = factShadow.BorderMin.y;

			factShadow.BorderMin.y = 0.0f;



			factText = factView.GetChild<SpriteText> ("text");

			// Tapping the fact strip shows another fact, or takes the unlock route when the
			// current object is locked.
			factView.gameObject.GetComponent<Evrerel.Interface.Button> ().OnButtonClick += delegate(Evrerel.Interface.Button a) {

				if (infoProvider.ObjectLocked ()) {

					OnUnlockClick (factView);

				} else {

					factText.Text = infoProvider.GetFact();

				}

			};



			((RateView)rateView).OnSubmit += delegate() {

				// After a rating is submitted, content is rebuilt with open = false, which selects
				// the first available section with the slider closed.
				UpdateOnEnabled (false);

			};



			// Setup slider panel

			sliderPanel = this.GetChild<Panel>("PanelSlider");

			sliderLandscape = sliderPanel.GetChild<Control>("BackViewLandscape");

			sliderPortrait = sliderPanel.GetChild<Control>("BackViewPortrait");

			slideButtonView = sliderPanel.GetChild<Control>("SlideButtonView");

			// Zero until OnLayout gives the slide button strip its 42-unit thickness for the
			// current orientation.
			slideButtonView.DesignSize = Vector2.zero;

			mainView = sliderPanel.GetChild<Control>("MainView");

			mainLandscape = mainView.GetChild<Control>("BackViewLandscape");

			mainPortrait = mainView.GetChild<Control>("BackViewPortrait");



			slideButton = slideButtonView.GetChild<Button>("SlideButton");



			clippingPanel = mainView.GetChild<ClippingPanel>("GalleryListClippingPanel");

			

			// Only a resting slider toggles; taps during a transition are ignored, so each
			// transition finishes before another starts.
			slideButton.OnButtonClick = delegate(Evrerel.Interface.Button a) {	

				if (SliderState == SliderState.OPENED) {

					CloseSlider(true);

				}else if (SliderState == SliderState.CLOSED) {

					OpenSlider(true);

				}

			};		



			// Setup and validate menuitems in scrollview

			Transform items = menuScrollView.transform;

			foreach (Transform child in items)

			{

				GameObject item = child.gameObject;



				// Only children whose name starts with "Menu" count as section buttons;
				// UpdateMenuItems and Update use the same rule.
				if (item.name.StartsWith("Menu"))

				{

					item.GetComponent<Button>().OnButtonClick += 

						delegate(Button x) { Audio.PlayClick(); OnButtonClick(x); };

				}

			}



			genInfoList = mainView.GetChild<TextList>("TextList");

			mythList = mainView.GetChild<TextList>("MythList");

			tableList = mainView.GetChild<TableList> ("TableList");

			infographicsList = mainView.GetChild<InfographicsList> ("InfographicsList");

			interiorList = mainView.GetChild<TextList>("InteriorList");

			calendarView = mainView.GetChild<InfoCalendarView>("CalendarObjectView");



			// Tapping inside a list sends that list's own menu name; since that section is already
			// selected, OnButtonClick treats it as a repeat and toggles the slider.
			genInfoList.OnItemClickAction += delegate () {OnButtonClick("MenuGenInfo");};

			mythList.OnItemClickAction += delegate () {OnButtonClick("MenuMyth");};

			tableList.OnItemClickAction += delegate () {OnButtonClick("MenuFigures");};

			infographicsList.OnItemClickAction += delegate () {OnButtonClick("MenuInfographics");};

			interiorList.OnItemClickAction += delegate () {OnButtonClick("MenuInterior");};



			// Setup wiki view

			webWiki = mainView.GetChild<WebView>("WebWiki");

			webViewList.Add(webWiki);



			// Each web view starts initialised but invisible and inactive; MenuButtonClicked loads
			// its page on demand.
			foreach (WebView wv in webViewList)

			{

				WebViewInit(wv);

			}



			galleryVList = mainView.GetChild<GalleryVList>("GalleryList");

			galleryVList.pictureProvider = infoProvider.infoGalleryProvider;

			galleryVList.SetActive(false);



			// Setup atlas view

			atlasView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/Atlas/AtlasView"))).GetComponent<Control>();

			atlasView.transform.parent = mainView.transform;

			atlasView.SetActive(false);

			atlasView.GetComponent<AtlasView>().SetAtlasProvider(AtlasProvider.Instance);

			// Choosing an atlas or mission entry closes the slider, animated, then hands the entry
			// to the provider.
			atlasView.GetComponent<AtlasView>().OnAtlasItemSelected += delegate(FeatureData item) 

			{

				CloseSlider(true);



				infoProvider.AtlasItemSelected(item);

			};



			// setup mission view

			missionView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/MissionView"))).GetComponent<Control>();

			missionView.transform.parent = mainView.transform;

			missionView.SetActive(false);

			missionView.GetComponent<MissionView>().OnMissionItemSelected += delegate(MissionData item) 

			{

				CloseSlider(true);

				

				infoProvider.MissionItemSelected(item);

			};



			// The full-screen gallery belongs to this panel, not to mainView, so
			// UpdateSliderActiveView never toggles it.
			bigGalleryView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/BigGallery"))).GetComponent<BigGalleryView>();

			

			bigGalleryView.transform.parent = this.transform;

			bigGalleryView.ImageScaleMode = Evrerel.Interface.ScaleMode.ASPECT_FILL_TO_FIT;

			if (bigGalleryView != null) {

				bigGalleryView.SetActive(false);

				bigGalleryView.PictureProvider = infoProvider.infoGalleryProvider;

				bigGalleryView.CloseDelegate = new BigGalleryView.Close (HideBigGallery);

			}



			ShortFactsLayout();

			menuPanel.SetActive(true);

			sliderPanel.SetActive(true);

			// The out parameter replaces whatever OnInfoItemOpen held, so the provider supplies
			// the selection callback.
			infoProvider.Init(out OnInfoItemOpen);

			// The gallery list and menu are rebuilt whenever the provider announces new gallery
			// media.
			infoProvider.PopulateGallery += PopulateGallery;

		}



		/// <summary>
		/// A web view stays hidden until Update finds it active and the full-screen gallery closed.
		/// </summary>
		private void WebViewInit(WebView wv)

		{

			wv.Init();

			wv.SetVisibility(false);

			wv.SetActive(false);

		}



		/// <summary>
		/// Per-frame visual state only: info button fading, web view visibility and menu item
		/// colours; positions are set in OnLayout.
		/// </summary>
		public override void Update()

		{

			base.Update();



			// check if info button must be shown or hidden

			infoButton.SetAlpha((infoProvider.ShowInfoButton == false 

			                     || (activeSliderGameObject != this.missionView.gameObject)

			                     || (SliderState != SliderState.CLOSED && SliderState != SliderState.HIDDEN)) ? 0.0f : 1.0f * switchObjectAnimation.Current, false);

			// Input is accepted only once the fade-in is past halfway, so a half-hidden button
			// cannot be clicked.
			infoButton.MouseControl = (infoButton.alpha > 0.5f);

			// Remains active while either its target or its current alpha is non-zero, so a
			// fade-out finishes before the button is disabled.
			infoButton.SetActive(infoButton.TargetAlpha != 0.0f || infoButton.alpha != 0.0f);

			// The caption may use the panel width less 100 units.
			infoButton.WidthLimit = get_size().x - 100;

			// update info butto caption

			if (infoProvider.ShowInfoButton) {

				infoButton.CaptionText = infoProvider.InfoButtonCaption;

			}



			// Hide all web views when slider is hidden or closed

			if (SliderState == SliderState.HIDDEN

				||  SliderState == SliderState.CLOSED)

			{

				foreach (WebView wv in webViewList)

				{

					wv.SetActive(false);

				}

			}



              // A web view is shown only when it is active in the hierarchy and the full-screen
              // gallery is closed.
              foreach (WebView wv in webViewList)

              {

				if (wv.gameObject.activeInHierarchy && bigGalleryView != null && !bigGalleryView.gameObject.activeInHierarchy) {

					wv.SetVisibility(true);

				}

				else {

					wv.SetVisibility(false);

				}

              }



			Transform items = menuScrollView.transform;



			foreach (Transform child in items)

			{

				GameObject item = child.gameObject;



				if (item.name.StartsWith("Menu"))

				{

					foreach (Transform childItem in item.transform)

					{

						SpriteBase spriteChild = childItem.GetComponent<SpriteBase>();



						// The lock badge keeps its own colour and is skipped.
						if (spriteChild == null || spriteChild.name == "locked") continue;



						// Colour tags are set every frame, so changing selectedItem recolours the
						// menu without other bookkeeping.
						spriteChild.colorTag = (item.name == selectedItem) ? "infoSelectedSectionTextColor" : "infoUnselectedSectionTextColor";



						// Rotate arrow image

						if (spriteChild.name == "arrow")

						{

							if (item.name == selectedItem) 

							{

								// The selected item's arrow uses the opened angle during OPENED
								// and both opening transitions, otherwise the closed angle.
								spriteChild.transform.rotation = Quaternion.AngleAxis(

									(SliderState == SliderState.OPENED || this.SliderState == SliderState.HIDE2OPEN || this.SliderState == SliderState.CLOSE2OPEN) ? arrowAngleOpened : arrowAngleClosed, 

									Vector3.forward);

							}



							// Only the selected item shows an arrow.
							spriteChild.alpha = (item.name == selectedItem) ? 1 : 0;

						}



						// An empty or missing colour tag leaves the sprite's colour unchanged.
						spriteChild.color = spriteChild.colorTag != null && spriteChild.colorTag.Length > 0 ? 

							Styles.Instance.ColorByKey(spriteChild.colorTag) : spriteChild.color;

					}

				}

			}

		}



		/// <summary>
		/// With reset, everything is rebuilt for the current provider object and the slider is
		/// pushed fully out; open chooses whether the provider's InfoMode section opens with it.
		/// Without reset, only the active content view is re-picked from InfoMode.
		/// </summary>
		public void Prepare (bool reset, bool open)

		{

			if (reset) {

				

				// An inactive panel gets its object-switch value snapped to 1 so it does not
				// appear dimmed.
				if (!this.gameObject.activeSelf) {

					switchObjectAnimation.StartAnimation (1.0f, 1.0f, Curve.Linear, 0.0f);

				}

				

				wikiLoaded = false;



				// some objects and their info views (atlas) depend on other object properties

				infoProvider.UpdateData (true);



				FlurryAgent.Instance.logEvent("Info open", new Dictionary<string, string>{{"object", infoProvider.Tag}});



				// A fresh object starts with the fact strip shown (1) and the rate strip at 0.
				factProgress = 1.0f;

				rateProgress = 0.0f;

				

				// Positions are set to the fully-hidden offset before HideSlider so its
				// zero-length animation begins and ends off-screen. HideSlider then moves the
				// state to CLOSE2HIDE until that animation reports HIDDEN.
				SliderState = SliderState.HIDDEN;

				if (Screen.width > Screen.height) {

					sliderPosBegin = sliderPosEnd = -sliderPanel.get_size().x;

				}else{

					sliderPosBegin = sliderPosEnd = -sliderPanel.get_size().y;

				}

				

				HideSlider(false);

				UpdateOnEnabled(open);

				

			} else {

				// Only re-points activeSliderGameObject and toggles views; no data is reloaded.
				UpdateActiveSliderGameObject (infoProvider.InfoMode);

				UpdateSliderActiveView ();

			}



			// update content if units changed

			var iu = States.isImperial;

			var fu = States.isFahrenheit;

			// && binds tighter than ||, so a change in either unit setting, after both were
			// recorded once, reloads the unit-dependent content.
			if (this._prevIsImperial != null && (iu != this._prevIsImperial)

			    || this._prevIsFahrenheit != null && (fu != this._prevIsFahrenheit))

			{

				this.ResetContent();

			}

			this._prevIsImperial = iu;

			this._prevIsFahrenheit = fu;

		}



		#endregion



		#region App states



		public override void WillOpen ()

		{

			base.WillOpen ();



			if (bigGalleryView != null) {

				bigGalleryView.SetActive (false);

			}

		}



		public override void WillClose ()

		{

			base.WillClose ();





			// forget last rate action

			if (null != rateView && rateView.isActiveAndEnabled)

			{

				((RateView)rateView).Close(); 

			}

		}



		/// <summary>
		/// Pushes all provider content into the views, rebuilds the menu, picks the fact or rate
		/// strip, and selects a starting section; open = true honours the provider's InfoMode. The
		/// calls order matters: UpdateMenuItems must fill menuDict before the scroll search below.
		/// </summary>
		private void UpdateOnEnabled (bool open)

		{

			// The object button shows a 3D or a flat icon depending on whether the provider allows
			// 3D for this object.
			Transform child = menuScrollView.transform.Find("MenuObject");

			if (child != null) {		

				SpriteBase icon3d = child.transform.Find ("icon").GetComponent<SpriteBase> ();

				SpriteBase icon2d = child.transform.Find ("iconNo3D").GetComponent<SpriteBase> ();

				icon3d.SetActive (infoProvider.Allowed3D);

				icon2d.SetActive (!infoProvider.Allowed3D);

			}



			genInfoList.Text = UIUtils.ColorizeHrefs(infoProvider.generalInfoBody, delegate(string s) {return Styles.Instance.ColorByKey(s);} );

			genInfoList.Copyright = string.Empty;



			interiorList.Text = infoProvider.interiorBody;

			interiorList.Copyright = string.Empty;



			mythList.Text = infoProvider.mythBody;

			mythList.Copyright = infoProvider.mythLink;



			tableList.UpdateTable (infoProvider.figuresKeys, infoProvider.figuresValues);

			infographicsList.UpdateTable (infoProvider.infographicsItemsInfo, infoProvider.Tag);



			// atlas view dependency

			if (atlasView) {

				// if atlas is available then atlas view content needs some additional preparation that needs atlas to be visible

				if (infoProvider.availableItems.Contains("Atlas")) {

					atlasView.SetActive (true);

					atlasView.GetComponent<AtlasView> ().Prepare (infoProvider.Tag, infoProvider.Radius);

					atlasView.SetActive (false);

				}

				else {

					atlasView.SetActive (false);

				}

			}



			// mission view dependency

			if (missionView) {

				// if missions are available then mission view content needs some additional preparation that needs mission view to be visible

				if (infoProvider.availableItems.Contains ("Missions")) {

					missionView.SetActive (true);

					missionView.GetComponent<MissionView> ().Prepare (infoProvider.objectMissions);

					missionView.SetActive (false);

				} else {

					missionView.SetActive (false);

				}

			}





			if (calendarView) {

				calendarView.Events = this.infoProvider.calendarEvents;

				calendarView.Provider = CalendarProvider.Instance;

				calendarView.ShowObjectEvents ();

			}



			UpdateMenuItems();

			// Set scroll position to zero.

			menuScrollView.ScrollToItem(0, 0);



			// A rating prompt takes precedence: when one is available the fact strip stays
			// inactive even if facts exist.
			if (infoProvider.RateAvailable) {

				factView.SetActive(false);

				rateView.SetActive(true);

			} else {

			

				rateView.SetActive (false);



				if (infoProvider.FactsAvailable) {

					factText.Text =  infoProvider.GetFact ();

					factView.SetActive(true);

				} else {

					factView.SetActive(false);

				}

			}





			// Cleared so that the selection below is not mistaken for a repeat click, which would
			// only toggle the slider.
			selectedItem = string.Empty;



			if (open) {

				// InfoMode carries the "Menu" prefix; Substring(4) turns "MenuAtlas" into "Atlas"
				// for the availableItems check.
				if (!string.IsNullOrEmpty(infoProvider.InfoMode) && infoProvider.availableItems.Contains(infoProvider.InfoMode.Substring(4))) {

					OnButtonClick(infoProvider.InfoMode);



					foreach(int k in menuDict.Keys)

					{

						Control itemControl = menuDict[k].GetComponent<Control>();



						if (itemControl.name == infoProvider.InfoMode) {

							// Scrolls the menu so the opened item sits at the start: portrait
							// menus are laid out along BorderMin.x and landscape ones along
							// BorderMax.y, matching MenuLayout.
							menuScrollView.ScrollToPos(((Screen.width <= Screen.height) ? itemControl.BorderMin.x : itemControl.BorderMax.y) - menuScrollView.Displacement, false, false);

						}

					}

				} else if (infoProvider.availableItems.Count > 0) {

					// Without a usable InfoMode the first available section opens with the slider
					// open.
					string item = infoProvider.availableItems[0];

					OnButtonClick ("Menu" + item, true);

				}

			} else {



				// With open = false the first available section is still selected, but its slider
				// comes up closed.
				if (infoProvider.availableItems.Count > 0) {

					string item = infoProvider.availableItems [0];

					OnButtonClick ("Menu" + item, false);

				}



			}

			UpdateSliderActiveView ();



			PopulateGallery();

		}



		/// <summary>
		/// Reloads only the data whose text depends on unit settings, without reselecting sections
		/// or moving the slider.
		/// </summary>
		public void ResetContent()

		{

			InfoProvider.Instance.UpdateData(false);



			if (tableList) {

				tableList.UpdateTable (infoProvider.figuresKeys, infoProvider.figuresValues);

			}



			if (infographicsList) {

				infographicsList.UpdateTable (infoProvider.infographicsItemsInfo, infoProvider.Tag);

			}



			if (calendarView != null) {

				calendarView.ResetContent ();

			}

		}





		/// <summary>
		/// Frees the infographics content; DidClose calls this once the info screen itself is gone.
		/// </summary>
		private void UnloadContent ()

		{

			if (infographicsList != null) {

				infographicsList.UnloadContent();

			}

		}



		/// <summary>
		/// With no active section, UpdateSliderActiveView deactivates every content view.
		/// </summary>
		public override void OnDisableImplEvrerel()

		{

			foreach (WebView wv in webViewList)

			{

				wv.SetVisibility(false);

			}



			activeSliderGameObject = null;

			

			UpdateSliderActiveView();

		}



		#endregion



		#region Menu list



		/// <summary>
		/// Rebuilds menuDict from the scroll view's "Menu…" children: an item is active only if its
		/// suffix appears in availableItems, and its key is that position, so the sorted dictionary
		/// lays items out in provider order.
		/// </summary>
		private void UpdateMenuItems ()

		{

			menuDict.Clear();



			// Validate menuitems in scrollview

			Transform items = menuScrollView.transform;

			foreach (Transform child in items)

			{

				GameObject item = child.gameObject;



				if (item.name.StartsWith("Menu"))

				{

					// Drops the "Menu" prefix, e.g. "MenuGallery" becomes "Gallery".
					string menuItemName = item.name.Substring(4);

					int index = infoProvider.availableItems.FindIndex(s => s == menuItemName);



					if (index >= 0 && index <= infoProvider.availableItems.Count)

					{

						item.SetActive(true);

						// Two children with the same suffix would give the same key, and Add would
						// throw.
						menuDict.Add(index, item);

						Transform locked = item.transform.Find("locked");

						if (locked) {

							locked.gameObject.SetActive(infoProvider.ItemLocked(menuItemName));

						}



					} else {

						item.SetActive(false);

					}

				}

			}



			// Resets the scroll view's content before MenuLayout places the items at their new
			// offsets.
			menuScrollView.ResetContent();



			MenuLayout();

		}



		/// <summary>
		/// Called when the gallery gains media; the full rebuild re-checks each item against
		/// availableItems.
		/// </summary>
		private void AddGalleryItem ()

		{

			menuDict.Clear();

			UpdateMenuItems();

		}



		/// <summary>
		/// Only "MenuWiki" has a page source; any other name leaves the view untouched.
		/// </summary>
		private void PrepareWebView (WebView wv, string menuName)

		{

			switch (menuName)

			{

			case "MenuWiki":

				wv.LoadURL (infoProvider.wikiUrlString);

				wikiLoaded = true;

				break;

			}

		}



		/// <summary>
		/// Places the active menu items in a row or column, 52 units apart. In portrait the row is
		/// centred when it is shorter than the screen; in landscape it starts at the scroll
		/// displacement.
		/// </summary>
		public void MenuLayout ()

		{

			// Span of all items minus the trailing gap: 5 items give 5 × 52 − 2 = 258 units.
			float width = menuDict.Keys.Count * (menuItemHeight + 2) - 2;



			menuScrollView.ContentSize = width;

			// Scroll axis 0 in portrait, 1 in landscape.
			menuScrollView.Dimension = (Screen.width < Screen.height) ? 0 : 1;



			float pos = menuScrollView.Displacement;



			if (Screen.width < Screen.height) {

				// Centring: a 400-unit-wide screen with 258 units of items adds (400 − 258) / 2 =
				// 71; a row wider than the screen adds 0.
				pos += Mathf.Max((Screen.width / PixelScale - width) / 2, 0);

			}



			// Snapped to a whole pixel so items do not render blurred at fractional offsets.
			pos = WholePixel(pos);



			foreach(int k in menuDict.Keys)

			{

				Control child = menuDict[k].GetComponent<Control>();



				if (Screen.width > Screen.height) {

					child.Anchor = new Control.anchor[] { Control.anchor.CENTER, Control.anchor.MAX_SIDE };



					child.BorderMax.y = pos;

					child.BorderMin.x = 0;

				} else {

					child.Anchor = new Control.anchor[] { Control.anchor.MIN_SIDE, Control.anchor.CENTER };



					child.BorderMin.x = pos;

					child.BorderMax.y = 0;

				}



				// Items are moved to the scroll view's layer, and their children with them, so the
				// scroll view's clipping covers the whole item.
				if (child.gameObject.layer != menuScrollView.ItemLayer)

				{

					Utils.SetLayerRecursively(child.gameObject, menuScrollView.ItemLayer);

				}



				pos += (menuItemHeight + 2);

			}

		}



		#endregion



		#region Animation



		/// <summary>
		/// Product of the panel's appearance animation and switchObjectAnimation; see
		/// UpdateAppearanceProgress.
		/// </summary>
		public float AppearanceProgress { get { return _appearanceProgress; } }

		public float ExternalProgress { get; set; }



		// used to check if we can draw panel or not

		public float Progress { 

			get 

			{ 

				// Ranges from -1 (gone) to 0 (fully shown): appearance 0.5 gives -0.5. Once
				// appearance reaches 1, ExternalProgress takes over, so an ExternalProgress left
				// at 0 yields -1.
				return _appearanceProgress < 1.0f ? _appearanceProgress - 1.0f : ExternalProgress - 1; 

			}

		}



		/// <summary>
		/// Positions the slider panel from switchAnimation and derives sliderProgress, which the
		/// facts and rate layouts read afterwards.
		/// </summary>
		public void SliderLayout()

		{

			float k = switchAnimation.Current;



			// Linear blend between the two ends: begin -964, end 0 and k 0.25 give -723.
			float pos = (1 - k) * sliderPosBegin + k * sliderPosEnd;



			if (Screen.width > Screen.height) {

				// Capped by Progress so the panel also slides out with the whole view: pos 0,
				// Progress -0.5 and width 964 give -482.
				sliderPanel.BorderMax.x = Mathf.Min(pos, Progress * sliderPanel.DesignSize.x);

			} else {

				sliderPanel.BorderMin.y = Mathf.Min(pos, Progress * sliderPanel.DesignSize.y);

			}



			// Hiding states count down, others count up: k = 0.25 gives sliderProgress 0.75 during
			// OPEN2HIDE and 0.25 during CLOSE2OPEN.
			if (SliderState == SliderState.OPEN2HIDE ||

				SliderState == SliderState.CLOSE2HIDE ||

				SliderState == SliderState.HIDDEN)

			{

				sliderProgress = 1 - k;

			} else {

				sliderProgress = k;

			}

		}



		/// <summary>
		/// Moves the fact strip in and out while the slider is hidden, retracting it after recent
		/// camera activity; in any other state the fact animation is stopped and the strip follows
		/// only the slider and appearance.
		/// </summary>
		public void ShortFactsLayout()

		{

			if (SliderState == SliderState.HIDDEN)

			{

				if (factAnimation.Processing)

				{

					factAnimation.Update(Time.deltaTime);

				}

				else

				{

					// True when the camera moved within the last 2 seconds.
					bool showFacts = (Time.realtimeSinceStartup - infoProvider.infoCameraLastActionTime < infoTouchTimeLimit);



					// Each animation starts only from a settled end value of factProgress (0 or
					// 1), and a new fact is loaded when the strip comes back.
					if (!showFacts && factProgress == 0.0f)

					{

						factAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);

						factText.Text = infoProvider.GetFact();

					}

					else if (showFacts && factProgress == 1.0f)

					{

						factAnimation.StartAnimation(0.0f, 1.0f, Curve.Linear, animationDuration);

					}

				}



				// factProgress follows the animation only while it runs, keeping the value from
				// the last update once it stops.
				if (factAnimation.Processing)

				{

					factProgress = factAnimation.Current;

				}

			}

			else

			{

				// Stopped here so HideFactsAndOpenSlider's fade does not continue after the slider
				// has left HIDDEN.
				factAnimation.StopAnimation();

			}



			// The smallest of slider and fact visibility, scaled by appearance: with height 100
			// and shadow 10, factProgress 0.5 gives (0.5 − 1) × 110 = -55; fully shown gives 0.
			factView.BorderMin.y = ((Mathf.Min(1 - sliderProgress, factProgress) * _appearanceProgress - 1.0f) 

				* (factView.DesignSize.y + factShadow.DesignSize.y));

		}



		/// <summary>
		/// Decides how far the rate strip is retracted (rateProg 1 = fully retracted) from the
		/// slider state, then offsets it by its own height.
		/// </summary>
		private void RateLayout ()

		{

			float rateProg = sliderProgress;



			// A closed slider on a fully appeared panel shows the rating; closing from open
			// reverses sliderProgress so the strip re-enters as the slider leaves.
			if (SliderState == SliderState.CLOSED && _appearanceProgress == 1.0f) {

				rateProg = 0.0f;

			} else if (SliderState == SliderState.OPEN2CLOSE || SliderState == SliderState.OPEN2HIDE) {

				rateProg = 1.0f - sliderProgress;

			}



			// rate must dissapear when opening slider. do not let slider to show it when it is going to be open

			if (SliderState == SliderState.HIDDEN || SliderState == SliderState.HIDE2OPEN || _blockRate) {

				rateProg = 1.0f;

			}



			// rateProg 1 gives -height (off-screen); rateProg 0 with full appearance gives 0.
			float rateBorder = ((1.0f - rateProg) * _appearanceProgress - 1.0f) * rateView.DesignSize.y;

			// Rate border is rewritten only when its computed value has changed, so this layout
			// stays frozen while nothing it depends on moves.
			if (prevSliderProgress != rateBorder)

			{

				rateView.BorderMin.y = rateBorder;

				prevSliderProgress = rateBorder;

			}

		}



		/// <summary>
		/// Starts at float.MinValue so the first RateLayout always writes the border.
		/// </summary>
		private float prevSliderProgress = float.MinValue;



		/// <summary>
		/// Orientation-dependent anchors and sizes are recomputed only when the panel size changes;
		/// visibility toggles, animation updates and every position pass run each frame, in that
		/// order.
		/// </summary>
		public override void OnLayout ()

		{

			bool landscape = !Device.IsPortrait;



			// Recalculate anchors if state changed.

			if (get_size() != infoSize)

			{

				// Landscape: 60-unit menu column under the top bar, slider filling the rest, slide
				// button strip on its near edge.
				if (landscape) {

					// A two-element array holding the enum's default value on both axes.
					menuPanel.Anchor = new Control.anchor[2];



					menuPanel.BorderMax.x = 0;



					menuPanel.DesignSize.x = 60.0f;

					// The column fills the height left below the top bar.
					menuPanel.DesignSize.y = get_size().y - topBar.DesignSize.y;



					sliderPanel.Anchor = new Control.anchor[] { Control.anchor.MAX_SIDE, Control.anchor.BOTH_SIDE };

					sliderPanel.BorderMax.y = topBar.DesignSize.y - BorderOverlay;

					sliderPanel.BorderMin.y = 0.0f;



					// slide button view

					slideButtonView.Anchor = new Control.anchor[] { Control.anchor.MIN_SIDE, Control.anchor.BOTH_SIDE };

					slideButtonView.DesignSize.x = 42.0f;



					// main view

					mainView.BorderMin.x = 0.0f;

					mainView.BorderMax.y = 0.0f;



					factView.BorderMin.x = menuPanel.DesignSize.x;
					rateView.BorderMin.x = menuPanel.DesignSize.x;

					slideButtonView.transform.localEulerAngles = new Vector3(0, 0, 0);
					// Width of the slider: 1024 wide, 60 menu and no overlay gives 964.
					sliderPanel.DesignSize.x = get_size().x - menuPanel.DesignSize.x - BorderOverlay;



					// Resting positions are snapped to the new size: hidden and closed both to
					// -width, opened to 0; the partial closed offset that leaves the slide button
					// visible comes only from CloseSlider.
					if (SliderState == SliderState.HIDDEN || SliderState == SliderState.CLOSE2HIDE || SliderState == SliderState.OPEN2HIDE)

					{

						sliderPosBegin = sliderPosEnd = -sliderPanel.DesignSize.x;

					}

					else if (SliderState == SliderState.CLOSED || SliderState == SliderState.HIDE2CLOSE || SliderState == SliderState.OPEN2CLOSE)

					{

						sliderPosBegin = sliderPosEnd = -sliderPanel.DesignSize.x;

					}

					else if (SliderState == SliderState.OPENED || SliderState == SliderState.HIDE2OPEN || SliderState == SliderState.CLOSE2OPEN)

					{

						sliderPosBegin = sliderPosEnd = 0;

					}



					// Rotate arrows on menu buttons

					Transform items = menuScrollView.transform;
					// Arrow angles for landscape: 0 closed, 180 opened; the arrow is anchored to
					// the item's far side.
					arrowAngleClosed = 0;
					arrowAngleOpened = 180;
					foreach (Transform child in items)
					{
						GameObject item = child.gameObject;

						if (item.name.StartsWith("Menu"))
						{
							foreach (Transform childItem in item.transform)
							{
								SpriteBase spriteChild = childItem.GetComponent<SpriteBase>();

								if (spriteChild == null) continue;

								if (spriteChild.name == "arrow")
								{
									spriteChild.Anchor = new Control.anchor[] { Control.anchor.MAX_SIDE, Control.anchor.CENTER };
								}
							}
						}
					}

				} else {

					menuPanel.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE };



					menuPanel.BorderMin.x = 0;

					menuPanel.BorderMax.x = 0;



					menuPanel.DesignSize.y = 60.0f;



					sliderPanel.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MIN_SIDE };

					sliderPanel.BorderMax.y = 0.0f;

					sliderPanel.BorderMin.x = sliderPanel.BorderMax.x = 0.0f;



					// slide button view

					slideButtonView.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE };

					slideButtonView.DesignSize.y = 42.0f;



					// main view

					mainView.BorderMax.y = 0.0f;

					mainView.BorderMin.x = 0.0f;



					factView.BorderMin.x = 0.0f;
					rateView.BorderMin.x = 0.0f;

					slideButtonView.transform.localEulerAngles = new Vector3(0, 0, -90);

					// Portrait height: what remains after the 60-unit menu, the top bar and the
					// overlay.
					sliderPanel.DesignSize.y = get_size().y - menuPanel.DesignSize.y - topBar.DesignSize.y - BorderOverlay;



					if (SliderState == SliderState.HIDDEN || SliderState == SliderState.CLOSE2HIDE || SliderState == SliderState.OPEN2HIDE)

					{

						sliderPosBegin = sliderPosEnd = -sliderPanel.DesignSize.y;

					}

					else if (SliderState == SliderState.CLOSED || SliderState == SliderState.HIDE2CLOSE || SliderState == SliderState.OPEN2CLOSE)

					{

						sliderPosBegin = sliderPosEnd = -sliderPanel.DesignSize.y;

					}

					else if (SliderState == SliderState.OPENED || SliderState == SliderState.HIDE2OPEN || SliderState == SliderState.CLOSE2OPEN)

					{

						sliderPosBegin = sliderPosEnd = 0;

					}



					// Rotate arrows on menu buttons

					Transform items = menuScrollView.transform;
					// Portrait uses 270 closed and 90 opened, with the arrow anchored at the
					// bottom centre.
					arrowAngleClosed = 270;
					arrowAngleOpened = 90;
					foreach (Transform child in items)
					{
						GameObject item = child.gameObject;

						if (item.name.StartsWith("Menu"))
						{
							foreach (Transform childItem in item.transform)
							{
								SpriteBase spriteChild = childItem.GetComponent<SpriteBase>();

								if (spriteChild == null) continue;

								if (spriteChild.name == "arrow")
								{
									spriteChild.Anchor = new Control.anchor[] { Control.anchor.CENTER, Control.anchor.MIN_SIDE };
								}
							}
						}
					}

				}

				// Cached so this block reruns only after a size change.
				infoSize = get_size();



				// The icon-fade overlay copies the menu panel's geometry so it always covers it
				// exactly.
				menuPanelFadeIcons.Anchor = menuPanel.Anchor;

				menuPanelFadeIcons.DesignSize = menuPanel.DesignSize;

				menuPanelFadeIcons.BorderMax = menuPanel.BorderMax;

				menuPanelFadeIcons.BorderMin = menuPanel.BorderMin;



			}



			menuLandscape.SetActive(landscape);

			menuPortrait.SetActive(!landscape);



			sliderLandscape.SetActive(landscape);

			sliderPortrait.SetActive(!landscape);



			mainLandscape.SetActive(landscape);

			mainPortrait.SetActive(!landscape);



			// In landscape the menu slides out sideways with Progress (-0.5 × 60 = -30) and is
			// disabled once fully gone at -1.
			if (landscape)

			{

				menuPanel.BorderMin.x = Progress * menuPanel.DesignSize.x;

				menuPanel.SetActive(Progress != -1.0f);

			}

			else

			{

				// In portrait the menu sits just below the top bar.
				menuPanel.BorderMax.y = topBar.BorderMax.y + topBar.DesignSize.y - BorderOverlay;

			}



			// The switch animations advance here, not in Update, so positions computed below use
			// this frame's values.
			if (switchAnimation.Processing)

			{

				switchAnimation.Update(Time.deltaTime);

			}



			if (switchObjectAnimation.Processing)

			{

				switchObjectAnimation.Update(Time.deltaTime);

			}



			// SliderLayout must come first: the facts and rate layouts read the sliderProgress it
			// sets.
			SliderLayout();

			ShortFactsLayout();

			RateLayout ();



			MenuLayout();

		}



		/// <summary>
		/// Shows only activeSliderGameObject among mainView's children, sparing "border" and
		/// clipping-panel holders; null hides them all.
		/// </summary>
		private void UpdateSliderActiveView ()

		{

			Transform items = mainView.transform;



			foreach (Transform child in items)

			{

				GameObject item = child.gameObject;



				if (item.name != "border" && item.GetComponent<ClippingPanel> () == null)

				{

					bool activeState = item.gameObject == activeSliderGameObject;

					item.gameObject.SetActive(activeState);

				}

			}



			// enable clipping panel if we need it on screen

			if (activeSliderGameObject != null && activeSliderGameObject.GetComponent<ListControl> () != null) {

				// List-type views need the clipping panel; it is only switched on here, never off.
				clippingPanel.SetActive (true);

			}

		}



		/// <summary>
		/// Swaps in the selected content, then slides from wherever the panel currently is to 0.
		/// </summary>
		private void OpenSlider(bool animated)

		{

			UpdateSliderActiveView();



			switchAnimation.OnFinish = delegate() 

			{	

				SliderState = SliderState.OPENED;

			};

			// Opening from CLOSED is CLOSE2OPEN; from any other state it is HIDE2OPEN.
			SliderState = (SliderState != SliderState.CLOSED) ? SliderState.HIDE2OPEN : SliderState.CLOSE2OPEN;



			if (Screen.width > Screen.height) {

				// Starting from the current border lets an interrupted transition continue without
				// a jump.
				sliderPosBegin = sliderPanel.BorderMax.x;

			}else{

				sliderPosBegin = sliderPanel.BorderMin.y;

			}



			sliderPosEnd = 0;

			switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, (animated) ? animationDuration : 0.0f);

		}



		/// <summary>
		/// Slides the panel back so only the slide button strip remains on screen, then settles in
		/// CLOSED.
		/// </summary>
		public void CloseSlider(bool animated)

		{

			switchAnimation.OnFinish = delegate() 

			{

				SliderState = SliderState.CLOSED;

			};

			// Only OPENED counts as closing from open; every other state, including mid-transition
			// ones, is treated as coming from hidden.
			SliderState = (SliderState == SliderState.OPENED) ? SliderState.OPEN2CLOSE : SliderState.HIDE2CLOSE;



			if (Screen.width > Screen.height) {

				sliderPosBegin = sliderPanel.BorderMax.x;

				// Leaves the button strip visible: width 964 and button 42 give -922.
				sliderPosEnd = -sliderPanel.get_size().x + slideButtonView.get_size().x;

			}else{

				sliderPosBegin = sliderPanel.BorderMin.y;

				sliderPosEnd = -sliderPanel.get_size().y + slideButtonView.get_size().y;

			}



			switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, (animated) ? animationDuration : 0.0f);

		}



		/// <summary>
		/// Slides the panel fully off-screen and settles in HIDDEN, which lets the fact strip
		/// return.
		/// </summary>
		private void HideSlider(bool animated)

		{

			switchAnimation.OnFinish = delegate() 

			{

				SliderState = SliderState.HIDDEN;

			};

			// Any state other than OPENED is labelled CLOSE2HIDE.
			SliderState = (SliderState == SliderState.OPENED) ? SliderState.OPEN2HIDE : SliderState.CLOSE2HIDE;



			if (Screen.width > Screen.height) {

				sliderPosBegin = sliderPanel.BorderMax.x;

				sliderPosEnd = -sliderPanel.get_size().x;

			}else{

				sliderPosBegin = sliderPanel.BorderMin.y;

				sliderPosEnd = -sliderPanel.get_size().y;

			}



			switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, (animated) ? animationDuration : 0.0f);

		}



		/// <summary>
		/// Two-phase switch used while the slider is open or moving: it closes to the button strip,
		/// swaps the content at the end, and then reopens or stays closed.
		/// </summary>
		private void CloseAndOpenSlider(bool doOpenSlider)

		{

			Debug.Log("CLOSE AND OPEN slider");

			// Keeps the rate strip retracted until the sequence ends in either branch.
			_blockRate = true;

			// The content swap waits for the closing animation so the old view never appears while
			// opening.
			switchAnimation.OnFinish = delegate() 

			{

				UpdateSliderActiveView();



				if (doOpenSlider) {



					switchAnimation.OnFinish = delegate() 

					{

						_blockRate = false;

						SliderState = SliderState.OPENED;

					};



					SliderState = SliderState.CLOSE2OPEN;



					if (Screen.width > Screen.height) {

						sliderPosBegin = sliderPanel.BorderMax.x;

					}else{

						sliderPosBegin = sliderPanel.BorderMin.y;

					}



					sliderPosEnd = 0;

					switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);



				} else {

					_blockRate = false;

					CloseSlider(false);

				}

			};



			// Labelled OPEN2CLOSE whatever the actual starting state, so RateLayout uses the
			// reversed sliderProgress.
			SliderState = SliderState.OPEN2CLOSE;



			if (Screen.width > Screen.height) {

				sliderPosBegin = sliderPanel.BorderMax.x;

				sliderPosEnd = -sliderPanel.get_size().x + slideButtonView.get_size().x;

			}else{

				sliderPosBegin = sliderPanel.BorderMin.y;

				sliderPosEnd = -sliderPanel.get_size().y + slideButtonView.get_size().y;

			}



			switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);

		}



		/// <summary>
		/// Retracts the fact strip first, then opens the slider or just closes it.
		/// </summary>
		private void HideFactsAndOpenSlider(bool doOpenSlider)

		{

			// Any running fact animation is dropped so its old OnFinish cannot fire in place of
			// the new one.
			factAnimation.StopAnimation();

			// Runs the same sequence that OpenSlider would, once the fact strip is away; the
			// handler clears itself first so it runs once.
			factAnimation.OnFinish = delegate() 

			{

				UpdateSliderActiveView();



				factAnimation.OnFinish = null;



				if (doOpenSlider) {

	

					if (Screen.width > Screen.height) {

						sliderPosBegin = sliderPanel.BorderMax.x;

					}else{

						sliderPosBegin = sliderPanel.BorderMin.y;

					}



					sliderPosEnd = 0;



					SliderState = SliderState.HIDE2OPEN;

					switchAnimation.OnFinish = delegate() 

					{	

						SliderState = SliderState.OPENED;

					};



					switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);



				} else {



					CloseSlider(false);

				}

			};



			// Same direction as the camera-touch retraction in ShortFactsLayout, which advances
			// this animation while the state stays HIDDEN.
			factAnimation.StartAnimation(0.0f, 1.0f, Curve.Linear, animationDuration);

		}



		/// <summary>
		/// Same sequence as HideFactsAndOpenSlider, driven by rateAnimation instead of the fact
		/// animation.
		/// </summary>
		private void HideRateAndOpenSlider(bool doOpenSlider)

		{

			rateAnimation.StopAnimation();

			rateAnimation.OnFinish = delegate() 

			{

				UpdateSliderActiveView();



				rateAnimation.OnFinish = null;



				if (doOpenSlider) {



					if (Screen.width > Screen.height) {

						sliderPosBegin = sliderPanel.BorderMax.x;

					}else{

						sliderPosBegin = sliderPanel.BorderMin.y;

					}



					sliderPosEnd = 0;



					SliderState = SliderState.HIDE2OPEN;

					switchAnimation.OnFinish = delegate() 

					{	

						SliderState = SliderState.OPENED;

					};



					switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);



				} else {



					CloseSlider(false);

				}

			};



			rateAnimation.StartAnimation(0.0f, 1.0f, Curve.Linear, animationDuration);

			Debug.LogError("RateAnimation.StartAnimation 1 -> 0");

		}



		#endregion



		#region Events



		/// <summary>
		/// Reads true while the GameObject is active. Setting false asks the interface to close the
		/// info screen; setting true changes nothing.
		/// </summary>
		public bool Opened {

			get { return gameObject.activeSelf; }

			set {

				if (Opened == value) {

					return;

				}



				if (!value) {

					// close info view

					InterfaceScript.Instance.CloseInfo();

				}

			}

		}



		/// <summary>
		/// Handles the hardware back key while the panel is open: calendar guard first, then the
		/// full-screen gallery, then the whole panel.
		/// </summary>
		private void BackHandler ()

		{

			// do nothing if click on back is not allowed

			if (infoProvider.InfoMode == "MenuCalendar" && !calendarView.CantGoBack) {

				Debug.Log ("info calendarView back not handled");

				return;

			}



			// An open full-screen gallery is closed before the info view itself.
			if (bigGalleryView != null && bigGalleryView.gameObject.activeSelf) {

				HideBigGallery();

				return;

			}



			Opened = false;

		}



		/// <summary>
		/// Back key handling is bound only between DidOpen and DidClose.
		/// </summary>
		public override void DidOpen ()

		{

			base.DidOpen ();



			HardwareInputManager.BackPressed += BackHandler;



		}



		/// <summary>
		/// Clears selection, notifies with null and unloads heavy content only when the info screen
		/// as a whole has gone, not when the panel alone closes.
		/// </summary>
		public override void DidClose ()

		{

			HardwareInputManager.BackPressed -= BackHandler;



			base.DidClose();



			// to save some memory we can safely unload info content (example: infographics that can take ~15-20 mb)

			if (InterfaceScript.Instance.IsInfo == false) {

				// reset info home view mode to send back on next open

				selectedItem = string.Empty;

				prevItem = string.Empty;

				

				if (OnInfoItemOpen != null) {

					OnInfoItemOpen.Invoke(null);

				}



				UnloadContent ();

			}



			// Web views are deactivated on every close so none stays up over other screens.
			foreach (WebView wv in webViewList)

			{

				wv.SetActive(false);

			}

		}



		/// <summary>
		/// Reloads gallery media for the provider's gallery tag and rebuilds the menu when there is
		/// at least one item.
		/// </summary>
		public void PopulateGallery()

		{

			if(galleryVList)

			{

				galleryVList.galleryMediaIds = infoProvider.infoGalleryProvider.MediaListByObjectTag(infoProvider.GalleryTag);

				galleryVList.ResetContent();



				if (galleryVList.galleryMediaIds.Count > 0) {

					AddGalleryItem();

				}

			}

		}



		/// <summary>
		/// Buttons are routed by GameObject name, so a button's name must match one of the section
		/// names used below.
		/// </summary>
		private void OnButtonClick(Button sender)

		{

			OnButtonClick(sender.name);

		}



		/// <summary>
		/// Fades the panel back in after the camera reaches the new object, and unsubscribes so
		/// each subscription causes a single fade.
		/// </summary>
		private void ShowPanel ()

		{

			switchObjectAnimation.OnFinish = delegate() {

				switchObjectAnimation.OnFinish = null;

			};



			switchObjectAnimation.StartAnimation(1.0f, 0.0f, Curve.NonLinear, animationDuration);



			infoProvider.ShowPanelOnCameraAnimationDone -= this.ShowPanel;

		}



		/// <summary>
		/// Central entry for menu, list and info button clicks; open, when given, overrides the
		/// section's default slider state.
		/// </summary>
		public void OnButtonClick (string senderName, bool? open = null) 

		{

			// The info button fades the panel out, then adds the object to the provider and
			// rebuilds with the slider open; the fade back in waits for the camera.
			if (senderName == "InfoButton") {

				switchObjectAnimation.OnFinish = delegate() {

					switchObjectAnimation.OnFinish = null;



					infoProvider.ShowPanelOnCameraAnimationDone += this.ShowPanel;

					infoProvider.AddInfoObject ();

					this.Prepare (true, true);

				};



				switchObjectAnimation.StartAnimation (0.0f, 1.0f, Curve.NonLinear, animationDuration);

				return;

			}



			// Clicking the current section toggles the slider, like the slide button.
			if (selectedItem == senderName) {

				slideButton.OnButtonClick(slideButton);

				return;

			}



			// Names are expected to carry the "Menu" prefix; its 4 characters are dropped for the
			// lock check.
			string menuItemName = senderName.Substring (4);

			if (infoProvider.ItemLocked(menuItemName)) 

			{

				this.backButton.OnButtonClick(backButton);

				return;

			}



			// Listeners hear about the section before selectedItem changes.
			if (OnInfoItemOpen != null) {

				OnInfoItemOpen.Invoke(senderName);

			}



			// prevItem is empty right after a rebuild, which makes MenuButtonClicked hide the
			// slider without animation.
			prevItem = selectedItem;

			selectedItem = senderName;



			FlurryAgent.Instance.logEvent("Info button clicked", new Dictionary<string, string>{{"name", senderName}});



			MenuButtonClicked(senderName, open);

		}



        /// <summary>
        /// Only the wiki section has a web view.
        /// </summary>
        private WebView GetWebForButtonName(string btnName)

        {

            if(btnName == "MenuWiki")

                return webWiki;

            else

                return null;

        }



		/// <summary>
		/// Maps a section name to its content view; unknown names go to the web lookup, which
		/// yields null for non-web names.
		/// </summary>
		private Control GetViewForButtonName (string buttonName)

		{

			switch (buttonName) {

			// The object section has no slider content, so every content view is deactivated.
			case "MenuObject":

				return null;

			case "MenuGallery":

				return galleryVList;

			case "MenuGenInfo":

				return genInfoList;

			case "MenuInterior":

				return interiorList;

			case "MenuAtlas":

				return atlasView;

			case "MenuMissions":

				return missionView;

			case "MenuMyth":

				return mythList;

			case "MenuFigures":

				return tableList;

			case "MenuInfographics":

				return infographicsList;

			case "MenuCalendar":

				return calendarView;

			default:

				return GetWebForButtonName (buttonName);

			}

		}



		private void UpdateActiveSliderGameObject (string buttonName)

		{

			Control view = GetViewForButtonName (buttonName);

			activeSliderGameObject = (view != null) ? view.gameObject : null;

		}



		/// <summary>
		/// Picks the content view, decides whether the section needs the slider, and runs the
		/// matching transition from the current state; it ends by updating the title and menu
		/// layout.
		/// </summary>
		public void MenuButtonClicked(string btnName, bool? open)

		{

			bool showSlider = false;



			UpdateActiveSliderGameObject (btnName);



			if (btnName == "MenuObject")

			{

				factText.Text = infoProvider.GetFact ();

				showSlider = false;

			}

			else if (btnName == "MenuGallery")

			{

				galleryVList.ScrollToItem(0, 0);

				showSlider = true;

			}

			else if (btnName == "MenuGenInfo")

			{

				genInfoList.ScrollToItem(0, 0);

				showSlider = true;

			}

			else if (btnName == "MenuInterior")

			{

				interiorList.ScrollToItem(0, 0);

				showSlider = true;

			}

			else if (btnName == "MenuAtlas")

			{

				showSlider = true;

			}

			else if (btnName == "MenuMissions")

			{

				showSlider = true;

			}

			else if (btnName == "MenuMyth")

			{

				mythList.ScrollToItem(0, 0);

				showSlider = true;

			}

			else if (btnName == "MenuFigures")

			{

				tableList.ScrollToItem(0, 0);

				showSlider = true;

			}

			else if (btnName == "MenuInfographics")

			{

				infographicsList.ScrollToItem(0, 0);

				showSlider = true;

			}

			else if (btnName == "MenuCalendar")

			{

				showSlider = true;

			}

			else

			{

				if (btnName == "MenuWiki" && !wikiLoaded) PrepareWebView(webWiki, "MenuWiki");

				showSlider = true;

			}



			if (showSlider) {

				bool defaultOpenState = true;

				// Atlas and interior sections start with the slider closed unless open says
				// otherwise.
				if (btnName == "MenuAtlas" || btnName == "MenuInterior") {defaultOpenState = false;}



				if (open != null) {

					defaultOpenState = open.Value;

				}



				// From HIDDEN, a visible fact strip is retracted before the slider moves.
				if (SliderState == SliderState.HIDDEN && factProgress != 0.0f)

				{

					HideFactsAndOpenSlider(defaultOpenState);

				}

				else if (SliderState == SliderState.HIDDEN && rateProgress != 0.0f && rateView.isActiveAndEnabled)

				{

					HideRateAndOpenSlider(defaultOpenState);

				}

				else if (SliderState == SliderState.CLOSED || SliderState == SliderState.HIDDEN)

				{

					// From a resting closed or hidden state the slider opens animated, or the
					// content is swapped and the panel snaps to closed.
					if (defaultOpenState)

					{

						OpenSlider(true);

					}

					else

					{

						UpdateSliderActiveView();

						CloseSlider(false);

					}

				}

				else

				{

					// Open or mid-transition: close first, swap, then reopen.
					CloseAndOpenSlider(defaultOpenState);

				}



			}

			else if (SliderState != SliderState.HIDDEN)

			{

				// Sections without slider content hide it, animated only when a previous section
				// existed.
				HideSlider(prevItem != string.Empty);

			}



			// Title is the object name, plus " - " and the localized section name for any section
			// except the object one.
			topBar.Title.Text = infoProvider.Title + (selectedItem != "MenuObject" 

				? " - " + infoProvider.LocalizeItem(selectedItem) : string.Empty);

			

			MenuLayout();

		}



		/// <summary>
		/// Fills the full-screen gallery with the current media and opens it from the thumbnail's
		/// position and size.
		/// </summary>
		public void ShowBigGallery (int imageIndex)

		{

			if (bigGalleryView != null) {

				bigGalleryView.pictures = infoProvider.infoGalleryProvider.MediaListByObjectTag(infoProvider.GalleryTag).ToArray();

				bigGalleryView.SetActive(true);

				

				// The thumbnail position is the starting frame for the open animation.
				bigGalleryView.ShowImage(imageIndex, galleryVList.GetPicturePos (imageIndex, bigGalleryView), galleryVList.PictureSize);

			}

		}



		/// <summary>
		/// Closes the full-screen gallery back onto the thumbnail of the image last shown.
		/// </summary>
		public void HideBigGallery ()

		{

			if (bigGalleryView != null) {

				// Scrolls to the row holding that image: index 7 with 3 per row gives row 2;
				// Layout then refreshes the thumbnail positions used by CloseImage.
				galleryVList.ScrollToItem(0, bigGalleryView.index / galleryVList.PicsInRow);

				galleryVList.Layout(mainView);

			

				bigGalleryView.CloseImage (galleryVList.GetPicturePos (bigGalleryView.index, bigGalleryView), galleryVList.PictureSize);

			}

		}



		/// <summary>
		/// Combines the panel's own appearance with the object-switch fade: 1 × 0.5 gives 0.5, so
		/// switching objects dims content the same way as closing.
		/// </summary>
		public override void UpdateAppearanceProgress (float animationState)

		{

			_appearanceProgress = animationState * switchObjectAnimation.Current;

		}



		/// <summary>
		/// Custom anchoring: OnLayout places the sub-panels itself.
		/// </summary>
		public override Panel.PanelAnchorType PanelAnchorX

		{

			get { 

				return PanelAnchorType.Custom; 

			}

		}



		#endregion



		#region Facts



		/// <summary>
		/// Unlocking is routed through the back button's click handler.
		/// </summary>
		void OnUnlockClick (Control c)

		{

			this.backButton.OnButtonClick(backButton);

		}



		#endregion

	}

}
