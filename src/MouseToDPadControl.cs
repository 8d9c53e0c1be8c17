/*
 * Turns drags into directional pad presses and taps in screen regions into hardware button clicks,
 * all sent through HardwareInputManager. OnMove accumulates drag distance and fires repeated
 * presses once the distance passes a fraction of the screen size. OnEnd fires one press for a
 * shorter flick if none fired during the gesture, then resets the per-gesture state. When
 * actionRetranslator is set, move and slide events go to it instead, so drags produce no presses.
 */
using System;
using UnityEngine;
using Evrerel.Interface;

/// <summary>
/// Emulates dpad by mouse position
/// </summary>
public class MouseToDPadControl : Control {
	/// <summary>
	/// Captured once in Start, and every drag threshold is a fraction of this size.
	/// </summary>
	private Vector2 screenSize;
	private Vector2 moveCoef;
	private Vector2 slideCoef;
	public Control actionRetranslator;
	private bool dpadMoved;
	
	
	Vector2 currentMoveDelta = Vector2.zero;
	Vector2 currentSlideDelta = Vector2.zero;
	
	/// <summary>
	/// OnEnd uses half of the move threshold, so a short flick still counts.
	/// </summary>
	private float OnEndCoef = 0.5f;
	private float OnRepeatMoveCoef = 1.2f;
	private int slideLimiter = 4;
	
	
	public MouseToDPadControl()
	{
	}
	
	void Start() {
		screenSize = new Vector2(Screen.width, Screen.height);
		moveCoef = new Vector2(0.2f, 0.2f);
		slideCoef = moveCoef * 2;
		Evrerel.NativeLog.Log("DeviceModel = " + Evrerel.Device.Model);
	}
	
	void Update () {
	}
	
	
	public override void OnBegin(Vector2 pos) {
		dpadMoved = false;
		if (actionRetranslator != null) {
			actionRetranslator.OnBegin(pos);
		}
	}
	
	public override void OnEnd() {
		if (actionRetranslator != null) {
			actionRetranslator.OnEnd();
		}
		
		// This fires only if OnMove fired nothing. A release after a dominant drag beyond 10% of
		// the screen size sends one press, so on a 1000-wide screen a 150 drag to the right sends
		// Right.
		if (!dpadMoved) {
			if (Mathf.Abs(currentMoveDelta.x) > 2 * Mathf.Abs(currentMoveDelta.y)) {
				bool moved = false;
				if (currentMoveDelta.x > 0) {
					if (currentMoveDelta.x > screenSize.x * moveCoef.x * OnEndCoef) {
						HardwareInputManager.ExternalDPadPress(HardwareInputManager.DPad.Right);
					}
				}
				if (currentMoveDelta.x < 0) {
					if (currentMoveDelta.x < -screenSize.x * moveCoef.x * OnEndCoef) {	
						HardwareInputManager.ExternalDPadPress(HardwareInputManager.DPad.Left);
					}
				}
			} else if (Mathf.Abs(currentMoveDelta.y) > 1.5f * Mathf.Abs(currentMoveDelta.x)) {
				bool moved = false;
				if (currentMoveDelta.y > 0) {
					if (currentMoveDelta.y > screenSize.y * moveCoef.y * OnEndCoef) {
						HardwareInputManager.ExternalDPadPress(HardwareInputManager.DPad.Up);
					}
				}
				if (currentMoveDelta.y < 0) {
					if (currentMoveDelta.y < -screenSize.y * moveCoef.y * OnEndCoef) {	
						HardwareInputManager.ExternalDPadPress(HardwareInputManager.DPad.Down);
					}
				}
			}
		}
		
		currentMoveDelta = Vector2.zero;
		currentSlideDelta = Vector2.zero;
		HardwareInputManager.BlockDPadBorderPress = false;
		dpadMoved = false;
	}
	
	public override void OnMove2(Vector2[] pos, Vector2[] deltaPos) {
		if (actionRetranslator != null) {
			actionRetranslator.OnMove2(pos, deltaPos);
		}
	}
	
	public override void OnMoveRight(Vector2 pos, Vector2 deltaPos) {
		if (actionRetranslator != null) {
			actionRetranslator.OnMoveRight(pos, deltaPos);
		}
	}

	public override void OnWheel(float wheel) {
		if (actionRetranslator != null) {
			actionRetranslator.OnWheel(wheel);
		}
	}
	
	public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
		if (actionRetranslator != null) {
			actionRetranslator.OnSlide(pos, deltaPos, deltaTime);
			return;
		}
		
		if (deltaPos.sqrMagnitude < 1) {
			return;
		}
	}
	
	public override void OnMove(Vector2 pos, Vector2 deltaPos) {
		// Set on any move and cleared in OnEnd, so border presses stay blocked for the whole
		// gesture.
		HardwareInputManager.BlockDPadBorderPress = true;
		
		if (actionRetranslator != null) {
			actionRetranslator.OnMove(pos, deltaPos);
			return;
		}
		
		currentMoveDelta += deltaPos;
		currentSlideDelta = Vector2.zero;
		bool moved = false;
		// Horizontal wins when x is over twice y, and vertical wins when y is over 1.5 times x.
		// Drags in between fire nothing.
		if (Mathf.Abs(currentMoveDelta.x) > 2 * Mathf.Abs(currentMoveDelta.y)) {
			if (currentMoveDelta.x > 0) {
				// On a 1000-wide screen the threshold is 200 and each press removes 240. An
				// accumulated 500 fires two presses (at 500 and at 260) and stops at 20.
				while (currentMoveDelta.x > screenSize.x * moveCoef.x) {
					currentMoveDelta.x -= screenSize.x * moveCoef.x * OnRepeatMoveCoef;
					HardwareInputManager.ExternalDPadPress(HardwareInputManager.DPad.Right);
					currentMoveDelta.y = 0;
					moved = true;
				}
			}
			if (currentMoveDelta.x < 0) {
				while (currentMoveDelta.x < -screenSize.x * moveCoef.x) {	
					currentMoveDelta.x += screenSize.x * moveCoef.x * OnRepeatMoveCoef;
					HardwareInputManager.ExternalDPadPress(HardwareInputManager.DPad.Left);
					currentMoveDelta.y = 0;
					moved = true;
				}
			}
		} else if (Mathf.Abs(currentMoveDelta.y) > 1.5f * Mathf.Abs(currentMoveDelta.x)) {
			if (currentMoveDelta.y > 0) {
				while (currentMoveDelta.y > screenSize.y * moveCoef.y) {
					currentMoveDelta.y -= screenSize.y * moveCoef.y * OnRepeatMoveCoef;
					HardwareInputManager.ExternalDPadPress(HardwareInputManager.DPad.Up);
					currentMoveDelta.x = 0;
					moved = true;
				}
			}
			if (currentMoveDelta.y < 0) {
				while (currentMoveDelta.y < -screenSize.y * moveCoef.y) {	
					currentMoveDelta.y += screenSize.y * moveCoef.y * OnRepeatMoveCoef;
					HardwareInputManager.ExternalDPadPress(HardwareInputManager.DPad.Down);
					currentMoveDelta.x = 0;
					moved = true;
				}
			}
		}
		// After any press the remainder is discarded, so the next press needs a full new threshold
		// of drag.
		if (moved) {
			currentMoveDelta = Vector2.zero;
			dpadMoved = true;
		}
	}
	
	public override void OnClick(Vector2 pos) {
		float coef = 0.1f;
		float maxCoef = 1 - coef;
		// Clicks are handled only in the macOS editor or on a device whose model starts with "iP",
		// and elsewhere they send nothing. Within 10% of the screen height from y = 0, the left
		// 10% is Back, the right 10% is Play and the area within 10% of the width around the
		// center is Menu. Anything else is Click.
		if (Application.platform == RuntimePlatform.OSXEditor || Evrerel.Device.Model.StartsWith("iP")) {
			if (pos.x < coef * Screen.width && pos.y < coef * Screen.height) {
				HardwareInputManager.ExternalClick(HardwareInputManager.HardwareButton.Back);
			} else if (pos.x > maxCoef * Screen.width && pos.y < coef * Screen.height) {
				HardwareInputManager.ExternalClick(HardwareInputManager.HardwareButton.Play);
			} else if (Mathf.Abs(pos.x - 0.5f * Screen.width) < coef * Screen.width && pos.y < coef * Screen.height) {
                HardwareInputManager.ExternalClick(HardwareInputManager.HardwareButton.Menu);
			} else {
				HardwareInputManager.ExternalClick(HardwareInputManager.HardwareButton.Click);
			}
		}
	}
}
