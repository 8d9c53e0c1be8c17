/*
 * Fades the edges of a scroll view and shows arrow buttons while content lies beyond either end.
 * Each Update reads the ScrollView's displacement and sizes, then eases a start value and an end
 * value toward 0 or 1. These values set the fade depth of the clipping panel's edges on the scroll
 * axis and the arrows' alpha. An arrow click scrolls to the matching end. All four buttons must be
 * assigned; the arrow sprites are optional.
 */
using Evrerel.Engine;
using Evrerel.Interface;
using UnityEngine;
using Evrerel.MathLib;

public class PanelMenuFade : MonoBehaviour
{
    public float MAX_BORDER_VALUE = 50.0f;
    public FadeClippingPanel clippingPanel;
    public ScrollView scrollView;
    public float animationSpeed = 10;
    public float begLimit = 26f;
    public float endLimit = 26f;

    public float begTarget;
    public float endTarget;
    public float begValue;
    public float endValue;
    public float displacement;

    public SpriteBase arrowLeft;
    public SpriteBase arrowRight;
    public SpriteBase arrowTop;
    public SpriteBase arrowBottom;

    public Button btnLeft;
    public Button btnRight;
    public Button btnTop;
    public Button btnBottom;

    void Start()
    {
        btnLeft.OnButtonClick += OnArrowClick;
        btnRight.OnButtonClick += OnArrowClick;
        btnTop.OnButtonClick += OnArrowClick;
        btnBottom.OnButtonClick += OnArrowClick;
    }

    void Update()
    {
        displacement = scrollView.Displacement;

        // Example: with Size 300, ContentSize 1000 and displacement -100, -100+26 is below 0 and
        // 1000-100-300 = 600 exceeds 26, so both ends show.
        if (displacement + begLimit < 0) begTarget = 1.0f;
        else begTarget = 0.0f;
        
        if ((scrollView.ContentSize + displacement) - scrollView.Size > endLimit) endTarget = 1.0f;
        else endTarget = 0.0f;

        MathEx.go_to(ref begValue, begTarget, Time.deltaTime * animationSpeed);
        MathEx.go_to(ref endValue, endTarget, Time.deltaTime * animationSpeed);

		// Only the edges on the scroll axis fade: top and bottom for Dimension 1, left and right
		// for 0.
		clippingPanel.topFade = scrollView.Dimension != 1 ? 0.0f : MAX_BORDER_VALUE * begValue;
		clippingPanel.bottomFade = scrollView.Dimension != 1 ? 0.0f : MAX_BORDER_VALUE * endValue;
		clippingPanel.leftFade = scrollView.Dimension != 0 ? 0.0f : MAX_BORDER_VALUE * begValue;
		clippingPanel.rightFade = scrollView.Dimension != 0 ? 0.0f : MAX_BORDER_VALUE * endValue;

        if (arrowLeft != null) arrowLeft.color.a = begValue;
        if (arrowRight != null) arrowRight.color.a = endValue;
        if (arrowTop != null) arrowTop.color.a = begValue;
        if (arrowBottom != null) arrowBottom.color.a = endValue;
        
        // Buttons follow the targets rather than the eased values, so they switch at once.
        btnLeft.SetActive(begTarget == 1.0f);
        btnRight.SetActive(endTarget == 1.0f);
        btnTop.SetActive(begTarget == 1.0f);
        btnBottom.SetActive(endTarget == 1.0f);
    }

    void OnArrowClick(Button who)
    {
        Debug.Log("Arrow " + who.name + " pressed");
        scrollView.ScrollToPos(
            (who == btnLeft || who == btnTop) ? 0 : scrollView.ContentSize,
            true
        );
    }
}
