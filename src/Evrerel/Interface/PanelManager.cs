/*
 * Keeps one instance per panel type, made lazily from a registered prefab and parented under this
 * object, and moves each panel through Closed, Opening, Opened and Closing. Open and Close only
 * set the state and call the panel's hooks. Update advances animationState between 0 and 1 and
 * fires DidOpen or DidClose at the ends. LateUpdate lays out every active panel after that. The
 * order list holds panels in the order they were last opened, so a reopened panel moves to the end
 * and is laid out last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Owns the panels: each type is registered with its prefab (under Resources/Prefabs/Interface/),
	/// made on first use below this object, then opened and closed with an animation of
	/// animationTime seconds. The open panels are laid out against the screen every frame.
	/// </summary>
	public class PanelManager : MonoBehaviour
	{
		/// <summary>
		/// Seconds for a full 0-to-1 transition; zero or less finishes every transition in one
		/// frame.
		/// </summary>
		public float animationTime = 0.3f;

		public event Action<Panel> OnPanelLoaded;
		public event Action<Panel> OnPanelDidClose;

		readonly Dictionary<Type, string> prefabs = new Dictionary<Type, string>();
		readonly Dictionary<Type, Panel> panels = new Dictionary<Type, Panel>();
		/// <summary>
		/// Panels in the order they were last opened, including ones still closing; a panel leaves
		/// only when its closing animation reaches 0 or it has been destroyed.
		/// </summary>
		readonly List<Panel> order = new List<Panel>();

		public void RegisterPanel<T>(string prefabPath) where T : Panel
		{
			prefabs[typeof(T)] = prefabPath;
		}

		public T GetPanel<T>(bool create = true) where T : Panel
		{
			Panel panel;
			// A destroyed panel compares equal to null here, so it is loaded again.
			if (panels.TryGetValue(typeof(T), out panel) && panel != null)
				return (T)panel;
			// An unregistered type, or create set to false, gives null and loads nothing.
			if (!create || !prefabs.ContainsKey(typeof(T)))
				return null;
			// The path is relative to a Resources folder; a missing prefab, or one without a T
			// component, makes this fail.
			GameObject go = (GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Interface/" + prefabs[typeof(T)]));
			go.name = typeof(T).Name;
			go.transform.parent = transform;
			T result = go.GetComponent<T>();
			result.manager = this;
			// Created inactive, so the panel stays hidden until Open activates it.
			go.SetActive(false);
			panels[typeof(T)] = result;
			if (OnPanelLoaded != null)
				OnPanelLoaded(result);
			return result;
		}

		public T Open<T>() where T : Panel
		{
			T panel = GetPanel<T>();
			// An open or opening panel is returned unchanged; a closing panel turns around from
			// its current animationState.
			if (panel == null || panel.state == Panel.State.Opened || panel.state == Panel.State.Opening)
				return panel;
			panel.gameObject.SetActive(true);
			// Remove then Add moves the panel to the end of order, so it is laid out after panels
			// opened earlier.
			order.Remove(panel);
			order.Add(panel);
			panel.state = Panel.State.Opening;
			panel.WillOpen();
			// Applies the current progress at once instead of waiting for the next Update.
			panel.UpdateAppearanceProgress(panel.animationState);
			return panel;
		}

		public void Close<T>() where T : Panel
		{
			Panel panel;
			if (panels.TryGetValue(typeof(T), out panel) && panel != null)
				Close(panel);
		}

		public void Close(Panel panel)
		{
			// Only changes state; the panel stays active and in order until Update brings
			// animationState to 0.
			if (panel.state == Panel.State.Closed || panel.state == Panel.State.Closing)
				return;
			panel.state = Panel.State.Closing;
			panel.WillClose();
		}

		public void CloseAll()
		{
			// Panels that are still opening are also closed, animating back from wherever they
			// are.
			foreach (Panel panel in new List<Panel>(order))
				if (panel != null)
					Close(panel);
		}

		static bool IsOpen(Panel p)
		{
			return p != null && (p.state == Panel.State.Opened || p.state == Panel.State.Opening);
		}

		public bool IsOpen<T>() where T : Panel
		{
			Panel panel;
			return panels.TryGetValue(typeof(T), out panel) && IsOpen(panel);
		}

		public bool IsAnyOpened {
			get { return order.Exists(IsOpen); }
		}

		public bool IsAnyAnimating {
			get { return order.Exists(p => p != null && (p.state == Panel.State.Opening || p.state == Panel.State.Closing)); }
		}

		public bool IsAnyOpenExceptOne<T>() where T : Panel
		{
			return order.Exists(p => !(p is T) && IsOpen(p));
		}

		public bool IsAnyOpeningExceptOne<T>() where T : Panel
		{
			return order.Exists(p => !(p is T) && p != null && p.state == Panel.State.Opening);
		}

		void Update()
		{
			// Share of a transition per frame: with 0.3 s and a frame of 0.0167 s this is about
			// 0.056, so a full transition takes about 18 frames.
			float step = animationTime > 0 ? Time.deltaTime / animationTime : 1;
			// Iterates a copy because destroyed and fully closed panels are removed from order
			// inside the loop.
			foreach (Panel panel in new List<Panel>(order)) {
				if (panel == null) {
					order.Remove(panel);
					continue;
				}
				if (panel.state == Panel.State.Opening) {
					panel.animationState = Mathf.Min(1, panel.animationState + step);
					panel.UpdateAppearanceProgress(panel.animationState);
					if (panel.animationState == 1) {
						panel.state = Panel.State.Opened;
						panel.DidOpen();
					}
				} else if (panel.state == Panel.State.Closing) {
					panel.animationState = Mathf.Max(0, panel.animationState - step);
					panel.UpdateAppearanceProgress(panel.animationState);
					if (panel.animationState == 0) {
						panel.state = Panel.State.Closed;
						// Removed from order and deactivated before DidClose and the event, so
						// handlers see a fully closed panel and may open it again.
						order.Remove(panel);
						panel.gameObject.SetActive(false);
						panel.DidClose();
						if (OnPanelDidClose != null)
							OnPanelDidClose(panel);
					}
				}
			}
		}

		// After every Update, so the panels are laid out over the rest of the interface.
		void LateUpdate()
		{
			foreach (Panel panel in order) {
				if (panel == null || !panel.gameObject.activeSelf)
					continue;
				// Opening or closing panels are laid out only when NeedRedraw asks for it at the
				// current progress; opened panels are laid out every frame.
				bool animating = panel.state != Panel.State.Opened;
				if (animating && !panel.NeedRedraw(panel.animationState))
					continue;
				// A full-width panel is forced to stretch across the screen with no side borders
				// before layout.
				if (panel.PanelAnchorX == Panel.PanelAnchorType.Full) {
					panel.Anchor[0] = Control.anchor.BOTH_SIDE;
					panel.BorderMin.x = panel.BorderMax.x = 0;
				}
				panel.Layout(null);
			}
			AlertManager alerts = GetComponent<AlertManager>();
			if (alerts != null)
				alerts.LayoutShown();
		}
	}
}
