/*
 * Star rating panel: tapping a star lights it and every star before it. Submitting reports the
 * number of lit stars to the AlertManager found at "/PanelManager", then invokes OnSubmit. Close
 * reports 0 and logs a "Rate" analytics event. OnLayout places the stars and the submit button
 * side by side when they fit, and stacks them otherwise.
 */
using System;
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel.SolarWalk
{
		public class RateView : Control
		{
				public Button submit;
				public SpriteText submitTitle;
				public Control starsBox;

				/// <summary>
				/// Submit insets from the prefab, captured in Awake because OnLayout overwrites
				/// submit's borders.
				/// </summary>
				private Vector2 initialSubmitBorderMax;
				private Vector2 initialSubmitBorderMin;

				public CheckBox[] stars = new CheckBox[] { };

				public Action OnSubmit;
		
				private AlertManager alertManager;

				public override void Awake()
				{
						base.Awake();

						initialSubmitBorderMax = submit.BorderMax;
						initialSubmitBorderMin = submit.BorderMin;
						submitTitle.Text = Localization.Localize("RATE_INFO_PATTERN").Replace("%APP_NAME%", Application.productName);
						alertManager = GameObject.Find("/PanelManager").GetComponent<AlertManager>();

						submit.OnButtonClick = delegate(Button _)
						{
								int val = 0;
								foreach (var star in stars)
										if (star != null && star.GetOn())
												++val;
								alertManager.RateResultWithValue(val);
								if (OnSubmit != null)
										OnSubmit();
						};
				}

				private void Start()
				{
						foreach (var star in stars)
						{
								star.SetOn(true);
								star.OnButtonClick = ChangeStarsState;
						}
				}

				/// <summary>
				/// Lights every star up to and including who and clears the rest; clicking the
				/// third of five leaves stars 1–3 on, a rating of 3. If who is not in the array,
				/// all stars turn on.
				/// </summary>
				private void ChangeStarsState(Button who)
				{
						bool before = false;
						foreach (var star in stars)
						{
								star.SetOn(!before);
								before |= star == who;
						}
				}
    
        public void Close()
        {
            if (null != alertManager) 
            {
                alertManager.RateResultWithValue(0);
                FlurryAgent.Instance.logEvent("Rate", new System.Collections.Generic.Dictionary<string, string>()
                        { {"Place", "infofact"} });
            }
        }

        public override void OnLayout()
        {
            var w = EvenSize(WholePixel(submitTitle.GetTextWidth(submitTitle.Text)));
            submit.DesignSize.x = w + submitTitle.BorderMax.x + submitTitle.BorderMin.x;

            // Width needed for stars, submit and the original gap. With a width of 600, stars of
            // 250, submit of 150 and a gap of 20, the 420 fits, both shift right by 90, and submit
            // starts at 360.
            float reqSize = starsBox.DesignSize.x + submit.DesignSize.x + initialSubmitBorderMin.x;
            if (size.x > reqSize)
            {
                float shiftH = WholePixel((size.x - reqSize) / 2.0f);
                starsBox.BorderMin.x = shiftH;
                starsBox.BorderMax.y = 0;
                submit.BorderMin.x = starsBox.DesignSize.x + starsBox.BorderMin.x + initialSubmitBorderMin.x;
                submit.BorderMax.y = initialSubmitBorderMax.y;
            }
            else
            {
                // When too narrow, each control is centred horizontally and the two are offset
                // vertically using their combined height.
                float shiftV = starsBox.DesignSize.y + submit.DesignSize.y;
                starsBox.BorderMin.x = WholePixel((size.x - starsBox.DesignSize.x) / 2.0f);
                starsBox.BorderMax.y = -WholePixel(shiftV / 2.0f);
                submit.BorderMin.x = WholePixel((size.x - submit.DesignSize.x) / 2.0f);
                submit.BorderMax.y = submit.DesignSize.y;
            }
        }
    }
}
