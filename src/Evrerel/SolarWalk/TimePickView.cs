/*
 * Panel for picking a date and time on a drum picker and confirming it. Confirming hands the
 * chosen Julian date and a finish action to JdSelected listeners, or runs the finish action
 * directly when there are none. The finish action asks SettingTime whether it succeeded and then
 * closes the panel. A warning reports the selected object's allowed time range, and its height is
 * recomputed one frame later from the text's width.
 */
using System;
using UnityEngine;
using System.Collections;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
public class TimePickView : Control
{
	[SerializeField]
	private Panel _ownerPanel;

	[SerializeField]
	private SpriteText _warningText;

	public DrumTimePicker timePicker;
	public Button confirmButton;

	/// <summary>
	/// Listeners get the chosen date and a continuation; the panel closes only if a listener
	/// invokes that continuation.
	/// </summary>
	public event Action<double, Action> JdSelected;


	private string _formatText;
	public string FormatText {
		get {
			if (_formatText == null)
			{
				_formatText = Localization.Localize("TIME_LIMITED_FOR_OBJECT");
			}
			return _formatText;
		}
	}

	private bool _useAmPm;

	public Func<bool> SettingTime;

	public override void Awake() {
		base.Awake ();
		_useAmPm = Device.Is12HourFormat;
		UpdateText ();
		confirmButton.OnButtonClick = ConfirmButton_OnButtonClick;
	}

	/// <summary>
	/// Without a SettingTime delegate, success is assumed, and the owner panel is closed if set,
	/// otherwise this object is deactivated.
	/// </summary>
	private void ConfirmButton_OnButtonClick (Button button) {
			Action finishAction = () => {
				var success = true;
				if (SettingTime != null) {
					success = SettingTime();
				}

				if (success) {
					if (_ownerPanel != null) {
						_ownerPanel.Close ();
					} else {
						gameObject.SetActive(false);
					}
				}
			};

			if (JdSelected != null) {
				JdSelected(timePicker.Time.JD, finishAction);
			} else {
				finishAction();
			}
	}

	public void UpdateText() {
		if (_warningText != null) {
			// Uses the 12-hour setting read once in Awake, and the range limits from TimeManager.
			_warningText.Text = FormatText
				.Replace("%OBJECTNAME%", SkyCore.selection.SelectedObject.ShortTitle)
				.Replace("%timeMin%", new TimeStruct(TimeManager.Instance.MinJD).Format(_useAmPm))
				.Replace("%timeMax%", new TimeStruct(TimeManager.Instance.MaxJD).Format(_useAmPm));
			StartCoroutine(FixWarningHeight());
		}
	}

	/// <summary>
	/// Line count is the unwrapped text width divided by the available width, rounded up; the
	/// height is that count times 1.5 line heights. E.g. width 500, available 200 and line height
	/// 20 give 3 lines, so 90.
	/// </summary>
	private IEnumerator FixWarningHeight()
	{
		// Ждем, пока левый сдвиг текста закончится (вместо того, чтобы пытаться для этого подогнать задержку, или использовать костыли).
		// Убедимся, как минимум, в том, что сдвиг закончится до начала расчета высоты для кнопки.
		yield return new WaitForEndOfFrame();

		var simpleSize = _warningText.GetTextSizeSimple(_warningText.Text);
		var width = get_size(true).x - _warningText.BorderMin.x - _warningText.BorderMax.x;
		
		var startMult = simpleSize.x / width;
		var mult = (int)startMult;
		if (startMult % 1 > 0) {
			mult++;
		}
		var resultingHeight = 1.5f * simpleSize.y;
		var targetHeight = (int)(resultingHeight * mult);

		_warningText.DesignSize = new Vector2(_warningText.DesignSize.x, (int)targetHeight);
	}
}
} // Evrerel.SolarWalk
