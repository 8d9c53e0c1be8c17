using UnityEngine;
using System;
using Evrerel.Interface;
namespace Evrerel.SolarWalk
{
	public class StateMachine: MonoBehaviour
	{
		/// <summary>
		/// NoPanel is the initial state. The setter is private, so only this class can change the
		/// active panel.
		/// </summary>
		public enum Panel
		{
			Sky,
			Select,
			Info,
			Tutorial,

			NoPanel
		}

		public InterfaceScript interfaceScript;
		
		Panel activePanel = Panel.NoPanel;
		public Action ActivePanelChanged;

		public Panel ActivePanel
		{
			get{
				return activePanel;
			}
			private set
			{
				// The handler fires only on a real change and never for the same value assigned
				// again.
				if(activePanel != value)
				{
					activePanel = value;
					if(ActivePanelChanged != null)
					{
						ActivePanelChanged();
					}
				}
			}
		}

		PanelManager panelManager;

		/// <summary>
		/// The remote drives the TV panels: the D-pad goes to the open panel; Click opens the dock from
		/// the sky, picks its item there and takes the tutorial's entry; Play opens info of the
		/// selected object; Back and Menu step back to the sky, and from the sky to the tutorial.
		/// </summary>
		void Start()
		{
			panelManager = GameObject.Find("PanelManager").GetComponent<PanelManager>();
			panelManager.RegisterPanel<SelectionPanel>("TV/SelectionPanel");
			panelManager.RegisterPanel<InfoViewTV>("TV/InfoViewTV");
			panelManager.RegisterPanel<TutorialViewTV>("TV/TutorialViewTV");
			HardwareInputManager.DPadPressed += OnDPadPressed;
			HardwareInputManager.ButtonPressed += OnButtonPressed;
			HardwareInputManager.BackPressed += OnBackPressed;
			// The TV tutorial stands in for the phone one at a first launch.
			if(States.shouldShowTutorial)
			{
				States.shouldShowTutorial = false;
				States.Save();
				Open<TutorialViewTV>(Panel.Tutorial);
			}
			else
			{
				ActivePanel = Panel.Sky;
			}
		}

		void OnDestroy()
		{
			HardwareInputManager.DPadPressed -= OnDPadPressed;
			HardwareInputManager.ButtonPressed -= OnButtonPressed;
			HardwareInputManager.BackPressed -= OnBackPressed;
		}

		void Open<T>(Panel panel) where T: Evrerel.Interface.Panel
		{
			panelManager.Open<T>();
			ActivePanel = panel;
		}

		void ToSky()
		{
			panelManager.CloseAll();
			ActivePanel = Panel.Sky;
		}

		void OnDPadPressed(HardwareInputManager.DPad direction)
		{
			if(activePanel == Panel.Select)
			{
				panelManager.GetPanel<SelectionPanel>().OnDPadPressed(direction);
			}
			else if(activePanel == Panel.Info)
			{
				panelManager.GetPanel<InfoViewTV>().DPadPressed(direction);
			}
			else if(activePanel == Panel.Tutorial)
			{
				panelManager.GetPanel<TutorialViewTV>().OnDPadPressed(direction);
			}
		}

		void OnBackPressed()
		{
			OnButtonPressed(HardwareInputManager.HardwareButton.Back);
		}

		void OnButtonPressed(HardwareInputManager.HardwareButton button)
		{
			bool back = button == HardwareInputManager.HardwareButton.Back || button == HardwareInputManager.HardwareButton.Menu;
			if(activePanel == Panel.Tutorial)
			{
				if(button == HardwareInputManager.HardwareButton.Click)
				{
					ActivePanel = panelManager.GetPanel<TutorialViewTV>().SelectCurrent();
				}
			}
			else if(activePanel == Panel.Sky)
			{
				if(button == HardwareInputManager.HardwareButton.Click && panelManager.GetPanel<SelectionPanel>().IsReady)
				{
					Open<SelectionPanel>(Panel.Select);
				}
				else if(button == HardwareInputManager.HardwareButton.Play)
				{
					Open<InfoViewTV>(Panel.Info);
				}
				else if(back)
				{
					Open<TutorialViewTV>(Panel.Tutorial);
				}
			}
			else if(button == HardwareInputManager.HardwareButton.Click && activePanel == Panel.Select)
			{
				SkyCore.selection.SelectedObject = ((InterfaceSolarGameObject)panelManager.GetPanel<SelectionPanel>().SelectedItem).solarObject;
				ToSky();
			}
			else if(back)
			{
				ToSky();
			}
		}
	}
}
