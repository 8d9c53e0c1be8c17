/*
 * Runs the full-screen tutorial panel. On each opening it builds the slide list, sizes the page
 * dots, hooks up the slide view and skip button, and tracks which slides were viewed. When every
 * slide has been seen, the skip button switches to "close", and closing logs an analytics event
 * saying whether the tutorial was finished or skipped. All child controls get a forced scale based
 * on screen size, which is applied again after opening and after each slide change.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Text = Evrerel.Interface.SpriteText;

public class TutorialView : Panel
{
    private Button skipButton;
    private Text skipButtonTitle;
    private TutorialSlideView slideView;
    private PageIndicator pageIndicator;
    private FadeClippingPanel clipPanel;

    private List<bool> viewedSlides;
    private bool hasSeenAll;

    private float _appearanceProgress;

    private float tutorialPixelScale = 2f;

    public TutorialView()
    {
    }

    public override void Awake()
    {
        base.Awake();
        skipButton = transform.Find("PageIndicator/SkipButton").GetComponent<Button>();
        skipButtonTitle = skipButton.transform.Find("Title").GetComponent<Text>();

        slideView = transform.Find("SlideView").GetComponent<TutorialSlideView>();
        clipPanel = transform.Find("SlideViewClippingPanel").GetComponent<FadeClippingPanel>();
        pageIndicator = transform.Find("PageIndicator").GetComponent<PageIndicator>();

        // Integer division sets the scale by whole 320-pixel steps of the shorter screen side, so
        // 1080 x 1920 gives 3.
        tutorialPixelScale = Mathf.Floor(Mathf.Min(Screen.width, Screen.height) / 320);
    }

    void Start()
    {
        forcedScale = tutorialPixelScale;
        foreach (var c in GetComponentsInChildren<Control>())
        {
            c.forcedScale = tutorialPixelScale;
        }
        Layout();
    }

    void FillSlideData()
    {
        List<TutorialSlideInfo> slideInfo = new List<TutorialSlideInfo>();
        viewedSlides = new List<bool>();

        int slidesNumber = 9;
        // Index 4 is skipped, so 8 slides use tags numbered 1-4 and 6-9, each with one text line
        // and an image. viewedSlides gets one flag per slide.
        for (int i = 0; i < slidesNumber; ++i)
        {
            if (i == 4) // skipping the fifth slide
                i++;
            TutorialSlideInfo info = new TutorialSlideInfo();
            info.mainTextStringTags = new string[1];
            info.mainTextStringTags[0] = string.Format("tutorial_slide_{0}_string_1", i + 1);
            info.titleStringTag = string.Format("tutorial_slide_{0}_title", i + 1);
            info.imagePath = string.Format("Textures/Interface/Tutorial/tutorial_slide_{0}", i + 1);
            slideInfo.Add(info);

            viewedSlides.Add(false);
        }
        
        slideView.slideData = slideInfo.ToArray();
    }

    bool HasSeenAll {
        get {
            return hasSeenAll;
        }
        set {
            // Button text and size are refreshed only when the value changes.
            if (value != hasSeenAll) {
                hasSeenAll = value;
                UpdateButton();
            }
        }
    }

    private void OnSlideOpened(int index)
    {
        viewedSlides[index] = true;
        pageIndicator.curPage = index;
        bool hasSeenAll = true;
        for (int i = 0; i < viewedSlides.Count; ++i)
        {
            if (!viewedSlides[i])
            {
                hasSeenAll = false;
            }
        }
        HasSeenAll = hasSeenAll;

        // The true argument includes inactive children, so they get the scale as well.
        foreach (var c in GetComponentsInChildren<Control>(true))
        {
            c.forcedScale = tutorialPixelScale;
        }
    }

    private void OnSkipButton(Button who)
    {
        Audio.PlayClick();
        CloseTutorial();
    }

    private void CloseTutorial()
    {
        if (HasSeenAll) {
            FlurryAgent.Instance.logEvent("Tutorial - Close");
        } else {
            FlurryAgent.Instance.logEvent("Tutorial - Skip");
        }
        Close();
    }

    void UpdateButton()
    {
        if (skipButtonTitle != null)
        {
            if (HasSeenAll) {
                skipButtonTitle.Text = Localization.Localize("close");
            } else {
                skipButtonTitle.Text = Localization.Localize("Skip");
            }
            skipButtonTitle.DesignSize.x = EvenSize(skipButtonTitle.GetTextWidth(skipButtonTitle.Text));
        }

        if (skipButton != null)
        {
            skipButton.DesignSize = skipButton.sufficientSize();
        }
    }

    public override void OnLayout()
    {
        if (clipPanel != null)
        {
            var panelSize = size;
            // Side fades span the margin beside the slide view, capped at one slide width: a panel
            // of 1000 and a slide of 400 give min(300, 400) = 300. The clip panel is at most three
            // slide widths wide.
            var sidesFade = Mathf.Min((panelSize.x - slideView.size().x) / 2, slideView.size().x);
            clipPanel.leftFade = sidesFade;
            clipPanel.rightFade = sidesFade;

            clipPanel.DesignSize.x = Mathf.Min(size.x, 3 * slideView.size.x);
        }

        if (pageIndicator != null)
        {
            var panelSize = size;
            if (panelSize.x > panelSize.y) {
                pageIndicator.BorderMin.y = 0;
            } else if (skipButton != null) {
                // In portrait the dots are raised by the skip button's height minus half their own
                // height; in landscape their border is 0.
                pageIndicator.BorderMin.y = (skipButton.size().y - pageIndicator.DesignSize.y / 2);
            }
        }
    }

    public override void WillOpen()
    {
        base.WillOpen();
        skipButtonTitle.Text = Localization.Localize("Skip");

        // Handlers are wired and slide data is filled before Init, because Init reports slide 0
        // through OnSlideOpened, which writes into viewedSlides and marks that slide as seen.
        skipButton.OnButtonClick = OnSkipButton;
        slideView.OnSlideOpen = OnSlideOpened;

        FillSlideData();

        pageIndicator.pageCount = viewedSlides.Count;

        slideView.Init();
        UpdateButton();

        foreach (var c in GetComponentsInChildren<Control>())
        {
            c.forcedScale = tutorialPixelScale;
        }
    }

    public override void DidOpen()
    {
        base.DidOpen();

        HardwareInputManager.BackPressed += CloseTutorial;
    }

    public override void DidClose()
    {
        skipButton.OnButtonClick = null;
        slideView.OnSlideOpen = null;

        // Destroys the inactive dots and the slide item so the next opening rebuilds them from
        // fresh data. The back-button handler added in DidOpen is removed here.
        pageIndicator.pageCount = 0;
        slideView.Clean();

        HardwareInputManager.BackPressed -= CloseTutorial;

        base.DidClose();
    }

    public override bool NeedRedraw(float animationState)
    {
        return true;
    }

    public override void UpdateAppearanceProgress(float animationState)
    {
        // previousAppearance is always 0 here, so the panel lays out again against its parent on
        // every call with a nonzero alpha.
        float previousAppearance = 0;
        alpha = animationState;
        _appearanceProgress = animationState;

        if (previousAppearance == 0 && alpha != 0)
            Layout(transform.parent.GetComponent<Control>());
    }
}
