/*
 * Shows one item at a time, which the user drags or swipes along one axis before it animates to
 * the neighbouring item or back. Touch callbacks move scrollPosition and set the DRAG or SWIPE
 * state. OnEnd picks a target and enters SLIDE, and each OnLayout then steps the animation and
 * shifts the item by scrollPosition through its borders. Subclasses supply ItemCount and
 * UpdateItem, which fills the single item for an index, and OnSlideOpen reports each slide that
 * becomes current.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

public class SlideView  : Control {

    protected enum state {
        NORMAL,
        DRAG,
        SWIPE,
        SLIDE,
    };

    protected state currentState = state.NORMAL;
    protected float slideAnimation;
    protected float slideAnimationTarget = 0.3f;
    protected float distanceToSlide;

    protected Control item;
    protected Control nextItem;

    public ClippingPanel clippingPanel;

    /// <summary>
    /// Axis index used for deltas and borders. A value of 1 uses the item's height, any other value
    /// uses its width, and 0 also flips the drag direction.
    /// </summary>
    public int Dimension;

    protected int currentSlide;
    public int CurrentSlide {
        get {
            return currentSlide;
        }

        // Jumps to a slide with no animation. targetSlide is synced, any running slide is stopped,
        // and OnSlideOpen is not raised.
        set {
            if (currentSlide != value) {
                currentSlide = value;
                targetSlide = currentSlide;
                UpdateItem(currentSlide);
                StopSlideAnimation();
            }
        }
    }

    public Action<int> OnSlideOpen;
    protected int targetSlide;

    protected float scrollPosition;
    protected float slideStartPosition;

    public virtual void Update()
    {
    }

    protected float ItemSize {
        get
        {
            if (item == null) {
                return 0;
            } else if (Dimension == 1) {
                var size = item.size();
                return size.y;
            } else {
                return item.size().x;
            }
        }
    }

    protected virtual int ItemCount {
        get
        {
            return 0;
        }
    }

    public override void OnClick(Vector2 pos)
    {
    }

    public override void OnEnd()
    {
        StartSlideAnimation();
    }

    public override void OnMove(Vector2 pos, Vector2 deltaPos)
    {
        StopSlideAnimation();
        currentState = state.DRAG;
        float step = deltaPos[Dimension] / PixelScale;

        // Beyond the first or last slide the drag moves at half speed, which gives resistance at
        // the ends.
        if (scrollPosition < 0 && currentSlide == 0 || scrollPosition > 0 && currentSlide == ItemCount - 1) {
            step *= 0.5f;
        }
            
        if (Dimension == 0) {
            step *= -1;            
        }

        scrollPosition += step;
        // The offset is clamped to one item size in either direction.
        scrollPosition = Mathf.Clamp(scrollPosition, -ItemSize, ItemSize);
        slideStartPosition = scrollPosition;     
    }

    public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
    {
        float step = deltaPos[Dimension] / PixelScale;
        if (step == 0) {
            return;
        }
        StopSlideAnimation();
        currentState = state.SWIPE;

        if (scrollPosition < 0 && currentSlide == 0 || scrollPosition > 0 && currentSlide == ItemCount - 1) {
            step *= 0.5f;
        }

        if (Dimension == 0) {
            step *= -1;
        }

        scrollPosition += step;
        scrollPosition = Mathf.Clamp(scrollPosition, -ItemSize, ItemSize);
        slideStartPosition = scrollPosition;
    }

    public override void OnLayout()
    {
        if (clippingPanel == null) {
            var go = new GameObject("ClippingPanel");
            go.transform.parent = gameObject.transform;
            clippingPanel = go.AddComponent<ClippingPanel>();
            clippingPanel.Anchor = new[] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
        }

        gameObject.layer = LayerMask.NameToLayer(clippingPanel.layerName);

        if (currentState == state.SLIDE) {
            PlaySlideAnimation();
        }

        if (item == null && ItemCount > 0) {
            UpdateItem(0);
        }

        if (item != null) {
            item.transform.parent = gameObject.transform;
            Utils.SetLayerRecursively(item.gameObject, LayerMask.NameToLayer(clippingPanel.layerName));
            item.gameObject.SetActive(true);

            if (Dimension == 1) {
                // Both borders get the same offset with opposite signs, so the item moves with
                // scrollPosition. The vertical axis swaps which border gets which sign.
                item.BorderMax[Dimension] = WholePixel(-scrollPosition);
                item.BorderMin[Dimension] = -WholePixel(-scrollPosition);
            } else {
                item.BorderMin[Dimension] = WholePixel(-scrollPosition);
                item.BorderMax[Dimension] = -WholePixel(-scrollPosition);
            }
        }
    }

    protected void StartSlideAnimation()
    {
        float currentPosition = 0;
        // A drag must pass half an item to change slide, while a swipe in either direction is
        // enough. With ItemSize 300, a drag ending at -160 targets the previous slide with
        // distanceToSlide -140, while one ending at -100 springs back by +100. At the first or
        // last slide currentPosition stays 0, so the item springs back.
        if (scrollPosition < -ItemSize / 2 && currentState == state.DRAG || scrollPosition < 0 && currentState == state.SWIPE) {
            if (currentSlide == 0) {
                currentPosition = 0;
                targetSlide = currentSlide;
            } else {
                currentPosition = -ItemSize;
                targetSlide = currentSlide - 1;
            }
        }
        else if (scrollPosition > ItemSize / 2 && currentState == state.DRAG || scrollPosition > 0 && currentState == state.SWIPE) {
            if (currentSlide == ItemCount - 1) {
                // Don't change
            } else {
                currentPosition = ItemSize;
                targetSlide = currentSlide + 1;
            }
        }
        else {
            currentPosition = 0;
            targetSlide = currentSlide;
        }

        distanceToSlide = currentPosition - scrollPosition;
        slideStartPosition = scrollPosition;
        slideAnimation = 0;
        currentState = state.SLIDE;
    }

    protected void PlaySlideAnimation()
    {
        // The step passed to go_to is divided by the fraction of an item still to travel.
        // scrollPosition is interpolated linearly from slideStartPosition by slideAnimation /
        // slideAnimationTarget. The new slide is committed, refilled and reported through
        // OnSlideOpen only once the target is reached, and only if it differs from currentSlide.
        MathEx.go_to(ref slideAnimation, slideAnimationTarget, 0.5f * Time.deltaTime / Mathf.Abs(distanceToSlide / ItemSize));
        scrollPosition = slideStartPosition + distanceToSlide * slideAnimation / slideAnimationTarget;
        if (slideAnimation == slideAnimationTarget) {
            if (currentSlide < targetSlide) {
                currentSlide = targetSlide;
                UpdateItem(currentSlide);
                if (OnSlideOpen != null) {
                    OnSlideOpen(currentSlide);
                }
            }
            if (currentSlide > targetSlide) {
                currentSlide = targetSlide;
                UpdateItem(currentSlide);
                if (OnSlideOpen != null) {
                    OnSlideOpen(currentSlide);
                }
            }
            
            scrollPosition = 0;
            distanceToSlide = 0;
            currentState = state.NORMAL;
        }
    }

    protected void StopSlideAnimation()
    {
        distanceToSlide = 0;
        slideAnimation = slideAnimationTarget;
        currentState = state.NORMAL;
    }

    public void Init()
    {
        // Resets to the first slide and reports slide 0 through OnSlideOpen even when there are no
        // items.
        currentSlide = 0;

        if (ItemCount > 0) {
            UpdateItem(0);
        }

        if (OnSlideOpen != null) {
            OnSlideOpen(currentSlide);
        }
    }

    public void Clean()
    {
        // Once item is null, the next OnLayout asks UpdateItem for slide 0 again if there are
        // items.
        if (item != null) {
            Destroy(item.gameObject);
            item = null;
        }
    }

    protected virtual void UpdateItem(int index)
    {

    }
}
