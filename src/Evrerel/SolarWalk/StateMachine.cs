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

	}
}
