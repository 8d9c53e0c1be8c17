/*
 * Tutorial panel for a TV-style interface, where a tab control chooses between going on to the sky
 * view or staying in the tutorial; texts are localized on wake, and the play label reads "Play" on
 * the first opening and "Resume" after that.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
    public class TutorialViewTV : Panel
    {
        public SpriteText title;
        public SpriteText playTitle;
        public TabControl tabControl;
        public SpriteText[] remoteTexts;

        private bool firstLaunch = true;

        public TutorialViewTV()
        {

        }

        public override void Awake()
        {
            base.Awake();
            title.Text = Localization.Localize("Solar Walk 2");
            foreach (var remoteText in remoteTexts)
            {
                // Each hint's localization key is "remote" plus the name of the text's parent
                // object, so keys follow the scene's object names.
                remoteText.Text = Localization.Localize("remote" + remoteText.parent.name);
            }
        }

        public void OnDPadPressed(HardwareInputManager.DPad direction)
        {
        }

        public StateMachine.Panel SelectCurrent()
        {
            // The play tab is found by comparing the selected tab's name with the play title's
            // parent name.
            if (playTitle.parent.name == tabControl.Selected)
            {
                Close();
                return StateMachine.Panel.Sky;
            }
            else
            {
                return StateMachine.Panel.Tutorial;
            }
        }

        public override void WillOpen()
        {
            base.WillOpen();
            playTitle.Text = Localization.Localize(firstLaunch ? "Play" : "Resume");
            firstLaunch = false;
        }

        public override PanelAnchorType PanelAnchorX
        {
            get
            {
                return PanelAnchorType.Full;
            }
        }
    }
}
