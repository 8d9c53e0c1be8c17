/*
 * A calendar subview for picking a custom time. Init sets up the title bar: it gives it a
 * localized title and a back-button handler, and hides its wait wheel. Init also restyles the
 * subtree and hooks the picker's SettingTime callback. Each presentation calls Init and then lets
 * the Provider fill the picker, if one exists. Both the back button and setting a time dismiss the
 * calendar, and being dismissed stops the picker's timePicker.
 */
namespace Evrerel.SolarWalk {

    using system = System;
    using UnityEngine;
    using Evrerel.Interface;

    public class CalendarTimePickView : CalendarSubview {

        [SerializeField] private TimePickView _timeViewPick;
        [SerializeField] private NavigationBar _titleBar;

        private SpriteText _titleControl;
        private Button _backButton;

        [SerializeField] private Button _setButton;

        public TimePickView TimePickView {
            get {
                return _timeViewPick;
            }
        }

        public override void OnLayout() {
            base.OnLayout();
            // The first SpriteText is taken even if inactive, sized to whole even pixels, and the
            // button is kept at least 120 wide.
            SpriteText titleText = _setButton.GetComponentsInChildren<SpriteText>(true)[0]; 

            float textWidth = titleText.GetTextWidth(titleText.Text);
            float width = EvenSize(WholePixel(textWidth));
            titleText.DesignSize.x = width;
            _setButton.DesignSize.x = Mathf.Max(120f, _setButton.sufficient_size(selfOnly : true).x);
        }

        protected override bool Init() {
            // Stops before any wiring if the base setup reports failure.
            if (!base.Init()) {
                return false;
            }

            // Init title bar
            _titleControl = _titleBar.transform.Find("CalendarTitle").GetComponent<SpriteText>();
            _titleControl.Text = Localization.Localize("CALENDAR_CUSTOM_TIME");

            _backButton = _titleBar.transform.Find("BackButton").GetComponent<Button>();
            _backButton.OnButtonClick += BackButtonClicked;

            SimpleWaitWheel waitWhell = _titleBar.transform.Find("NavigationWaitWheel").GetComponent<SimpleWaitWheel>();
            waitWhell.SetActive(false);

            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            _timeViewPick.SettingTime = TimePickView_SettingTime;
            return true;
        }

        private void UpdateView() {
            // Init runs on every presentation, and its result does not stop the picker update
            // below.
            Init();
            var provider = Provider;
            if (provider != null) {
                provider.UpdateTimePicker(_timeViewPick);
                _timeViewPick.UpdateText();
            }
        }

        public override void WillBePresented(CalendarSubview previousView) {
            base.WillBePresented(previousView);
            UpdateView();
        }

        public override void WillBeDismissed(CalendarSubview nextView) {
            base.WillBeDismissed(nextView);
            // Stops the picker when the view leaves so it does not keep running hidden.
            _timeViewPick.timePicker.Stop();
        }

        private void BackButtonClicked(Button sender) {
            Audio.PlayClick();
            CalendarView.DismissAnimated();
        }

        private bool TimePickView_SettingTime() {
            CalendarView.DismissAnimated();
            return false;
        }
    }

}
