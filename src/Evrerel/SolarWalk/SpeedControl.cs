/*
 * A vertical speed slider whose position (Progress, 0 to 1) maps to a signed speed from -1 to 1
 * around a zero point at SliderZero. Above zero is the upper track and below it the lower track,
 * with a gap for the pause button between them. The thumb's height is checked each frame against
 * the three buttons: a covered button's icon fades and a play icon appears. Clicking a covered
 * button jumps to the optimal point, and clicking an uncovered one steps up, steps down or pauses.
 * When a drag is released, the thumb snaps to the top, the bottom or zero.
 */
using System;
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
public class SpeedControl : Slider
{
	public Button upperButton;
	public Button lowerButton;
	public Button pauseButton;
	public Control upperButtonIcon;
	public Control lowerButtonIcon;
	public Control pauseButtonIcon;
	public Control upperTrack;
	public Control lowerTrack;
	public Control playIcon;
	/// <summary>
	/// Slider position of zero speed; the pause button and both tracks are laid out from it in
	/// OnLayout.
	/// </summary>
	public float SliderZero = 0.4f;
	/// <summary>
	/// Grid spacing, in slider-position units, used by nextProgress and prevProgress.
	/// </summary>
	public float SliderStep = 0.1f;
	public Action OnOptimalSpeedSelected;
	public Func<float> GetOptimalProgress;
	private const double DEFAULT_MAX_SPEED = 1.7014117331926443e+38;
	/// <summary>
	/// The value passes through positionByProgress in OnButtonClick, so it is read on the signed
	/// -1..1 scale.
	/// </summary>
	private float OptimalProgress {
		get {
			if (GetOptimalProgress != null) {
				return GetOptimalProgress();
			}
			return SliderZero;
		}
	}
	private AnimatedFloat alphaAnimation = new AnimatedFloat();
	private AnimatedFloat progressAnimation = new AnimatedFloat();
	public double ProgressWithSign {
		get { return progressByPosition(Progress); }
		set { Progress = (float) positionByProgress(value); }
	}
	/// <summary>
	/// Half of the space above SliderZero that the upper track leaves free; e.g. SliderZero 0.4 and
	/// PositiveSize 0.5 give 0.05, so PositiveZero is 0.45, PositiveOne 0.95 and NegativeZero 0.35.
	/// </summary>
	private float ButtonRadius {
		get { return 0.5f * (1 - SliderZero - PositiveSize); }
	}
	public float PositiveZero {
		get { return SliderZero + ButtonRadius; }
	}
	public float PositiveOne {
		get { return PositiveZero + PositiveSize; }
	}
	public float PositiveSize {
		// Track heights are fractions of this control's height, which puts them in the same units
		// as Progress.
		get { return upperTrack.get_size(false).y / get_size(false).y; }
	}
	public float NegativeZero {
		get { return SliderZero - ButtonRadius; }
	}
	public float NegativeOne {
		get { return NegativeZero - NegativeSize; }
	}
	public float NegativeSize {
		get { return lowerTrack.get_size(false).y / get_size(false).y; }
	}
	/// <summary>
	/// Signed progress 0.5 with the numbers above gives 0.45 + 0.5*0.5 = 0.7; -0.5 with
	/// NegativeSize 0.3 gives 0.35 - 0.15 = 0.2. Values of 1 or more map to the very top (1), and
	/// values of -1 or less map to the bottom (0), not to the track ends.
	/// </summary>
	private double positionByProgress(double progress) {
		if (progress >= 1) {
			return 1;
		}
		if (progress <= -1) {
			return 0;
		}
		if (progress > 0) {
			return PositiveZero + PositiveSize * progress;
		}
		if (progress < 0) {
			return NegativeZero + NegativeSize * progress;
		}
		return SliderZero;
	}
	/// <summary>
	/// Inverse mapping: every position in the gap between NegativeZero and PositiveZero reads as 0,
	/// and positions beyond the track ends saturate; e.g. 0.7 gives (0.7 - 0.45)/0.5 = 0.5.
	/// </summary>
	private double progressByPosition(double position) {
		if (position >= PositiveOne) {
			return 1;
		}
		if (position <= NegativeOne) {
			return -1;
		}
		if (position > PositiveZero) {
			return ((position - PositiveZero) / PositiveSize);
		}
		if (position < NegativeZero) {
			return ((position - NegativeZero) / NegativeSize);
		}
		return 0;
	}
	public void SetProgressWithAnimation(float progress) {
		// Duration grows with the square root of the distance: a full jump of 1 takes 0.25 s and a
		// jump of 0.25 takes 0.125 s. Update applies the animation.
		progressAnimation.StartAnimation(progress, Progress, Curve.Linear, 0.25f * Mathf.Sqrt(Mathf.Abs(progress - Progress)));
	}
	public void Show(bool animated) {
		SetActive(true);
		// Drops a deactivation left by a pending Hide, so the fade-in is not followed by
		// SetActive(false).
		alphaAnimation.OnFinish = null;
		alphaAnimation.StartAnimation(1, alpha, Curve.Linear, 0.5f * Mathf.Sqrt(1 - alpha));
	}
	public void Hide(bool animated) {
		alphaAnimation.OnFinish = () => {
			SetActive(false);
		};
		alphaAnimation.StartAnimation(0, alpha, Curve.Linear, 0.5f * Mathf.Sqrt(alpha));
	}
	/// <summary>
	/// All three buttons share one click handler, which tells them apart by reference.
	/// </summary>
	public override void Awake() {
		base.Awake();
		upperButton.OnButtonClick = OnButtonClick;
		lowerButton.OnButtonClick = OnButtonClick;
		pauseButton.OnButtonClick = OnButtonClick;
		upperButton.MoveSensitivity = 10;
		lowerButton.MoveSensitivity = 10;
		pauseButton.MoveSensitivity = 10;
	}
	/// <summary>
	/// Moves to the next multiple of SliderStep that lies more than 0.1 step above the current
	/// value, skipping a grid point that is nearly reached; e.g. Progress 0.49 with step 0.1 gives
	/// pos 4.9 and next 5, which is within 0.1, so the result is 0.6.
	/// </summary>
	private float nextProgress() {
		float pos = Progress / SliderStep;
		float next = Mathf.Floor(pos) + 1;
		return (next <= pos + 0.1f ? next + 1 : next) * SliderStep;
	}
	/// <summary>
	/// Mirror of nextProgress for the step down: 0.51 gives 0.4, not 0.5.
	/// </summary>
	private float prevProgress() {
		float pos = Progress / SliderStep;
		float next = Mathf.Ceil(pos) - 1;
		return (next >= pos - 0.1f ? next - 1 : next) * SliderStep;
	}
	private bool IsSliderVisible {
		set {
			float alphaValue = !value ? 0 : 1;
			normal.alpha = alphaValue;
			pressed.alpha = alphaValue;
		}
	}
	/// <summary>
	/// An icon with alpha below 0.5 means CheckIntersection found the thumb over that button, so
	/// the click selects the optimal point and shows the thumb. Otherwise upper steps up, lower
	/// steps down and pause returns to zero, and the thumb is hidden when it lands on an end or on
	/// zero.
	/// </summary>
	private void OnButtonClick(Button who) {
		Audio.PlayClick();
		var progress = Progress;
		// запомним ставшую актуальной оптимальную точку
		var optimalPoint = (float) positionByProgress(OptimalProgress);
		if (who == upperButton) {
			if (upperButtonIcon.alpha < 0.5f) {
				progress = (float) optimalPoint;
				IsSliderVisible = true;
			} else {
				progress = Mathf.Clamp01(nextProgress());
				IsSliderVisible = progress != 1;
			}
		} else if (who == lowerButton) {
			if (lowerButtonIcon.alpha < 0.5f) {
				progress = (float) optimalPoint;
				IsSliderVisible = true;
			} else {
				progress = Mathf.Clamp01(prevProgress());
				IsSliderVisible = progress != 0;
			}
		} else if (who == pauseButton) {
			if (pauseButtonIcon.alpha < 0.5f) {
				progress = (float) optimalPoint;
				IsSliderVisible = true;
			} else {
				progress = Mathf.Clamp01(SliderZero);
				IsSliderVisible = false;
			}
		}
		// The callback fires only when the final position equals the optimal point exactly; the
		// jump branches guarantee this, and the step branches reach it only by coincidence.
		if (progress == optimalPoint && OnOptimalSpeedSelected != null) {
			OnOptimalSpeedSelected();
		}
		Progress = progress;
		OnChanged (this, Progress, false);
	}
	/// <summary>
	/// Upper counts as covered above the top of the upper track, lower counts as covered below the
	/// bottom of the lower track, and any other button counts as covered when the thumb is in the
	/// gap between the two tracks.
	/// </summary>
	private bool IsIntersectedCircle(float sliderPos, Button button)
	{
		if (button == upperButton) {
			return sliderPos > GetUpperY(upperTrack);
		} else if (button == lowerButton) {
			return sliderPos < GetLowerY(lowerTrack);
		}
		return sliderPos < GetLowerY(upperTrack) && sliderPos > GetUpperY(lowerTrack);
	}
	public void Stop()
	{
		// Same result as the pause branch of OnButtonClick, without the click sound or the
		// optimal-speed callback.
		Progress = Mathf.Clamp01(SliderZero);;
		IsSliderVisible = false;
		OnChanged (this, Progress, false);
	}
	private bool IsIntersectedRect(float sliderPos, Button button)
	{
		var y = button.get_position().y;
		var halfHeight = button.get_size(false).y / 2;
		return sliderPos > y - halfHeight && sliderPos < y + halfHeight;
	}
	private bool CheckIntersection(float sliderPos, Button button, Control icon)
	{
		var isIntersected = IsIntersectedCircle(sliderPos, button);
		// Fades the icon out while covered and back in otherwise, with step Time.deltaTime/0.25.
		MathEx.go_to(ref icon.alpha, isIntersected ? 0 : 1, Time.deltaTime / 0.25f);
		return isIntersected;	
	}
	private void Update() {
		if (alphaAnimation.Processing) {
			alpha = alphaAnimation.Update(Time.deltaTime);
		}
		if (progressAnimation.Processing) {
			Progress = progressAnimation.Update(Time.deltaTime);
			if (OnChanged != null) {
				OnChanged (this, Progress, false);
			}
		}
		float sliderPos = GetY(this, Progress);
		// Non-short-circuit | so that all three icons update their fade every frame, even after
		// one of them matches.
		bool isPlayIcon = CheckIntersection(sliderPos, upperButton, upperButtonIcon) | 
			CheckIntersection(sliderPos, lowerButton, lowerButtonIcon) |
			CheckIntersection(sliderPos, pauseButton, pauseButtonIcon);
		MathEx.go_to(ref playIcon.alpha, isPlayIcon ? 1u : 0u, Time.deltaTime / 0.25f);
		// Over a button, the thumb fades against the play icon, unless IsSliderVisible has already
		// hidden it (alpha exactly 0), in which case it stays hidden.
		normal.alpha = !isPlayIcon ? 1 : (normal.alpha == 0 ? 0 : 1 - playIcon.alpha);
		pressed.alpha = normal.alpha;
		playIcon.BorderMin.y = normal.BorderMin.y;
	}
	public override void OnLayout() {
		base.OnLayout();
		// The pause button is centered on the zero height, and each track's inner edge starts from
		// that height offset by its own opposite border.
		pauseButton.BorderMin.y = SliderZero * get_size(true).y - pauseButton.DesignSize.y / 2;
		upperTrack.BorderMin.y = SliderZero * get_size(true).y + upperTrack.BorderMax.y;
		lowerTrack.BorderMax.y = (1 - SliderZero) * get_size(true).y + lowerTrack.BorderMin.y;
	}
	public override void OnMove(Vector2 pos, Vector2 deltaPos) {
		if (canMove) {
			base.OnMove(pos, deltaPos);
		}
	}
	private Button HitButton(Vector2 pos) {
		if (upperButton.HitTest (pos)) {
			return upperButton;
		}
		if (lowerButton.HitTest (pos)) {
			return lowerButton;
		}
		if (pauseButton.HitTest (pos)) {
			return pauseButton;
		}
		return null;
	}
	private bool canMove;
	/// <summary>
	/// A touch on a button that the thumb does not cover (rect test) disables dragging so that the
	/// button click wins; touches elsewhere, or on a covered button, start a normal drag.
	/// </summary>
	public override void OnBegin(Vector2 pos) {
		canMove = true;
		Button button = HitButton (pos);
		if (button != null) {
			float sliderPos = GetY(this, Progress);
			if (!IsIntersectedRect(sliderPos, button)) {
				canMove = false;
			}
		}
		if (canMove) {
			base.OnBegin(pos);
		}
	}
	/// <summary>
	/// Snaps into the nearest button zone when released over one; a release on either track leaves
	/// the position where it is.
	/// </summary>
	public override void OnEnd() {
		canMove = false;
		var y = GetY (this, Progress);
		if (y > GetUpperY(upperTrack)) {
			SetProgressWithAnimation(1);
		} else if (y < GetLowerY(lowerTrack)) {
			SetProgressWithAnimation(0);
		} else if (y < GetLowerY(upperTrack) && y > GetUpperY(lowerTrack)) {
			SetProgressWithAnimation(SliderZero);
		}
	}
	/// <summary>
	/// Maps t from 0 to 1 across the control's height around its center position; e.g. y 100,
	/// height 200 and t 0.4 give 80.
	/// </summary>
	private float GetY(Control control, float t) {
		return control.get_position().y + (t - 0.5f) * control.get_size(false).y;
	}
	private float GetUpperY(Control control) {
		return GetY(control, 1);
	}
	private float GetLowerY(Control control) {
		return GetY(control, 0);
	}
}
}
