/*
 * Runs the main interface of the solar-system viewer as a Unity component. Start builds the top
 * bar, search and calendar buttons, speed control, text clock and share view, and wires their
 * clicks and the events of the time manager, store, offer engine and notifications to handlers
 * that open panels through the panel manager. Each frame, Update moves control alpha and borders
 * toward targets derived from IsInterfaceVisible, the open panels and the info view's state, and
 * refreshes titles when the selection changes. The class is also the menu controller: CreateMenu
 * builds the tables that map menu names to getters, setters and actions on first menu use. It
 * handles external launches (URL schemes, pushes, shortcuts), sharing with a watermarked
 * screenshot, and interstitial ads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityStandardAssets.ImageEffects;
using Evrerel.ExtensionMethods;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.MathLib;
using Evrerel.Service;
using Evrerel.Sky;
using Button = Evrerel.Interface.Button;
using Control = Evrerel.Interface.Control;
using Sprite = Evrerel.Interface.Sprite;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The panel and alert managers come from serialized fields and must be assigned before Awake,
	/// because Awake uses both; other code reaches the scene's single instance through Instance.
	/// </summary>
	public class InterfaceScript : Control, IMenuController
	{

	    /// <summary>
	    /// Replaced in CreateAdCenter before RequestInterstitial first reads it to build the ad
	    /// object.
	    /// </summary>
	    private string adInterstitialID = "adInterstitialID";
	    

		public enum ShareItemTypes
		{
			Email,
			Twitter,
			Facebook,
			Instagram,
			Other,
			Gallery,
			Rate,
			Activity
		}

        /// <summary>
        /// Raised by CheckOrientation from Update whenever the screen size differs from the size
        /// stored last frame; since the stored size starts at zero, it also fires on the first
        /// Update.
        /// </summary>
        public event Action OrientationChanged;

		public Camera interfaceCamera;

		Button searchButton;

		/// <summary>
		/// infoObject and infoLimit cache the selection and the width used by the last title
		/// refresh; Update compares them with the current values to decide whether to rebuild the
		/// top bar texts.
		/// </summary>
		SkyObject infoObject;
		float infoLimit;
		
		Button targetButton;

		[SerializeField]
		PanelManager panelManager;

		[SerializeField]
		AlertManager alertManager;
		
		Control[] basicControls;
		/// <summary>
		/// Update sets the bottom border of each control here to the share view's visible height,
		/// so they sit above the sliding share panel.
		/// </summary>
		Control[] bottomControls;

		ShareView shareView;
		SpeedControl speedControl;
		TextClock textClock;
		Button calendarButton;
		DynamicButton infoButton;

		NewMenuView _menuView;

		/// <summary>
		/// A one-shot alert queued by the sharing callback; Update runs it and then clears it, so
		/// it is shown from the frame loop and not from inside the callback.
		/// </summary>
		Action showAlertDelayed;
		TopBar _topBar;

		/// <summary>
		/// Alternation placed into group 1 of the URL regex in OpenedByURL; a URL with any other
		/// scheme is ignored.
		/// </summary>
		private const string schemesPattern = "solarwalk2|solarwalk2free";
		
		#region Menu Operations

		/// <summary>
		/// The menu description file in streaming assets, passed to the menu view's Init by
		/// CreateMenu.
		/// </summary>
		private string MenuPath
		{
			get
			{
				string menuName = "menu";
				return Path.Combine(Application.streamingAssetsPath, menuName + ".json");
			}
		}

		/// <summary>
		/// Both tables, and _menuActions, are filled by CreateMenu when the menu is first opened;
		/// the menu view reaches them by name through the IMenuController methods.
		/// </summary>
		private Dictionary<string, MenuParameter<bool>> _boolParameters;
		private Dictionary<string, MenuParameter<string>> _stringParameters;

		/// <summary>
		/// A name that is not in the table throws InvalidOperationException, so names in the menu
		/// file must match the keys built in CreateMenu exactly.
		/// </summary>
		private T GetParameter<T>(string name,
			Dictionary<string, MenuParameter<T>> parameters)
		{
			MenuParameter<T> parameter = parameters.GetOrElse(name, null);
			if(parameter != null)
				return parameter.Getter();
			else
				throw new InvalidOperationException("Invalid menu parameter: " + name);
		}

		/// <summary>
		/// Runs the setter and then saves States for any T except float; for example, setting
		/// "Sound" to false calls SetIsSoundEnabled, which sets States.isSounds, and then
		/// States.Save persists it.
		/// </summary>
		private void SetParameter<T>(string name, T value,
			Dictionary<string, MenuParameter<T>> parameters)
		{
			MenuParameter<T> parameter = parameters.GetOrElse(name, null);
			if(parameter != null)
			{
				parameter.Setter(value);
				if(typeof(T) != typeof(float))
					States.Save();
			}
			else
				throw new InvalidOperationException("Invalid menu parameter: " + name);
		}

		/// <summary>
		/// Pairs a getter and a setter delegate for one menu item; both are fixed by the
		/// constructor.
		/// </summary>
		public class MenuParameter<T>
		{
			public MenuParameter(Func<T> getter, Action<T> setter)
			{
				Getter = getter;
				Setter = setter;
			}
			public Func<T> Getter { get; private set; }
			public Action<T> Setter { get; private set; }
		}

		bool IMenuController.GetBoolean(string name)
		{
			return GetParameter(name, _boolParameters);
		}

		void IMenuController.SetBoolean(string name, bool value)
		{
			SetParameter(name, value, _boolParameters);
		}

		string IMenuController.GetString(string name)
		{
			return GetParameter(name, _stringParameters);
		}

		void IMenuController.SetString(string name, string value)
		{
			SetParameter(name, value, _stringParameters);
		}

		float IMenuController.GetFloat(string name)
		{
			return 0f;
		}

		void IMenuController.SetFloat(string name, float value)
		{
		}

		private Dictionary<string, Action<string>> _menuActions;

		/// <summary>
		/// The action name and parameter are logged before the action runs, with null written as
		/// the text "null"; an unknown name throws InvalidOperationException.
		/// </summary>
		void IMenuController.PerformAction(string name, string parameter)
		{
			Action<string> menuAction = _menuActions.GetOrElse(name, null);
			if(menuAction != null)
			{
				FlurryAgent.Instance.logEvent("Menu.PerformAction " + (name ?? "null"), new Dictionary<string, string> {
					{ "Parameter", parameter ?? "null" }
				});
				menuAction(parameter);
			}
			else
				throw new InvalidOperationException("Invalid menu action: " + name);
		}
		
		void IMenuController.PlayClick()
		{
			Audio.PlayClick();
		}

		bool IMenuController.PerformResultAction(string name, string parameter)
		{
			return true;
		}
		
		/// <summary>
		/// Items are enabled unless named here: VisualEffects depends on HDR support and LTO_TITLE
		/// on whether the offer engine shows the menu element.
		/// </summary>
		bool IMenuController.IsItemEnabled(string name)
		{
			bool isEnabled = true;
            if(name == "VisualEffects")
            {
                isEnabled = FeatureAvailability.SupportHDRVisualEffects;
            }
            else if (name == "LTO_TITLE")
            {
                isEnabled = LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("MENU");
            }
			return isEnabled;
		}

		#endregion
		
		private StateMachine stateMachine;

		/// <summary>
		/// Set by OpenStore and OpenLTO so that the panel closes they cause do not reopen the info
		/// panel; HandlePanelDidClose clears it after every close.
		/// </summary>
		private bool _blockInfo;
		/// <summary>
		/// Forces one title refresh in the next Update even when the selection is unchanged;
		/// SetOrreryMode sets it and Update clears it at the end.
		/// </summary>
		private bool _updateInterface;

		public MouseToDPadControl mouse2pad;

		/// <summary>
		/// True while the user has info mode on; it stays true while other panels cover the info
		/// panel, which lets HandlePanelDidClose reopen info once they close.
		/// </summary>
		public bool IsInfo { get; private set; }

		/// <summary>
		/// The master switch for the interface controls: HandleInitialFlightChanged sets it false
		/// during the initial flight, and taps on empty sky in OnClick flip it.
		/// </summary>
		public bool IsInterfaceVisible { get; private set; }

        /// <summary>
        /// Initializes the offer engine and the audio switches, then registers every panel prefab
        /// path so that later Open and GetPanel calls can find them; the fourth argument to Init
        /// holds only when a premium-access check is installed and it reports no premium.
        /// </summary>
        public override void Awake()
		{
			LimitedTimeOfferEngine.idsToRemove.Add("SLW2_LimitedTimeOfferID");
			LimitedTimeOfferEngine.Init(
				alertManager.appIdentifier.ApplicationIdentifier, 
				"http://offers.example/time-offer", 
				() => true, 
				() => Unlocker.PremiumAccessEnabled != null && !Unlocker.PremiumAccessEnabled(),
				StoreManager.Instance.BuyProduct, 
				StoreManager.Instance.PriceForProduct);
			// Alerts are held back under the same conditions as SkipAlert: while the info view
			// animates, or while the camera flies outside the tutorial and the initial flight.
			alertManager.IgnoreAlert = () => SkipAlert;
            base.Awake();
			// The audio switches read States on each call, so the menu toggles take effect without
			// assigning them again.
			Audio.IsSoundsOn = () => States.isSounds;
			Audio.IsMusicOn = () => States.isMusic;
			panelManager.RegisterPanel<SearchView>("Search/SearchView");
			panelManager.RegisterPanel<InfoView>("Info/InfoView");
			panelManager.RegisterPanel<NewMenuView>("Menu/MenuView");
			panelManager.RegisterPanel<PremiumView>("Store/StoreView");
            panelManager.RegisterPanel<TutorialView>("Tutorial/TutorialView");
			panelManager.RegisterPanel<CalendarView>("Calendar/CalendarView");
			panelManager.RegisterPanel<LTOScreen>("LTOScreen/LTOView");
			// On the first launch of a new version, the current date is stored under a key that
			// includes the version, and the mission count is reset.
			if (Versions.IsNewVersionLaunch)
			{
				PlayerPrefs.SetString("MissionDate_" + Versions.Version, DateTime.Now.ToShortDateString());
				PlayerPrefs.SetString("MissionsCount", "5");
			}
		}
		
		/// <summary>
		/// Waits half a second before it writes the flag, so AllowExitToHome follows panel changes
		/// with a delay; it is set true only while the tutorial is the active panel.
		/// </summary>
		IEnumerator AllowExit(bool val)
		{
			yield return new WaitForSeconds(0.5f);
			States.AllowExitToHome = val;
		}
		
		void Start()
		{
			mouse2pad = GetComponentInChildren<MouseToDPadControl>();
			stateMachine = GetComponent<StateMachine>();
			if(stateMachine != null)
			{
				// On each active-panel change, D-pad input goes to the camera control in the sky,
				// to the TV info view in the info panel, and to nothing elsewhere; time speed is
				// set to 0 in the info panel and to optimal everywhere else.
				stateMachine.ActivePanelChanged += () => {
					StartCoroutine(AllowExit(stateMachine.ActivePanel == StateMachine.Panel.Tutorial));
					if(mouse2pad != null)
					{
						if(stateMachine.ActivePanel == StateMachine.Panel.Sky)
						{
							mouse2pad.actionRetranslator = GetComponentInChildren<CameraControl>();
							SolarWalkTimeManager.Instance.IsOptimal(true);
						}
						else if(stateMachine.ActivePanel == StateMachine.Panel.Info)
						{
							mouse2pad.actionRetranslator = GetComponentInChildren<InfoViewTV>();
							SolarWalkTimeManager.Instance.SetSpeedExternal(0);
						}
						else
						{
							mouse2pad.actionRetranslator = null;
							SolarWalkTimeManager.Instance.IsOptimal(true);
						}
					}
                };
			}

			SkyCore.Instance.InitialFlightChanged += HandleInitialFlightChanged;
			SkyCore.selection.StoreSelected += () => OpenStore("Selection");
			InfoProvider.Instance.StoreSelected += () => OpenStore("Info");
			StoreManager.Instance.OnSubscriptionChanged += HandleOnSubscriptionChanged;
			// When an offer starts or ends, every view that shows offer items is refreshed: the
			// sale button, menu, search provider and search view; the offer screen is then closed.
			LimitedTimeOfferEngine.Instance.OfferActiveChanged += () =>
			{
				if(_topBar != null)
					_topBar.SaleButton.SetActive(LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("TOPBAR"));
				if(_menuView != null)
					_menuView.ResetContent();
				if(_searchProvider != null)
				{
					_searchProvider.UpdateStoreItems();
				}
				var searchView = panelManager.GetPanel<SearchView>(false);
				if(searchView != null)
					searchView.ResetContent();
				panelManager.Close<LTOScreen>();
				
			};
			// The interface starts hidden; UpdateVisibility(false) at the end of Start snaps every
			// control to this state without animation.
			IsInterfaceVisible = false;

			searchButton = CreateButton("SearchButton", anchor.MIN_SIDE, anchor.MIN_SIDE, transform, OnButtonClick);

			// The top bar is loaded from a prefab; all of its buttons share OnButtonClick, which
			// tells them apart by reference.
			_topBar = Instantiate(Resources.Load<GameObject>("Prefabs/Interface/TopBar")).GetComponent<TopBar>();
			_topBar.transform.parent = transform;
			_topBar.MenuButton.OnButtonClick = OnButtonClick;
			_topBar.SaleButton.OnButtonClick = OnButtonClick;
			_topBar.InfoButton.OnButtonClick = OnButtonClick;
			_topBar.OrreryButton.OnButtonClick = OnButtonClick;
			_topBar.BackButton.OnButtonClick = OnButtonClick;
			_topBar.BackButton.SetActive(false);
			_topBar.TitleButton.OnButtonClick = OnButtonClick;
			
			_topBar.SaleButton.SetActive(LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("TOPBAR"));

			panelManager.OnPanelLoaded += HandlePanelLoaded;
			panelManager.OnPanelDidClose += HandlePanelDidClose;

			shareView = ((GameObject)(UnityEngine.Object)Instantiate(Resources.Load("Prefabs/Interface/ShareView"))).GetComponent<ShareView>();
			shareView.transform.parent = transform;
			// The share view starts below the screen, offset by its full design height; Update
			// then slides BorderMin.y toward DesiredShareBorder.
			shareView.BorderMin.y = -shareView.DesignSize.y;

			shareView.OnCancelClick += () => {
				_shareViewEnabled = false;
			};

			// Sharing from the panel hides it and snaps it off-screen at once, without sliding,
			// before the activity share begins.
			shareView.OnShareClick += () => {
				_shareViewEnabled = false;
				shareView.BorderMin.y = -shareView.DesignSize.y;
				Share(ShareItemTypes.Activity);
			};

			// The orrery button, global multiplier and fake size progress are set straight to the
			// saved mode, so orrery mode is restored at startup without the animation Update would
			// otherwise run.
			if (_topBar != null && _topBar.OrreryButton.GetOn() != States.isOrreryMode)
			{
				_topBar.OrreryButton.SetOn(States.isOrreryMode);
			}

			Objects.Instance.ResetGlobalMultiplier(States.isOrreryMode);
			Objects.Instance.FakeSizeProgress = (States.isOrreryMode ? 1 : 0);
			
			speedControl = ((GameObject)(UnityEngine.Object)Instantiate(Resources.Load("Prefabs/Interface/TimeMachine/SpeedControl"))).GetComponent<SpeedControl>();
			speedControl.transform.parent = transform;
			// Speed control drags push the signed progress to the time manager; UpdateProgress
			// copies the manager's progress back unless time is stopped, and OnSpeedChanged copies
			// it back in every case.
			speedControl.OnChanged = (_, __, ___) => { 
				SolarWalkTimeManager.Instance.SetProgress(speedControl.ProgressWithSign); 
			};
			speedControl.OnOptimalSpeedSelected = () => {
				SolarWalkTimeManager.Instance.IsOptimal(true);
			};
			SolarWalkTimeManager.Instance.UpdateProgress += () =>
			{
				if(!SolarWalkTimeManager.Instance.Stopped)
					speedControl.ProgressWithSign = SolarWalkTimeManager.Instance.SpeedProgress;
			};
			SolarWalkTimeManager.Instance.OnStopTime = () => {
				speedControl.Stop();
			};
			SolarWalkTimeManager.Instance.OnSpeedChanged = () =>
			{
				speedControl.ProgressWithSign = SolarWalkTimeManager.Instance.SpeedProgress;
			};
			// The optimal position on the slider is computed from the time manager's optimal speed
			// each time the control asks for it.
			speedControl.GetOptimalProgress = () => (float)SolarWalkTimeManager.Instance.ProgressBySpeed(SolarWalkTimeManager.Instance.OptimalSpeed);
			speedControl.ProgressWithSign = SolarWalkTimeManager.Instance.SpeedProgress;
			
			textClock = ((GameObject)(UnityEngine.Object)Instantiate(Resources.Load("Prefabs/Interface/TimeMachine/TextClock"))).GetComponent<TextClock>();
			textClock.transform.parent = transform;
			textClock.OnButtonClick += (Button who) => {
				HandleNowSelected();
			};

			// The calendar button starts transparent in orrery mode; UpdateVisibility later sets
			// its alpha from IsCalendarButtonVisible.
			calendarButton = CreateButton("NowButton", anchor.MAX_SIDE, anchor.MIN_SIDE, transform, OnButtonClick);
			calendarButton.alpha = (States.isOrreryMode ? 0 : 1);
			
			// A style mode change restyles every child control recursively; the direct call after
			// it applies the current style to the controls just created.
			Styles.Instance.OnModeChanged += () =>
			{
				RefreshColors();
			};
			RefreshColors();

			basicControls = new Control[] { searchButton, calendarButton};
			bottomControls = new Control[] { searchButton, calendarButton, textClock};
			
			Sharing.Instance.onSharingFinished += HandleOnSharingFinished;
			SetFullscreen();
			
			// Screenshots use the main and HUD cameras, found by their scene paths; if either
			// object is missing, GetComponent on null throws NullReferenceException when sharing
			// starts.
			Evrerel.Interface.ShareProvider.GetScreenshotCamerasImpl = () => {
				var rows = new List<Camera> ();
				rows.Add(GameObject.Find("CameraManager/Main Camera").GetComponent<Camera>());
				rows.Add(GameObject.Find("CameraManager/HudCamera").GetComponent<Camera>());
				return rows;
			};
			Evrerel.Interface.ShareProvider.GetSharingMessageLinkImpl = () => {
				return "https://link.example/share";
			};
			Singleton<NotificationScript>.Instance.Receive += StoreManager.Instance.NotificationScript_Receive;
			StoreManager.Instance.OnSubscriptionNotificationReceived += (text, title) => {
				alertManager.ShowAlertOk(title, text);
			};
			
			StoreManager.Instance.OnStoreError += (title, text) => {
				alertManager.ShowAlertOk(title, text);
			};

		    var calendarProvider = CalendarProvider.Instance;
		    calendarProvider.StoreSelected +=
		        () => OpenStore("Calendar");
		    // Snaps all controls to their targets without animation, so nothing fades on the first
		    // frame.
		    UpdateVisibility(false);
		    RunApplication.Step();
		    
            // CreateAdCenter must run before any panel close can reach TryToShowInterstitial,
            // which uses adCenter and interstitialAd.
            CreateAdCenter();
			
			// Runs last, after the panels and controls that an external launch may open have been
			// built.
			InitExternalLaunch();
		}

		/// <summary>
		/// The interface is hidden for the whole initial flight and shown when it ends.
		/// </summary>
		private void HandleInitialFlightChanged(bool isInitialFlight)
		{
			IsInterfaceVisible = !isInitialFlight;
		}

		/// <summary>
		/// After a subscription change, the search and calendar views are rebuilt only if already
		/// loaded (GetPanel with false); the info view is fetched without that flag and rebuilt
		/// only while info mode is on.
		/// </summary>
		private void HandleOnSubscriptionChanged()
		{
			if (_searchProvider != null)
			{
				_searchProvider.UpdateStoreItems();
			}
            var searchView = panelManager.GetPanel<SearchView>(false);
            if (searchView != null)
                searchView.ResetContent();
		    var calendarView = panelManager.GetPanel<CalendarView>(false);
		    if (calendarView != null)
		        calendarView.ResetContent();
			if (IsInfo)
			{
				var info = panelManager.GetPanel<InfoView>();
				info.ResetContent();
			}
		}

		/// <summary>
		/// Reopens info when info mode is on, the closed panel is another one, nothing is open or
		/// animating, and no store or offer screen blocked it; for example, closing search during
		/// info mode brings info back.
		/// </summary>
		private void HandlePanelDidClose (Panel panel) 
		{
			if (IsInfo && panel != InfoView && !_blockInfo && !panelManager.IsAnyOpened && !panelManager.IsAnyAnimating)
			{
				OpenInfo();
			}

            // A time change deferred until the calendar closes goes through TrySetTime once and is
            // then cleared.
            if (panel is CalendarView && _setTimeAction != null)
            {
                TrySetTime(_setTimeAction);
                _setTimeAction = null;
            }
            if (panel is InfoView && !panelManager.IsAnyAnimating)
			{
			    _topBar.InfoButton.SetOn(false);
			}

			// Every close of a panel other than the tutorial, made while nothing animates, may
			// trigger an interstitial when NeedAds holds.
			if (!panelManager.IsAnyAnimating && !(panel is TutorialView))
			{
				ShowAdsIfNeeded("Panel " + panel.name + " closed");
			}

			_blockInfo = false;
		}

		/// <summary>
		/// Sets _blockInfo first, so the CloseAll below does not reopen info through
		/// HandlePanelDidClose; the store opens only when no nag screen was shown instead.
		/// </summary>
		private void OpenStore(string sender)
		{
			Debug.LogError("OpenStore from " + sender);
			_blockInfo = true;
			if (!ShowNagScreenIfNeeded(sender))
			{
				panelManager.CloseAll();
				FlurryAgent.Instance.logEvent("Open store", new Dictionary<string, string> {
					{ "Sender", sender }
				});
				panelManager.Open<PremiumView>();
			}
		}

		
		void OpenUrl(string url)
		{
			Application.OpenURL(url);
		}

		/// <summary>
		/// Called every frame from Update; the flag is cleared and saved before opening, so the
		/// tutorial appears once, and only when no panel is open.
		/// </summary>
		void OpenTutorialIfNeeded()
		{
            if(States.shouldShowTutorial && !panelManager.IsAnyOpened)
            {
                States.shouldShowTutorial = false;
                States.Save();
                OpenTutorial();
            }
		}

		void OpenTutorial()
		{
			panelManager.CloseAll();
			FlurryAgent.Instance.logEvent("Menu - Show Tutorial");
			panelManager.Open<TutorialView>();
		}

		void Destroy()
		{
			panelManager.OnPanelLoaded -= HandlePanelLoaded;
		}

		private void ShareFromStore(string inappID)
		{
			Sharing.Instance.ShareActivity (Localization.Localize (inappID + "_ShareMessage", "store"), null, Path.Combine (Application.streamingAssetsPath, "Store/" + inappID + "_ShareBanner.png"), "image/png");
		}

		/// <summary>
		/// Closes all panels so the top bar can become visible; the share view shows only when
		/// IsShareViewVisible, which needs both the top bar and _shareViewEnabled.
		/// </summary>
		private void ShowShareView()
		{
			panelManager.CloseAll();
			_shareViewEnabled = true;
			shareView.alpha = 1;
		}

		/// <summary>
		/// The Android plugin object is created on first use and reused; this runs at Start and
		/// again whenever the app resumes from pause.
		/// </summary>
		private void SetFullscreen()
		{
			if (fullscreenPlugin == null)
			{
				fullscreenPlugin = new AndroidJavaObject("com.vitotechnology.plugin.FullscreenPlugin");
			}
			fullscreenPlugin.Call ("SetFullscreen", new object[]{true});
		}

		/// <summary>
		/// Loads the button prefab by name, places it one unit toward the camera from the parent
		/// along the negative z axis, anchors it on both axes, and copies the parent's layer to the
		/// whole button hierarchy.
		/// </summary>
		public static Button CreateButton(string prefab, anchor anchor_x, anchor anchor_y, Transform parent, Button.OnClickDelegate dlg)
		{
			GameObject button = Instantiate((GameObject)Resources.Load("Prefabs/Interface/Buttons/" + prefab));
			button.name = prefab;
			Button comp = button.GetComponent<Button>();
			comp.transform.position = parent.position - Vector3.forward;
			comp.transform.parent = parent;
			comp.Anchor = new anchor[]{anchor_x, anchor_y};
			comp.OnButtonClick = dlg;
			Utils.SetLayerRecursively(button, parent.gameObject.layer);
			return comp;
		}

		public bool CloseAll()
		{
			// Returns true only when something other than the info panel was open and got closed;
			// info alone is left as is, and so is the TV info (its drags begin on the camera).
			bool isAnyOpenExceptOne = panelManager.IsAnyOpenExceptOne<InfoView>() && !panelManager.IsOpen<InfoViewTV>();
			if (isAnyOpenExceptOne)
			{
				panelManager.CloseAll ();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Mouse input is skipped while any panel or the info view animates, or while the camera
		/// flies, except during the tutorial or the initial flight.
		/// </summary>
		bool SkipTouch
		{
			get
			{
				var condition = panelManager.IsAnyAnimating || (InfoState.IsAnimating 
					|| (SkyCore.skyViewer.cameraManager.Flying && !panelManager.IsOpen<TutorialView>() && !SkyCore.Instance.InitialFlight));
				return condition;
			}
		}

		/// <summary>
		/// Same conditions as SkipTouch, minus panel animation: alerts may still appear while a
		/// panel animates.
		/// </summary>
		bool SkipAlert
		{
			get
			{
				var condition = InfoState.IsAnimating || (SkyCore.skyViewer.cameraManager.Flying && !panelManager.IsOpen<TutorialView> () && !SkyCore.Instance.InitialFlight);
				return condition;
			}
		}

		/// <summary>
		/// Taps reach the sky only in info mode or when no panel is open; a tap that selects
		/// nothing toggles the interface, and showing it snaps the speed control's border to its
		/// computed value.
		/// </summary>
		public override void OnClick(Vector2 pos)
		{
			if (IsInfo || !panelManager.IsAnyOpened) 
			{
				if(!SkyCore.selection.Click(pos))
				{
					IsInterfaceVisible = !IsInterfaceVisible;
					if(IsInterfaceVisible)
						speedControl.BorderMin.y = SpeedControlBorderMinY;
				}
			}
		}

		public void RefreshColors()
		{
			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		}
		
		/// <summary>
		/// Resuming reapplies fullscreen; pausing records the session length, as quitting does.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			if (!pause)
			{
				SetFullscreen();
			}
			else
			{
				SaveSessionLength();
			}
		}

		void OnApplicationQuit()
		{
			SaveSessionLength();
		}
		
		int screenWidth;
		int screenHeight;

		/// <summary>
		/// Compares the current screen size with the stored one; a change in either dimension
		/// stores both and raises OrientationChanged.
		/// </summary>
		private void CheckOrientation()
		{
			int cw = Screen.width;
			int ch = Screen.height;
			if (screenWidth != cw || screenHeight != ch)
			{
				screenWidth = cw;
				screenHeight = ch;
				if (OrientationChanged != null)
				{
					OrientationChanged();
				}
			}
		}

		/// <summary>
		/// The info panel only if already loaded, since false is passed; callers treat null as not
		/// loaded.
		/// </summary>
		InfoView InfoView
		{
			get { return panelManager.GetPanel<InfoView>(false);  }
		}

		/// <summary>
		/// Bottom border of the speed control: 32 plus the share view's visible height, plus facts
		/// height when facts are open, plus 32 scaled by how hidden info is; for example, with no
		/// share view visible and info absent it is 32 + 0 + 32 = 64; with facts of height 200 and
		/// info fully shown it is 32 + 200 + 0 = 232.
		/// </summary>
		float SpeedControlBorderMinY
		{
			get
			{
				var borderY = 32 + (ShareView == null ? 0 : ShareView.VisibleSize);
				var infoView = InfoView;
				if(infoView != null && infoView.Opened && infoView.IsFactsOpened)
				{
					borderY += Mathf.Max(0, infoView.FactsHeight);
				}
				borderY += 32 * (InfoView == null ? 1 : 1 - InfoView.AppearanceProgress);
				return borderY;
			}
		}
		
		/// <summary>
		/// Per-frame step for MathEx.go_to: 10 per second scaled by frame time, so at 60 frames per
		/// second the step is about 0.17.
		/// </summary>
		float InterfaceAnimationSpeed 
		{
			get { return 10*Time.deltaTime; }
		}
		
		bool firstUpdate = true;

		/// <summary>
		/// The order matters: orrery size, orientation, camera size and input come first, then
		/// layout and visibility, then borders that depend on the share view, then titles, clock
		/// and info progress.
		/// </summary>
		void Update()
		{
		    if (infoButton != null)
		    {
		        infoButton.interfaceAnimationSpeed = 10;
		        infoButton.SetAlpha((stateMachine.ActivePanel == StateMachine.Panel.Select ? 0 : 1), false);
		        infoButton.WidthLimit = 400;
		    }

			// FakeSizeProgress moves toward 1 in orrery mode and 0 otherwise at a quarter of the
			// interface step; the new value is stored and the camera adjusted to the followed
			// object's surface radius only when go_to returns false.
			float state = Objects.Instance.FakeSizeProgress;
            if (!MathEx.go_to(ref state, (States.isOrreryMode ? 1 : 0), InterfaceAnimationSpeed/4))
            {
                double r = SkyCore.skyViewer.GetSurfaceRadius(SkyCore.skyViewer.FollowTaggedObject.GetObj());
                Objects.Instance.FakeSizeProgress = state;
                SkyCore.skyViewer.cameraManager.ChangeCameraOnOrreryProgress(
                    SkyCore.skyViewer.FollowTaggedObject, r);
            }
            
            CheckOrientation();

			if (interfaceCamera != null)
			{
				// Unity's orthographic size is half the visible height in world units, so this
				// makes one world unit equal one screen pixel.
				interfaceCamera.orthographicSize = Screen.height/2.0f;
			}
			if (!SkipTouch)
			{
				MouseManager.Update();
			}
			HardwareInputManager.Update();
			
			// Runs the alert queued by HandleOnSharingFinished at most once, then clears it.
			if (showAlertDelayed != null)
			{
				showAlertDelayed();
				showAlertDelayed = null;
			}
			
			Layout();
			
			OpenTutorialIfNeeded();

		    UpdateVisibility(true);

		    // The share view slides at twice its design height per second; for a height of 100,
		    // the step is 200 times the frame time, about half a second for the full slide.
		    if (shareView != null)
			{
				float shareSpeed = shareView.DesignSize.y * Time.deltaTime * 2;
				MathEx.go_to(ref shareView.BorderMin.y, DesiredShareBorder, shareSpeed);
			}
			foreach (Control control in bottomControls)
			{
				if (control != null)
					control.BorderMin.y = shareView == null ? 0 : shareView.VisibleSize;
			}

			InfoView infoView = InfoView;
			if (infoView != null && shareView != null)
			{
				infoView.BorderMin.y = shareView.VisibleSize;
			}

			// Titles are rebuilt when a different object is selected, when the width changes, or
			// when forced; clearing the selection alone triggers no rebuild.
			bool isObjectSelected = SkyCore.selection.SelectedObject != null;

			bool isNeedRefresh = ((isObjectSelected && (infoObject != SkyCore.selection.SelectedObject)) 
				|| (infoLimit != size.x) || _updateInterface);
			
			if (isNeedRefresh)
			{
				infoObject = SkyCore.selection.SelectedObject;
				infoLimit = size.x;
				
				if (infoObject != null)
				{
					if (infoButton != null)
						infoButton.CaptionText = infoObject.Title;
					
					if (_topBar != null)
					{
						_topBar.Title.Text = infoObject.ShortTitle;
						// The orrery button gets its normal color tag and mouse control only for
						// planets with an id other than 10; every other object gets the Disabled
						// tag and no mouse control.
						var isPlanetOrMoon = infoObject.type == SkyObjectType.Planet && infoObject.id != 10;
						_topBar.UpdateColorTag(_topBar.OrreryButton, "MainInterface" + (isPlanetOrMoon ? string.Empty : "Disabled"));
						if (isPlanetOrMoon)
						{
							_topBar.OrreryButton.MouseControl = true;
						}
						else
						{
							_topBar.OrreryButton.MouseControl = false;
						}
					}
				}

				// The back button shows the previous object's short title and is hidden when the
				// selection history has no previous entry.
				var previousObject = SkyCore.selection.PreviousInHistory;
			    var hasPrevoous = previousObject != null;
				if (_topBar != null)
				{
				    _topBar.Previous.Text = hasPrevoous ? previousObject.ShortTitle : string.Empty;
				    _topBar.BackButton.SetActive(hasPrevoous);
				}
			}

			if(textClock != null)
			{
				// The clock is rebuilt every frame from the time manager's Julian date.
				textClock.localTime = new TimeStruct(TimeManager.Instance.JD);
			}

			if(speedControl != null)
			{
				speedControl.BorderMin.y = SpeedControlBorderMinY;
			}

			// The info view's external progress eases toward 1 when the interface is visible and 0
			// when hidden, at half the interface step.
			if(infoView != null)
			{
				float progress = infoView.ExternalProgress;
				MathEx.go_to(ref progress, IsInterfaceVisible ? 1 : 0, InterfaceAnimationSpeed / 2);
				infoView.ExternalProgress = progress;
			}

			firstUpdate = false;

			_updateInterface = false;
		}

        /// <summary>
        /// The share view fades at half the usual speed; all other controls use the default scale
        /// of 1.
        /// </summary>
        private void UpdateVisibility(bool isAnimated)
		{
		    UpdateTopbar(isAnimated);
            UpdateControlVisibility(searchButton, IsSearchButtonVisible, isAnimated);
            UpdateControlVisibility(calendarButton, IsCalendarButtonVisible, isAnimated);
            UpdateControlVisibility(textClock, IsTextClockVisible, isAnimated);
		    UpdateControlVisibility(speedControl, IsSpeedControlVisible, isAnimated);
		    UpdateControlVisibility(shareView, IsShareViewVisible, isAnimated, 0.5f);        
		}

        /// <summary>
        /// Slides the top bar by moving BorderMax.y between 0 and minus its height, at four heights
        /// per second; for a height of 88 the bar stays active until the border reaches exactly
        /// -88.
        /// </summary>
        private void UpdateTopbar(bool isAnimated)
        {
            if(_topBar == null)
                return;
            
            var designSizeY = _topBar.DesignSize.y;
            var speed = Time.deltaTime * 4 * designSizeY;
            
            var topbarBorder = IsTopBarVisible ? 0 : -designSizeY;

            if (isAnimated)
			    MathEx.go_to(ref _topBar.BorderMax.y, topbarBorder, speed);
            else
                _topBar.BorderMax.y = topbarBorder;

            _topBar.SetActive(_topBar.BorderMax.y != -designSizeY);
		}
        
	    /// <summary>
	    /// Alpha moves toward 1 or 0, or is set directly; the control is deactivated only once
	    /// alpha reaches 0, so it stays active while it fades out.
	    /// </summary>
	    private void UpdateControlVisibility(
            Control control, 
            bool isVisible, 
            bool isAnimated,
            float speedScale = 1)
        {
		    if(control == null)
                return;
		    
		    var targetAlpha = isVisible ? 1 : 0;
		    if (isAnimated)
		        MathEx.go_to(ref control.alpha, targetAlpha, InterfaceAnimationSpeed * speedScale);
		    else
		        control.alpha = targetAlpha;
		    
		    control.SetActive(control.alpha > 0);	        
        }
        
		private bool _shareViewEnabled;
		public bool SharingOpened;

        public ShareView ShareView { get { return shareView; } }
        
        /// <summary>
        /// The share view can be visible only while the top bar is, so opening any panel other than
        /// info also hides it.
        /// </summary>
        public bool IsShareViewVisible 
		{
			get
			{
				return IsTopBarVisible && _shareViewEnabled;
			}
		}

	    /// <summary>
	    /// The share view's target is on-screen (0) only when it is visible and the speed control
	    /// is fully opaque; otherwise it is off-screen, one design height down, so it waits for the
	    /// speed control to finish fading in.
	    /// </summary>
	    public float DesiredShareBorder
		{
			get
			{
				if(shareView == null)
					return 0;
				return IsShareViewVisible && speedControl.alpha == 1 ? 0 : -shareView.DesignSize.y;
			}
		}

	    /// <summary>
	    /// The search button shows only with the interface visible and no panel or info animation
	    /// running or open.
	    /// </summary>
	    private bool IsSearchButtonVisible { get { return IsInterfaceVisible && !panelManager.IsAnyOpened && !panelManager.IsAnyAnimating && !InfoState.IsAnimating; } }

        /// <summary>
        /// The top bar hides when any panel other than info is open or opening.
        /// </summary>
        private bool IsTopBarVisible { get { return IsInterfaceVisible && !(panelManager.IsAnyOpenExceptOne<InfoView>() || panelManager.IsAnyOpeningExceptOne<InfoView>()); } }

        /// <summary>
        /// With info open, the speed control hides during rating, and also unless the slider is
        /// closed, hidden or moving between those two states.
        /// </summary>
        private bool IsSpeedControlVisible 
        {
            get
            {
                if (!IsInterfaceVisible || !IsTopBarVisible)
                    return false;
                
			    var infoView = InfoView;
			    if (infoView != null && infoView.Opened)
			    {
			        if (infoView.IsRateOpened)
			            return false;

                    switch (infoView.SliderState)
                    {
                        case SliderState.CLOSED:
                        case SliderState.HIDDEN:
                        case SliderState.CLOSE2HIDE:
                        case SliderState.HIDE2CLOSE:
                            return true;
                        default:
                            return false;
                    }
                }
			    return true;
            }
        }

        /// <summary>
        /// The clock needs the speed control visible and hides while info facts are open.
        /// </summary>
        private bool IsTextClockVisible 
        {
            get
            {
                if (!IsInterfaceVisible || !IsSpeedControlVisible)
                    return false;
			    var infoView = InfoView;
			    if (infoView != null && infoView.Opened && infoView.IsFactsOpened)
			    {
			        return false;
			    }
                return true;
			}
		}
    
        /// <summary>
        /// The calendar button hides whenever info is open and otherwise follows the clock's
        /// visibility.
        /// </summary>
        private bool IsCalendarButtonVisible
        {
            get
            {
			    var infoView = InfoView;
			    if (infoView != null && infoView.Opened)
			    {
			        return false;
			    }
                return IsTextClockVisible;
			}
		}

        /// <summary>
        /// ZoomIn and ZoomOut set the follow stage delta to -1 and +1, which the sky viewer reads.
        /// </summary>
        public void ZoomIn()
        {
            SkyCore.skyViewer.followStageDelta = -1;
        }

        public void ZoomOut()
        {
            SkyCore.skyViewer.followStageDelta = +1;
        }

		/// <summary>
		/// Syncs the button, clears selection history only on a real mode change, forces a title
		/// refresh and saves; with immediately, the size progress snaps and caches are invalidated,
		/// otherwise Update animates the change.
		/// </summary>
		public void SetOrreryMode(bool isOrrery, bool immediately = false)
		{
			var updateInterface = _topBar.OrreryButton.GetOn() != isOrrery;
			if (updateInterface)
			{
				_topBar.OrreryButton.SetOn(isOrrery, updateInterface);
			}
			if (isOrrery != States.isOrreryMode)
			{
				SkyCore.selection.CleanHistory();
			}
			_updateInterface = true;
			States.isOrreryMode = isOrrery;
			States.Save();
			Objects.Instance.ResetGlobalMultiplier(States.isOrreryMode);
			if (immediately)
			{
				Objects.Instance.FakeSizeProgress = States.isOrreryMode ? 1 : 0;
				 SkyCore.skyViewer.InvalidateCaches();
			}
		}

		/// <summary>
		/// Every interface button shares this handler and is matched by reference; all branches
		/// play a click except the back button.
		/// </summary>
		void OnButtonClick(Button sender)
		{
			if (sender == _topBar.SaleButton) {
				Audio.PlayClick ();
				OpenLTO("TopBar");
			} else if (sender == _topBar.TitleButton) {
				Audio.PlayClick ();
				SkyCore.selection.SelectCurrent ();
			} else if (sender == _topBar.OrreryButton) {
				Audio.PlayClick ();
		        var newValue = _topBar.OrreryButton.GetOn();
                if (newValue != States.isOrreryMode)
                {
                    SetOrreryMode(newValue, false);
                }
			} else if (sender == searchButton) {
				Audio.PlayClick ();
				if (!panelManager.IsAnyOpened) {
					panelManager.Open<SearchView> ();
					FlurryAgent.Instance.logEvent ("Show Search");
				}
			} else if (sender == _topBar.BackButton) {
				SkyCore.selection.SelectPrevious ();
			} else if (sender == _topBar.MenuButton) {
				Audio.PlayClick ();
				panelManager.CloseAll ();
				FlurryAgent.Instance.logEvent ("Show Menu");
				// The menu and its parameter tables are created on the first open; the panel is
				// offset by its own width before opening.
				if (_menuView == null) {
					CreateMenu();
				}
				_menuView.BorderMax.x = -_menuView.DesignSize.x;
				panelManager.Open<NewMenuView> ();
			} else if(sender == _topBar.InfoButton) {
				Audio.PlayClick ();
				if (_topBar.InfoButton.GetOn ()) {
					OpenInfo ();
				} else {
					CloseInfo ();
				}
			} else if(sender == calendarButton) {
				Audio.PlayClick ();
				panelManager.CloseAll ();
				panelManager.Open<CalendarView> ();
			}
		}
		
		/// <summary>
		/// The title is reset from the selected object, which must not be null here.
		/// </summary>
		public void CloseInfo()
		{
			panelManager.Close<InfoView>();
			_topBar.Title.Text = SkyCore.selection.SelectedObject.ShortTitle; 
			IsInfo = false;
		}
		
		/// <summary>
		/// If a nag screen was shown, the info button is turned off and nothing opens; otherwise
		/// Prepare receives true as its first argument only on a fresh open, not when info is
		/// reopened after another panel closed.
		/// </summary>
		public void OpenInfo()
		{
			if (ShowNagScreenIfNeeded("Unknown"))
			{
                _topBar.InfoButton.SetOn(false);
				return;
			}
			
            var skyObject = SkyCore.selection.SelectedObject;
            panelManager.CloseAll();
            InfoView info = panelManager.GetPanel<InfoView>();
            info.Prepare(!IsInfo, true);
            IsInfo = true;
			panelManager.Open<InfoView>();
		}
			
        /// <summary>
        /// Ends the initial flight, opens search when nothing is open, and replaces any other open
        /// panel with search; an already open search is left as is.
        /// </summary>
        public void OpenSearch()
        {
            SkyCore.Instance.BreakInitialFlight();
            if (!panelManager.IsAnyOpened)
            {
                panelManager.Open<SearchView>();
            }
            else if(! panelManager.IsOpen<SearchView>())
            {
                panelManager.CloseAll();
                panelManager.Open<SearchView>();
            }
        }
		
		/// <summary>
		/// Errors from Twitter, Facebook and activity sharing queue an alert for the next Update;
		/// errors from other modes and all other results are ignored.
		/// </summary>
		private void HandleOnSharingFinished(Sharing.SharingMode mode, Sharing.SharingResult result)
		{
			if (result == Sharing.SharingResult.Error)
			{
				switch (mode)
				{
                    case Sharing.SharingMode.Twitter:
					case Sharing.SharingMode.Facebook:
					case Sharing.SharingMode.Activity:
						showAlertDelayed = () => alertManager.ShowAlertOk(
							Localization.Localize("MessageErrorTitle", "share"), 
							Localization.Localize("MessageErrorText", "share"),
							(who) => { });
						break;
				}
			}
		}

		/// <summary>
		/// Each load of the search view gets a new search provider, whose store item opens the
		/// offer screen when an offer is active and the store otherwise; a loaded calendar is
		/// activated and its time picker and Now items are hooked to the time handlers.
		/// </summary>
		private void HandlePanelLoaded(Panel panel)
		{
			var searchView = panel as SearchView;
			if (searchView != null)
			{
				_searchProvider = new SolarWalkSearchProvider();
				_searchProvider.SearchView = searchView;
				_searchProvider.ItemSelected += HandleItemSelected;
			    _searchProvider.StoreSelected += () =>
			    {
                    if (LimitedTimeOfferEngine.Instance.IsOfferActive)
                        OpenLTO("Search");
                    else
                        OpenStore("Search");
			    };
				searchView.SearchProvider = _searchProvider;
			}
            else if (panel is CalendarView)
			{
				panel.SetActive(true);
                var calendarView = panel as CalendarView;
                calendarView.Provider = CalendarProvider.Instance;

			    var timeView = calendarView.GetCalendarSubview<CalendarTimePickView>("TimePickView").TimePickView;
                timeView.JdSelected += HandleJDSelected;

			    calendarView.GetCalendarSubview<CalendarEventsCategoriesView>("EventsCategoriesView").NowSelected +=
			        HandleNowSelected;
			}
		}

        /// <summary>
        /// A Julian date outside the time manager's range shows an alert naming the selected
        /// object; either button then runs the action, and "ButtonOk" first selects the Sun; a date
        /// inside the range runs the action directly.
        /// </summary>
        private void TrySetTime(SetTimeAction setTimeAction)
		{
			var tm = TimeManager.Instance;
			if (setTimeAction.JD < tm.MinJD || setTimeAction.JD > tm.MaxJD)
			{
				string objectName = SkyCore.selection.SelectedObject.ShortTitle;
				alertManager.ShowAlert(
					Localization.Localize("TIME_UNAVAILABLE_MESSAGE_TITLE"),  
					Localization.Localize("TIME_UNAVAILABLE_MESSAGE_TEXT").Replace("%OBJECTNAME%", objectName),
					Localization.Localize("TIME_UNAVAILABLE_BUTTON1_TEXT"), 
					Localization.Localize("TIME_UNAVAILABLE_BUTTON2_TEXT").Replace("%OBJECTNAME%", objectName), 
					(result) => { 
						if (result == "ButtonOk")
						{
							SkyCore.selection.SelectedObject = Objects.sun;
						}
						setTimeAction.Action();
					}
				);
			}
			else
			{
				setTimeAction.Action();
			}
		}

		/// <summary>
		/// Sets now mode only after the current date passes the range check; completion, if given,
		/// runs after it.
		/// </summary>
		private void HandleNowSelected(Action completion = null)
		{
			TrySetTime(new SetTimeAction(TimeUtils.GetNowJD(), () =>
			{
				TimeManager.Instance.NowMode = true;
				if(completion != null) completion();
			}));
		}

		/// <summary>
		/// Sets the chosen Julian date after the range check, unless a nag screen was shown, in
		/// which case nothing changes and completion is not called.
		/// </summary>
		private void HandleJDSelected(double jd, Action completion)
		{
			if (ShowNagScreenIfNeeded("SetTime"))
			{
				return;
			}
			TrySetTime(new SetTimeAction(jd, () =>
			{
				TimeManager.Instance.JD = jd;
				if(completion != null) completion();
			}));
		}

		/// <summary>
		/// In orrery mode, items not enabled there are selected only after the delayed mode switch;
		/// the search panel closes at once in both cases.
		/// </summary>
		private void HandleItemSelected(SolarWalkSearchItem searchItem)
		{
			var skyObject = searchItem.optionalParam as SkyObject;

			if (States.isOrreryMode && !searchItem.IsEnabledInOrrery)
			{
				StartCoroutine(SelectObjectFromSearchDelayed(skyObject, searchItem.SelectTime));
			}
			else
			{
				SelectObjectFromSearch(skyObject, searchItem.SelectTime);
			}
			panelManager.Close<SearchView>();
		}
		
		/// <summary>
		/// Waits 0.35 seconds, leaves orrery mode immediately, waits another 0.1 second, and only
		/// then selects the object.
		/// </summary>
		private IEnumerator SelectObjectFromSearchDelayed(SkyObject skyObject, SelectTime selectTime)
		{
			yield return new WaitForSeconds(0.35f);
			
			SetOrreryMode(false, true);
			
			yield return new WaitForSeconds(0.1f);
			
			SelectObjectFromSearch(skyObject, selectTime);
		}
		
		private void SelectObjectFromSearch(SkyObject skyObject, SelectTime selectTime)
		{
			FlurryAgent.Instance.logEvent("Search - Select Object", new Dictionary<string, string> {
                { "ObjectType", skyObject.type + "" },
                { "ObjectName", skyObject.name }
            });
			SkyCore.selection.SelectObjectFromSearch (skyObject, selectTime);
		}

		#region Nag screen

	    private bool NeedNagScreen
	    {
	        get
	        {
	        return false; 
	        }
	    }

        /// <summary>
        /// Returns true when it opened the nag screen, and callers then abort their own action.
        /// </summary>
        private bool ShowNagScreenIfNeeded(string sender = "Unknown")
        {
            var needNagScreen = NeedNagScreen;
            if(needNagScreen)
                ShowNagScreen(sender);
            return needNagScreen;
        }

	    private void ShowNagScreen(string sender = "Unknown")
	    {
            panelManager.CloseAll();
            FlurryAgent.Instance.logEvent("Open Nag Screen", new Dictionary<string, string> {
                {"Sender",  sender}
            });
            panelManager.Open<NagScreen>();
		}
		
		#endregion

		#region Interstitials
		
		/// <summary>
		/// Ads are needed only when a base-access check is installed and it reports no access.
		/// </summary>
		private bool NeedAds
		{
			get { return Unlocker.BaseAccessEnabled != null && !Unlocker.BaseAccessEnabled(); }
		}

		private void ShowAdsIfNeeded(string sender = "Unknown")
		{
			var needAds = NeedAds;
			if (needAds)
				ShowAds(sender);
		}

		private void ShowAds(string sender = "Unknown")
		{
			FlurryAgent.Instance.logEvent("Try to show ads", new Dictionary<string, string> {
				{"Sender",  sender}
			});
			TryToShowInterstitial();
		}


		void OpenLTO(string sender)
		{
            _blockInfo = true;
			panelManager.CloseAll();
			FlurryAgent.Instance.logEvent("Open LTO Screen", new Dictionary<string, string> {
				{"Sender",  sender}
			});
			panelManager.Open<LTOScreen>();
		}

		bool AdSupported()
        {
			return true;
        }

		/// <summary>
		/// Builds the ad center with the saved average session length, 60 seconds when none is
		/// stored, then requests the first interstitial.
		/// </summary>
		public void CreateAdCenter()
        {
			if (!AdSupported())
				return;

			adInterstitialID = "YOUR_AD_UNIT_ID";
			float sessionLength = PlayerPrefs.GetFloat("MediumSession", 60);

			adCenter = new AdCenter(panelManager.GetComponent<AppIdentifier>().ApplicationIdentifier, "http://offers.example/ads", sessionLength);

			RequestInterstitial();
        }

		/// <summary>
		/// Keeps a running average that weights the old value five to one: with 60 stored and 120
		/// seconds since startup, (300 + 120) / 6 stores 70.
		/// </summary>
		public void SaveSessionLength()
        {
			float sessionLength = PlayerPrefs.GetFloat("MediumSession", 60);
			sessionLength = sessionLength * 5 + Time.realtimeSinceStartup;
            PlayerPrefs.SetFloat("MediumSession", sessionLength / 6);
        }

		private void UpdateAds()
        {
			RequestInterstitial();
        }
		
		#endregion

		/// <summary>
		/// One ad object is kept and reused; when an ad closes, the object is dropped and a fresh
		/// one requested, so another ad is loading for the next show.
		/// </summary>
		void RequestInterstitial()
        {
            if (!AdSupported())
                return;

            // Create an interstitial.
			if (interstitialAd == null)
			{
				interstitialAd = new InterstitialAd(adInterstitialID);
				// Register for ad events.
				interstitialAd.OnAdClosed += (object sender, EventArgs e) =>
				{
					interstitialAd = null;
					RequestInterstitial();
				};
			}

            // Create an empty ad request.
			AdRequest.Builder builder = new AdRequest.Builder();
			AdRequest request = builder.Build();

            // Load the interstitial with the request.
            interstitialAd.LoadAd(request);
        }

        /// <summary>
        /// The ad center's delay and ignore checks come first; a loaded ad is shown, while an ad
        /// that is not loaded is only logged and no new request is made here.
        /// </summary>
        public void TryToShowInterstitial()
        {
			if (!AdSupported ())
				return;

			if (adCenter.ShouldDelayAd ("Interstitial")) {
				FlurryAgent.Instance.logEvent("Ad - Interstitial - Delay");
				Debug.Log("Interstitial delay");
				return;
			}

			if (adCenter.ShouldIgnoreAd ("Interstitial")) {
				FlurryAgent.Instance.logEvent("Ad - Interstitial - Ignore");
				Debug.Log ("Interstitial ignore");
				return;
			}

			if (interstitialAd.IsLoaded())
			{
				FlurryAgent.Instance.logEvent("Ad - Interstitial - Show");
                Debug.Log("Interstitial show");
                interstitialAd.Show();
			} else {
				FlurryAgent.Instance.logEvent("Ad - Interstitial - Not loaded");
                Debug.Log("Interstitial not loaded");
            }
        }

        private SetTimeAction _setTimeAction;

        /// <summary>
        /// Pairs a target Julian date with the action that applies it, so TrySetTime can check the
        /// date before it runs the action.
        /// </summary>
        private class SetTimeAction
        {
            public SetTimeAction(double jd, Action action)
            {
                JD = jd;
                Action = action;
            }

            public double JD { get; private set; }
            public Action Action { get; private set; }
        }
		
		private InterstitialAd interstitialAd;
		private AdCenter adCenter;

		private string shortcutBroadcastCallType;

		private SolarWalkSearchProvider _searchProvider;

		private static InterfaceScript _instance;

		/// <summary>
		/// Finds the scene instance on first access and caches it; it returns null while none
		/// exists.
		/// </summary>
		public static InterfaceScript Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType(typeof(InterfaceScript)) as InterfaceScript;
				}
				return _instance;
			}
		}

		#region Share

		private UnityEngine.AndroidJavaObject fullscreenPlugin;

		private Sprite watermarkSprite;
		private SpriteText screenshootText;

		private void Share(string shareTypeString)
		{
			Share(StringToShareType(shareTypeString));
		}

        /// <summary>
        /// Starts a screenshot capture that, for the HUD camera, hides the interface and adds a
        /// watermark plus an optional signature, then removes them and restores it; each share case
        /// waits for the file through actionWithScreenshot; Twitter, Instagram, Other and Rate have
        /// no case and only capture.
        /// </summary>
        public void Share(ShareItemTypes type, string signatureMessage = null, string customMessage = null)
		{
			// password holds localized share text; the Facebook case sends it, and the Activity
			// case replaces it with the custom or formatted message.
			string password = Localization.Localize("FACEBOOK_NAME", "share");
			var screenshotPath = Path.Combine(Application.persistentDataPath, "screenshot.png");
			Sharing.screenshotCameras = ShareProvider.GetScreenshotCameras();
			Camera hudCamera = GameObject.Find("CameraManager/HudCamera").GetComponent<Camera>();
			
			// Runs per camera; the null check on watermarkSprite lets a capture create only one
			// watermark, and both watermark and signature go on the Watermark layer.
			Action<Camera> captured = (x) => 
			{
				
				if (x == hudCamera && watermarkSprite == null)
				{
                    alpha = 0;
                    Layout();
                    GameObject watermark = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Interface/Watermark"));
					watermarkSprite = watermark.GetComponent<Sprite>();
					watermarkSprite.Layout();
                    Debug.Log(watermarkSprite);
                    if (signatureMessage != null)
                    {
						GameObject signature = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Interface/ScreenshootName"));
                        screenshootText = signature.GetComponent<SpriteText>();
                        screenshootText.Text = signatureMessage;
                        screenshootText.Layout();
                        signature.SetLayerRecursively(LayerMask.NameToLayer("Watermark"));
                    }
					watermark.SetLayerRecursively (LayerMask.NameToLayer ("Watermark"));
				}
			};
			
			// Removes only what captured created for the HUD camera, including the signature when
			// a message was given, then restores full alpha and layout.
			Action<Camera> captureEnded = (x) => {
				if (x == hudCamera && watermarkSprite != null) 
				{
					Destroy(watermarkSprite.gameObject);
					watermarkSprite = null;
					
					if (signatureMessage != null)
					{
						Destroy(screenshootText.gameObject);
						screenshootText = null;
					}
                    
                    alpha = 1;
                    Layout();
				}
			};
			
			StartCoroutine(Sharing.CaptureScreenshot(captured, captureEnded, screenshotPath));

			switch (type)
			{
			case ShareItemTypes.Email:
				
				string marketUrl = "http://itunes.apple.com/app/idYOUR_APP_ID";
				string text, subject;
				
				subject = Localization.Localize("EmailSubject", "share");
				text = Localization.Localize("EmailBodyFirst", "share");
                text += "\n" + Localization.Localize("EmailBodySecond", "share");
				text += " <a href = \"" + marketUrl + "\">" + Localization.Localize("APODS_MAIL_STAR_WALK_IPAD", "share") + "</a>";
				text += " " + Localization.Localize("APODS_MAIL_AND", "share");

				FlurryAgent.Instance.logEvent("Share - Share via Email");

				StartCoroutine(Sharing.actionWithScreenshot(() => Sharing.Instance.ShareEmail(text, screenshotPath, subject, null), screenshotPath));
				break;
			case ShareItemTypes.Facebook:
				FlurryAgent.Instance.logEvent("Share - Share via Facebook");
				StartCoroutine(Sharing.actionWithScreenshot(() => Sharing.Instance.ShareFacebook(password, screenshotPath), screenshotPath));
				break;
			case ShareItemTypes.Gallery:
				FlurryAgent.Instance.logEvent("Share - Save to Gallery");
				StartCoroutine(Sharing.actionWithScreenshot(() => Sharing.Instance.SaveToGallery("title.png", "description", "StarWalk", screenshotPath), screenshotPath));
				break;
			case ShareItemTypes.Activity:
				FlurryAgent.Instance.logEvent("Share - Activity");
				password = customMessage != null ? customMessage : FormatSharingMessage(password);
				StartCoroutine(Sharing.actionWithScreenshot(() => Sharing.Instance.ShareActivity(password, Localization.Localize("EmailSubject", "share"), screenshotPath), screenshotPath));
				break;
			}
			Debug.Log("Share: " + type);
		}

		/// <summary>
		/// The incoming message is replaced by the localized share text, and the link is appended
		/// after a space only when it is not empty.
		/// </summary>
		private string FormatSharingMessage(string message)
		{
			message = Localization.Localize("SHARE_MESSAGE_SOLARWALK2", "share");
			var link = ShareProvider.GetSharingMessageLink();
			if (link.Length > 0)
				message += " " + ShareProvider.GetSharingMessageLink();
			return message;
		}

		/// <summary>
		/// Keys are lowercase and "mail" maps to Email; other, rate and any unknown text throw
		/// InvalidOperationException.
		/// </summary>
		private ShareItemTypes StringToShareType(string shareTypeString)
		{
            switch (shareTypeString)
            {
                case "mail": return ShareItemTypes.Email;
                case "twitter": return ShareItemTypes.Twitter;
                case "facebook": return ShareItemTypes.Facebook;
                case "instagram": return ShareItemTypes.Instagram;
                case "gallery": return ShareItemTypes.Gallery;
                case "activity": return ShareItemTypes.Activity;
            }
			throw new InvalidOperationException("Invalid share item type: " + shareTypeString);
		}
		
		#endregion

		/// <summary>
		/// Subscribes the URL, shortcut and both push handlers, then replays any shortcut stored by
		/// OnShortcutBroadcastCall before this point.
		/// </summary>
		private void InitExternalLaunch()
		{
			Debug.Log("InitExternalLaunch");
			OpenURLManager.Instance.OpenedByURL += OpenedByURL;
			Singleton<NotificationScript>.Instance.Shortcut += OnShortcutCall;
			Singleton<NotificationScript>.Instance.Receive += LocalPushAccepted;
			Singleton<NotificationScript>.Instance.Receive += RemotePushAccepted;
            CheckShortcutBroadcast();
		}

		/// <summary>
		/// All three values zero means no request and returns false; otherwise the object is
		/// searched by id in the list of its type, locked objects open the store after the initial
		/// flight, and the rest are selected, even when no object is found.
		/// </summary>
		private bool SelectObjectFromExternal(long typeID, long objectID, double jd, string source)
		{
			if (typeID == 0 && objectID == 0 && jd == 0)
				return false;

			var type = (SkyObjectType)(int)typeID;
			SkyObject skyObject = null;
			List<SkyObject> list = null;
			Objects.Instance.map.TryGetValue(type, out list);
			for (int i = 0; list != null && i < list.Count; i++)
			{
				SkyObject obj = list[i];
				if (obj.id == objectID)
				{
					Debug.Log("SelectObjectFromExternal.ObjectFound");
					skyObject = obj;
					break;
				}
			}

			FlurryAgent.Instance.logEvent ("Select Object via External " + (source ?? string.Empty), new Dictionary<string, string> {
				{ "ObjectType", typeID + "" },
				{ "ObjectID", objectID + "" },
				{ "ObjectName", skyObject == null ? "[No Name]" : skyObject.name },
				{ "JD", jd + "" }
			});

			// A missing object skips the lock check, and the coroutine then applies the time to
			// the current selection.
			if (skyObject != null && !CanSelectObjectFromExternal(skyObject))
			{
				Debug.Log("SelectObjectFromExternal.OpenStore");
				CallSyncOfAfterInitialFlight(() => OpenStore("External " + (source ?? string.Empty)));
			}
			else
			{
				StartCoroutine(SelectObjectCoroutine(skyObject, jd));
			}
			return true;
		}
		
		/// <summary>
		/// Leaves orrery mode first for objects not enabled there; a Julian date of 0 means now,
		/// for example jd 0 with a null object re-selects the current object at the current time.
		/// </summary>
		private IEnumerator SelectObjectCoroutine(SkyObject obj, double jd)
		{
			if (obj != null && States.isOrreryMode && !obj.IsEnabledInOrrery())
			{
				yield return new WaitForSeconds(0.35f);
				SetOrreryMode(false, true);
				yield return new WaitForSeconds(0.1f);
			}

			var st = (jd == 0 ?
				SelectTime.Now :
				SelectTime.Exact(jd));

			obj = obj ?? SkyCore.selection.SelectedObject;

			st.Select(obj);
			if (obj != null)
			{
				SkyCore.selection.SelectedObject = obj;
			}
		}

		/// <summary>
		/// Selection from outside is refused when either the object itself or the free-version
		/// manager reports it locked.
		/// </summary>
		private bool CanSelectObjectFromExternal(SkyObject skyObject)
		{
			return !(skyObject.IsLocked() || FreeManager.IsObjectLocked(skyObject));
		}
		
	    /// <summary>
	    /// Deferred until the initial flight ends; a matching event that is grayed out opens the
	    /// store and stops; otherwise the calendar opens if needed and shows the event, but only
	    /// when the panel is a CalendarGeneralView.
	    /// </summary>
	    private void OpenCalendar(string eventId)
	    {
	        Debug.Log("InterfaceScript.OpenCalendar: " + (eventId ?? "[no event ID]"));
	        CallSyncOfAfterInitialFlight(() =>
	        {
	            CalendarEvent calendarEvent = null;
	            if (eventId != null)
	            {
	                var events = CalendarProvider.Instance.GetEvents();
	                for (int i = 0; i < events.Count; i++)
	                {
	                    var evt = events[i];
	                    if (evt.EventID == eventId)
	                    {
	                        FlurryAgent.Instance.logEvent(string.Empty, new Dictionary<string, string>() {
	                            {"EventID", evt.EventID},
	                            {"EventName", evt.Name}
	                        });

	                        if (CalendarProvider.Instance.Formatter.IsGrayedOut(evt))
	                        {
	                            OpenStore("External Open Calendar");
	                            return;
	                        }

	                        calendarEvent = evt;
	                        break;
	                    }
	                }
				}

				Action updateUI =
					() =>
					{
						if (calendarEvent != null)
						{
							var calendarView = panelManager.GetPanel<CalendarView>() as CalendarGeneralView;
							if (calendarView != null)
							{
								calendarView.ShowEventInfo(calendarEvent);
							}
						}
					};

				if (!panelManager.IsOpen<CalendarView>())
				{
					panelManager.CloseAll();
					panelManager.Open<CalendarView>();
				}

				updateUI();
			});
        }

		/// <summary>
		/// Runs the action now, or once when InitialFlightChanged first reports false; the handler
		/// removes itself, so later changes do not repeat the action.
		/// </summary>
		private void CallSyncOfAfterInitialFlight(Action action)
		{
			if (SkyCore.Instance.InitialFlight)
			{
				Action<bool> handler = null;
				handler = (isInitial) => 
				{
					if (!isInitial)
					{
						SkyCore.Instance.InitialFlightChanged -= handler;
						action();
					}
				};
				SkyCore.Instance.InitialFlightChanged += handler;
			}
			else 
			{
				action();
			}
		}

		/// <summary>
		/// After the scheme and "://", group 2 is a letters-only command and group 4 is everything
		/// after the following slash; for example, command select with text typeID=1&amp;objectID=3
		/// goes to SelectByURL, and any parse error is caught and logged.
		/// </summary>
		private void OpenedByURL(string url)
		{
			NativeLog.Log("OpenedByURL: " + url);
			try
			{
				string schemes = schemesPattern;
				string fullRegex = string.Format("^({0})://([a-zA-Z]+)($|/([\\s\\S]*))", schemes);
				if (!Regex.IsMatch(url, fullRegex))
					return;

				var match = Regex.Match(url, fullRegex);
				if (match.Groups.Count < 5)
					return;

				var command = match.Groups[2].Value;
				var parameters = match.Groups[4].Value;
				switch (command)
				{
					case "select":
						SelectByURL(parameters);
						break;
					case "openCalendar":
						OpenCalendar(parameters);
						break;
					default:
						Debug.LogError("OpenedByURL: unknown command");
						break;
				}
				FlurryAgent.Instance.logEvent("Open External", new Dictionary<string, string> {
					{"from", "URL"}
                });
			}
			catch (Exception e)
			{
				Debug.LogError("OpenedByURL: can't parse url: " + e.Message);
			}
		}

		/// <summary>
		/// For typeID=2&amp;objectID=5&amp;jd=2451545.5, the type is 2, the object is 5 and the
		/// date is 2451545.5; without jd the date is 0 (now), and a text with only jd changes time
		/// for the current selection.
		/// </summary>
		private void SelectByURL(string parameters)
		{
			Debug.Log("SelectByURL: " + parameters);
			if (string.IsNullOrEmpty(parameters))
				return;

			long typeId = 0;
			long objectId = 0;
			double jd = 0;

			string regex = "^typeID=([\\d]+)&objectID=([\\d]+)($|&jd=([0-9]*(?:\\.[0-9]*)?)?)";
			Match match = Regex.Match(parameters, regex);
			if (match.Success)
			{
				typeId = Convert.ToInt64(match.Groups[1].Value);
				objectId = Convert.ToInt64(match.Groups[2].Value);
				string jdString = match.Groups[4].Value;
				// InvariantCulture makes the dot the decimal separator whatever the device locale
				// is.
				jd = string.IsNullOrEmpty(jdString) ? 0 : Convert.ToDouble(jdString, CultureInfo.InvariantCulture);
			}
			else
			{
				regex = "^jd=([0-9]*(?:\\.[0-9]*)?)?";
				match = Regex.Match(parameters, regex);
				if (match.Success)
				{
					string jdString = match.Groups[1].Value;
					jd = string.IsNullOrEmpty(jdString) ? 0 : Convert.ToDouble(jdString, CultureInfo.InvariantCulture);
				}
			}

			SelectObjectFromExternal(typeId, objectId, jd, "URL Scheme");
		}

		/// <summary>
		/// Opens the calendar only when the payload has a string under the calendar event key;
		/// other payloads are ignored.
		/// </summary>
		private void LocalPushAccepted(object script, NotificationEventArgs args)
		{
			var d = args.dict as Dictionary<string, object>;
			Debug.Log("LocalPushAccepted: " + args.Json + " " + d);
			if (d == null)
				return;

			try
			{
				var dict = args.dict as Dictionary<string, object>;
				object eventIDObj = null;
				if (dict != null && dict.TryGetValue(CalendarProvider.CalendarEventIDKey, out eventIDObj) && eventIDObj is string)
				{
					OpenCalendar(eventIDObj as string);				
				}
			}
			catch
			{
				Debug.Log("LocalPushAccepted: can't parse notification");
			}
		}

		/// <summary>
		/// Needs objectID and typeID together, or jd; the values must be boxed long and double
		/// exactly, since an unboxing cast of another type such as int throws InvalidCastException,
		/// which is caught and logged.
		/// </summary>
		private void RemotePushAccepted(object script, NotificationEventArgs args)
		{
			var d = args.dict as Dictionary<string, object>;
			Debug.Log("RemotePushAccepted: " + args.Json + " " + d);
			if (d == null)
				return;

			try
			{
				Debug.Log("OnPushAccepted: d != null");

				foreach (var key in d.Keys)
					Debug.Log("OnPushAccepted: Key = " + key + ", Value = " + d[key] + " of type " + d[key].GetType().FullName);

				if ((d.ContainsKey("objectID") && d.ContainsKey("typeID")) || d.ContainsKey("jd"))
				{
					long objectID = 0;
					long typeID = 0;
					double jd = 0;
					if (d.ContainsKey("objectID") && d.ContainsKey("typeID"))
					{
						Debug.Log("OnPushAccepted: has type and num");
						objectID = (long)d["objectID"];
						typeID = (long)d["typeID"];
					}

					if (d.ContainsKey("jd"))
					{
						Debug.Log("OnPushAccepted: has JD");
						jd = (double)d["jd"];
					}

					SelectObjectFromExternal(typeID, objectID, jd, "Push");
					FlurryAgent.Instance.logEvent("Open External", new Dictionary<string, string> {
						{"from", "Push"}
	                });
				}
			}
			catch
			{
				Debug.Log("OnPushAccepted.Can't parse push data");
			}
		}


		/// <summary>
		/// Stores a shortcut that arrives before InitExternalLaunch; CheckShortcutBroadcast runs it
		/// once and clears it.
		/// </summary>
		void OnShortcutBroadcastCall(string type)
		{
			shortcutBroadcastCallType = type;
		}
		
		void CheckShortcutBroadcast()
		{
			if (!String.IsNullOrEmpty(shortcutBroadcastCallType))
			{
				OnShortcutCall(shortcutBroadcastCallType);
				shortcutBroadcastCallType = null;
			}
		}
		
		/// <summary>
		/// The shortcut type must start with the app's bundle identifier; the suffix Search, Sun or
		/// Earth picks the action, and anything else is ignored.
		/// </summary>
		void OnShortcutCall(string type)
		{
			if (String.IsNullOrEmpty(type))
			{
				Debug.LogError("NotificationScript.OnShortcutCall: can't parse type");
				return;
			}

			NativeLog.Log("InterfaceScript.OnShortcutCall: " + type);

			if (!type.StartsWith(Application.bundleIdentifier))
				return;

			if (type.EndsWith("Search"))
			{
				ActionSearch();
			}
			else if (type.EndsWith("Sun"))
			{
				ActionSun();
			}
			else if (type.EndsWith("Earth"))
			{
				ActionEarth();
			}
		}
		
		void ActionSearch()
		{
            Debug.Log("Action-Search");
            Instance.OpenSearch();
		}

        void ActionSun()
        {
            Debug.Log("Action-Sun");
            SkyCore.Instance.SelectSun();
        }

        void ActionEarth()
        {
            Debug.Log("Action-Earth");
            SkyCore.Instance.SelectEarth();
        }

		/// <summary>
		/// Builds the parameter and action tables, then initializes the menu panel with this
		/// controller; the effect toggles look up the main camera on each call, so a missing camera
		/// or component makes the getter return false and the setter do nothing.
		/// </summary>
		private void CreateMenu()
		{
			FAQProvider.PrepareFAQ("SolarWalk2/v1/faq.json");

			_boolParameters = new Dictionary<string, MenuParameter<bool>>
			{
                {"VisualEffects", new MenuParameter<bool>(() => States.isVisualEffects, x => SetIsVisualEffects(x))},
				{"Sound", new MenuParameter<bool>(() => States.isSounds, x => SetIsSoundEnabled(x))},
				{"Music", new MenuParameter<bool>(() => States.isMusic, x => SetIsMusicEnabled(x))},
				{"PlanetSound", new MenuParameter<bool>(() => States.isPlanetSounds, x => SetIsPlanetSoundsEnabled(x))},
				{"Orbits", new MenuParameter<bool>(() => States.isOrbits, x => SetIsOrbitsEnabled(x))},
				{"ArtificialObjects", new MenuParameter<bool>(() => States.isArtificialObjects, x => SetIsArtificialObjectsEnabled(x))},
				{"Captions", new MenuParameter<bool>(() => States.isCaptions, x => SetIsCaptionsEnabled(x))},
				{"StarsSelectable", new MenuParameter<bool>(() => States.isStarsSelectable, x => SetIsStarsSelectable(x))},
				{"CalendarNotifications", new MenuParameter<bool>(() => States.isCalendarNotificationOn, x => SetIsCalendarNotificationOn(x))},
				{"HDR", new MenuParameter<bool>(() =>
				{
					var mainCameraObject = GameObject.Find("CameraManager/Main Camera");
					if (mainCameraObject == null)
						return false;
					var cameraComponent = mainCameraObject.GetComponent<Camera>();
					if (cameraComponent == null)
						return false;
					return cameraComponent.hdr;
				}, x =>
				{
					var mainCameraObject = GameObject.Find("CameraManager/Main Camera");
					if (mainCameraObject == null)
						return;
					var cameraComponent = mainCameraObject.GetComponent<Camera>();
					if (cameraComponent == null)
						return;
					cameraComponent.hdr = x;
				})},
				{"Bloom", new MenuParameter<bool>(() =>
				{
					var mainCameraObject = GameObject.Find("CameraManager/Main Camera");
					if (mainCameraObject == null)
						return false;
					var cameraComponent = mainCameraObject.GetComponent<Bloom>();
					if (cameraComponent == null)
						return false;
					return cameraComponent.enabled;
				}, x =>
				{
					var mainCameraObject = GameObject.Find("CameraManager/Main Camera");
					if (mainCameraObject == null)
						return;
					var cameraComponent = mainCameraObject.GetComponent<Bloom>();
					if (cameraComponent == null)
						return;
					cameraComponent.enabled = x;
				})},
				{"Tonemapping", new MenuParameter<bool>(() =>
				{
					var mainCameraObject = GameObject.Find("CameraManager/Main Camera");
					if (mainCameraObject == null)
						return false;
					var cameraComponent = mainCameraObject.GetComponent<Tonemapping>();
					if (cameraComponent == null)
						return false;
					return cameraComponent.enabled;
				}, x =>
				{
					var mainCameraObject = GameObject.Find("CameraManager/Main Camera");
					if (mainCameraObject == null)
						return;
					var cameraComponent = mainCameraObject.GetComponent<Tonemapping>();
					if (cameraComponent == null)
						return;
					cameraComponent.enabled = x;
				})},
				{"InterfaceBlur", new MenuParameter<bool>(() =>
				{
					var blurScreenObject = GameObject.Find("BlurScreen");
					if (blurScreenObject == null)
						return false;
					var blurScreenComponent = blurScreenObject.GetComponent<BlurScreen>();
					if (blurScreenComponent == null)
						return false;
					return blurScreenComponent.enabled;
				}, x =>
				{
					var blurScreenObject = GameObject.Find("BlurScreen");
					if (blurScreenObject == null)
						return;
					var blurScreenComponent = blurScreenObject.GetComponent<BlurScreen>();
					if (blurScreenComponent == null)
						return;
					blurScreenComponent.enabled = x;
				})},
			};

			// Each string parameter shows one of two labels; any value other than "Fahrenheit" or
			// "Imperial" sets the flag to false.
			_stringParameters = new Dictionary<string, MenuParameter<string>>
			{
				{"Fahrenheit", new MenuParameter<string>(() => States.isFahrenheit ? "Fahrenheit" : "Centigrade", 
					x => SetIsFahrenheit(x == "Fahrenheit"))},
				{"Imperial", new MenuParameter<string>(() => States.isImperial ? "Imperial" : "Metric", 
					x => SetIsImperial(x == "Imperial"))}
			};

			// OpenItem and ScrollToRow rebuild the menu if it is missing; ScrollToRow and
			// RateWithValue parse the parameter with Convert.ToInt32, which throws on text that is
			// not a number.
			_menuActions = new Dictionary<string, Action<string>>
			{
				{"OpenItem", (x) => 
				{
					if (_menuView == null)
						CreateMenu();
					_menuView.OpenItem(x);
				}},
				{"OpenUrl", (x) => OpenUrl(x)},
				{"OpenMarket", (x) => Market.OpenMarket(x)},
				{"Share", (_) => ShowShareView()},
				{"OpenStore", (_) => OpenStore("Menu")},
				{"Rate", (_) => Market.OpenMarket(Versions.BundleId, false)},
				{"SendFeedback", (_) => SendFeedback()},
				{"OpenTutorial", (_) => OpenTutorial()},
				{"OpenNag", (_) => OpenLTO("Menu")},
				{"ScrollToRow", (x) =>
				{
					if (_menuView == null)
						CreateMenu();
					_menuView.ScrollToRow(Convert.ToInt32(x));
				}},
				{"RateWithValue", (x) =>
				{
					var rating = Convert.ToInt32(x);
					alertManager.RateResultWithValue(rating, false);
				 }},
			};

			_menuView = panelManager.GetPanel<NewMenuView>();
			_menuView.Init(this, MenuBuilder.Instance, MenuPath);
		}
		
		/// <summary>
		/// The stored flag stays false on devices without HDR support, even when the user turns it
		/// on, and the effects manager is then updated to match.
		/// </summary>
		private void SetIsVisualEffects(bool value)
		{
		    FlurryAgent.Instance.logEvent("Settings - Change Visual Effects Enabled", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isVisualEffects = value && FeatureAvailability.SupportHDRVisualEffects;
            CamerasEffectsManager.Instance.UpdateVisualEffectSupport();
		}

		private void SetIsFahrenheit(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Fahrenheit Enabled", new Dictionary<string, string> {
				{"Value", value.ToString()}
			});
			States.isFahrenheit = value;
		}

		private void SetIsImperial(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Imperial Enabled", new Dictionary<string, string> {
				{"Value", value.ToString()}
			});
			States.isImperial = value;
		}

        private void SetIsSoundEnabled(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Sound Enabled", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isSounds = value;
		}

		private void SetIsMusicEnabled(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Music Enabled", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isMusic = value;
		}
		
		private void SetIsPlanetSoundsEnabled(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Planet Sounds Enabled", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isPlanetSounds = value;
		}
		
		public void SetIsOrbitsEnabled(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Orbits Enabled", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isOrbits = value;
		}

		public void SetIsArtificialObjectsEnabled(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Artificial Objects Enabled", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isArtificialObjects = value;
		}
		
		public void SetIsCaptionsEnabled(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Captions Enabled", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isCaptions = value;
		}

		public void SetIsStarsSelectable(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Stars Selectable", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isStarsSelectable = value;
		}
		
		public void SetIsCalendarNotificationOn(bool value)
		{
			FlurryAgent.Instance.logEvent("Settings - Change Calendar Notofications", new Dictionary<string, string> {
                {"Value", value.ToString()}
            });
            States.isCalendarNotificationOn = value;
			// forced: true reschedules the notifications at once to match the new setting.
			CalendarProvider.Instance.UpdateCalendarNotifications(States.isCalendarNotificationOn, forced: true);
		}

		/// <summary>
		/// Opens an email with the device description as its body and "Support" as the subject.
		/// </summary>
		private void SendFeedback()
		{
			FlurryAgent.Instance.logEvent("Help - Support Mail");
			Sharing.Instance.ShareEmail(Device.GetDeviceDescription(), null, "Support", "support@app.example");
		}
    }
}
