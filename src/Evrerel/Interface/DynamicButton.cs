/*
 * A button whose caption swaps with a fade: setting new text fades the caption out, and once it is
 * invisible the text is replaced, the button width animates toward the new text width, and the
 * caption fades back in. Once everything is fully shown, a background pulse fires after a pause,
 * and a shader center value scrolls across the caption every frame. Update drives all of this,
 * while the CaptionText, WidthLimit, SetAlpha and Blink members only set targets or timers that
 * Update then acts on.
 */
using Evrerel.MathLib;

using HorizontalAlignment = Evrerel.Interface.Control.horizontal_align;
using DesignScale = Evrerel.Interface.UserInterfaceManager.DesignScale;
using Res = Evrerel.SolarWalk.SolarWalkResources;
using Evrerel.SolarWalk;

using UnityEngine;
using Evrerel.Interface;
namespace Evrerel.Interface {
    public class DynamicButton : Button {
        private const float maxBlinkTime = 1f;
        private const float growBlinkTime = 0.5f;
        public SpriteText Caption;
        public Sprite9 BlinkBackground;
        public float interfaceAnimationSpeed = 1f;
        
        private float currentCenter = 0f;
        private bool captionMaterialSet = false;

        private float targetAlpha;
        private float targetAlphaCaption = 1f;
        private float targetWidth;

        private float captionLength;

        private float blinkTimer;
        private float blinkTimePause = 1f;

        public bool blinkEnabled = true;
        
        private string captionString;

        private float _widthLimit;
        private bool _widthLimitUpdated;

        private bool captionReady = false;
        private float blinkTime;

        private void Start(){

        }

        private void Update(){
            
            // While the button is invisible, or after WidthLimit changes, the new caption is
            // applied and the width is snapped with no animation. This only happens for a
            // non-empty caption, so the width-limit flag stays set until one exists.
            if (alpha == 0f || _widthLimitUpdated) {
                if (!string.IsNullOrEmpty(captionString)) {
                    UpdateCaptionText();
                    DesignSize.x = targetWidth;
                    _widthLimitUpdated = false;
                }
            }
            
            // Text is swapped only after the fade-out started by CaptionText reaches zero. Until
            // then the width is stepped by 10 times the larger of the gap and 5, per second: for a
            // 100-unit gap at 60 fps that is about 16.7 per frame. When the width arrives, the
            // caption fades back in.
            if (Caption.Text != captionString) {
                if (Caption.alpha == 0) {
                    UpdateCaptionText();
                }
            } else if (MathEx.go_to(ref DesignSize.x, targetWidth, 10f * Mathf.Max(Mathf.Abs(targetWidth - DesignSize.x), 5f) *Time.deltaTime)) { // width
                targetAlphaCaption = 1f;
            }

            
            bool captionFaded = MathEx.go_to(ref Caption.alpha, targetAlphaCaption, Time.deltaTime * interfaceAnimationSpeed);
            MathEx.go_to(ref alpha, targetAlpha, Time.deltaTime * interfaceAnimationSpeed);

            if (!captionMaterialSet) {
                Caption.TextMaterial = Resources.Load ("Materials/TextExperiment") as Material;
                Caption.TextMaterial.SetFloat ("_Width", 20f * Caption.PixelScale);
                captionMaterialSet = true;
            }
            
            // Blinking needs the caption and button fully shown and a BlinkBackground. Each time
            // this becomes true, captionReady rearms the timer to the pause of 1 second.
            if (captionFaded && targetAlphaCaption == 1f && alpha == 1f && BlinkBackground != null) {
                if (!captionReady) {
                    blinkTimer = blinkTimePause;
                    captionReady = true;
                }

                // The timer fires only on the frame it crosses zero, when it is in (0, deltaTime].
                // After that it goes negative and never fires again until the timer is rearmed.
                if (blinkTimer > 0f && blinkTimer <= Time.deltaTime) {
                    Blink ();
                }
                blinkTimer -= Time.deltaTime;
                // blinkTime falls from 1 to 0 at 2 per second. Above 0.5 the alpha rises as (1 -
                // t) / 0.5, and below it falls as t / 0.5, so both t = 0.75 and t = 0.25 give an
                // alpha of 0.5.
                if (!MathEx.go_to (ref blinkTime, 0f, Time.deltaTime * 2f)) {
                    if (blinkTime > growBlinkTime) {
                    BlinkBackground.alpha = (maxBlinkTime - blinkTime) / growBlinkTime;
                    } else {
                        BlinkBackground.alpha = blinkTime / growBlinkTime;
                    }
                }
            } else {
                captionReady = false;
            }
            // With a 1920 px longer side, the center advances 480 px/s and is taken through
            // CircleRemainder with 1920. A 400 px caption is offset by (1920 - 400) / 2 = 760.
            float centerSpeed = Mathf.Max(Screen.width, Screen.height)/4;
            float captionLineLength = Mathf.Max(Screen.width, Screen.height);
            
            if (captionLength != 0 && Caption.alpha != 0){
                currentCenter += Time.deltaTime * centerSpeed;
                currentCenter = MathEx.CircleRemainder(currentCenter, captionLineLength);
                Caption.TextMaterial.SetFloat("_Center", currentCenter - (captionLineLength - captionLength) / 2f);
            } else{
                // Resetting here restarts the scroll from zero the next time the caption shows.
                currentCenter = 0f;
            }
        }
        
        
        /// <summary>
        /// Passing immediately skips the fade that Update would otherwise run toward the target.
        /// </summary>
        public void SetAlpha(float alphaValue, bool immediately){
            targetAlpha = alphaValue;
            if (immediately) {
                alpha = alphaValue;
            }
        }

        public string CaptionText {
            set {
                // Setting the same text again triggers no fade. The text itself is swapped later
                // in Update.
                if (captionString != value){
                    captionString = value;
                    targetAlphaCaption = 0f;
                }
            }
        }

        public float TargetAlpha {
            get {
                return targetAlpha;
            }
        }

        public float WidthLimit {
            set {
                // Flags Update to re-measure and snap the width on its next frame.
                if (_widthLimit != value) {
                    _widthLimit = value;
                    _widthLimitUpdated = true;
                }
            }
        }
        
        public void Blink() {
            // Restarts the pulse even if one is already running.
            if (blinkEnabled) {
                blinkTime = maxBlinkTime;
            }
        }

        public void UpdateColorTags(string textColorTag, string normalColorTag, string pressedColorTag) {
            normal.GetComponent<Colored>().colorTag = normalColorTag;
            pressed.GetComponent<Colored>().colorTag = pressedColorTag;
            Caption.colorTag = textColorTag;
        }

        /// <summary>
        /// The text width is rounded to whole, even pixels and capped by WidthLimit, which starts
        /// at 0. The button's target width is then its own sufficient size around that caption.
        /// </summary>
        private void RecalculateWidth() {
            float textWidth = Caption.GetTextWidth(Caption.Text);
            float width = EvenSize(WholePixel(textWidth));
            Caption.DesignSize.x = Mathf.Min(width, _widthLimit);
            targetWidth = sufficient_size(selfOnly : true).x;
        }
        
        private void UpdateCaptionText() {
            Caption.Text = captionString;
            RecalculateWidth();
            // This pixel length feeds both the shader's _Length and the _Center offset computed in
            // Update.
            captionLength = Caption.DesignSize.x * Caption.PixelScale;
            
            Caption.TextMaterial.SetFloat("_Length", captionLength);
            UIUtils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
        }
    }
}
