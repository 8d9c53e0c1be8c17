/*
 * Panel with share and cancel buttons whose clicks are passed to OnShareClick and OnCancelClick
 * when those are set; Start also localizes both cancel labels.
 */
using UnityEngine;
using System;
using Evrerel.Interface;

public class ShareView : Control
{
	public Button btnShare;
	public Button btnCancel;

	public Action OnShareClick;
	public Action OnCancelClick;



	void Start()
	{
		btnShare.OnButtonClick += (Button who) => {
			if(OnShareClick != null)
				OnShareClick();
		};

		btnCancel.OnButtonClick += (Button who) => {
			if(OnCancelClick != null)
				OnCancelClick();
		};

		var normal = btnCancel.GetChild<SpriteText>("normal");
		var pressed = btnCancel.GetChild<SpriteText>("pressed");
		normal.Text = Localization.Localize("Cancel");
		pressed.Text = Localization.Localize("Cancel");
	}

	void Update()
	{

	}

	public float VisibleSize
	{
		get
		{
			// For example, BorderMin.y -40 with height 100 gives 60, which is then scaled by
			// PixelScale over Utils.PixelScale(1).
			return (BorderMin.y + DesignSize.y) * PixelScale / Utils.PixelScale(1);
		}
	}
}
