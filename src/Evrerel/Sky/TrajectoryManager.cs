/*
 * Keeps one Trajectory per pair of viewer and trajectory object in a two-level dictionary behind a
 * lazily created singleton. ShowTrajectory creates or reuses an entry and displays it, and the
 * color methods restyle entries. Hiding only starts an animated hide whose callback calls Destroy.
 * Update is the only place entries are removed: it updates every trajectory, flags the one with
 * the highest priority, and drops those reporting IsDistroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Evrerel.Astronomy;
using DateTime = System.DateTime;

namespace Evrerel.Sky {
	public class TrajectoryManager {
		/// <summary>
		/// Reused buffer for keys to drop, because a dictionary cannot be changed while it is being
		/// enumerated.
		/// </summary>
		private List<ITrajectoryObject> _toRemove = new List<ITrajectoryObject>();
		private static TrajectoryManager _instance;
		public TrajectoryManager() {
		}

		// --- singleton ---
		static public TrajectoryManager Instance {
			get {
				if(_instance == null) _instance = new TrajectoryManager();
				return _instance;
			}
		}
		// -----------------

		public void Update(bool fast) {
			// With fast set, current stays null and no trajectory receives true. Otherwise the
			// strict comparison keeps the first of tied values, and if every priority is 0 or
			// below, none is chosen.
			Trajectory current = null;
			if(!fast) {
				double maxValue = 0;
				foreach(var viewerDict in trajectories) {
					var objectDict = viewerDict.Value;
					foreach(var objItem in objectDict) {
						var traj = objItem.Value;
						double val = traj.PriorityValue();
						if (maxValue < val) {
							maxValue = val;
							current = traj;
						}
					}
				}
			}
			foreach(var viewerDict in trajectories) {
				var objectDict = viewerDict.Value;
				foreach(var objItem in objectDict) {
					var iobj = objItem.Key;
					var traj = objItem.Value;
					traj.Update(traj == current);
					if(traj.IsDistroyed) _toRemove.Add(iobj);
				}
				// Removal runs after the inner loop has finished, once per viewer.
				foreach(var iobj in _toRemove) {
					objectDict.Remove(iobj);
				}
				_toRemove.Clear();
			}
		}

		// --- public API ---

		public List<ITrajectoryObject> GetTrajectoryObjects(IViewer viewer) {
			Dictionary<ITrajectoryObject, Trajectory> trajs;
			// On a miss this returns an empty list and adds no entry for the viewer.
			if(trajectories.TryGetValue(viewer, out trajs)) {
				trajectories[viewer] = trajs;
				return trajs.Keys.ToList();
			}
			return new List<ITrajectoryObject>();
		}
		
		public void ShowTrajectory(ITrajectoryObject iobj, IViewer viewer, string name, double pastTail, Color lineColor, Color dotColor) {
			// A null object, or one whose period is 0 at the current JD, gets no trajectory.
			if(BadObject(iobj, TimeManager.Instance.JD)) return;

			Dictionary<ITrajectoryObject, Trajectory> trajs;
			if(!trajectories.TryGetValue(viewer, out trajs)) {
				trajs = new Dictionary<ITrajectoryObject, Trajectory>();
				trajectories[viewer] = trajs;
			}
			Trajectory trajectory;
			if(!trajs.TryGetValue(iobj, out trajectory)) {
				string trajName = "Trajectory " + name;
				// The current viewer is known not to hold iobj, so this counts other viewers. For
				// example, a second viewer showing "Foo" gets "Trajectory Foo 1".
				int numberOfTrajectories = trajectories.Count(x => x.Value.ContainsKey(iobj));
				if(numberOfTrajectories > 0) {
					trajName += " " + numberOfTrajectories.ToString();
				}
				trajectory = 
					new Trajectory(trajName, pastTail); 
				trajs[iobj] = trajectory;
			}
			// Runs on every call, so a reused trajectory is shown again and recolored too.
			trajectory.ShowTrajectory(iobj, viewer, true);
			trajectory.SetColors(lineColor, dotColor);
		}

		public Trajectory GetTrajectory(ITrajectoryObject iobj, IViewer viewer) {
			if(iobj == null || viewer == null) return null;
			Dictionary<ITrajectoryObject, Trajectory> trajs;
			Trajectory traj;
			if(trajectories.TryGetValue(viewer, out trajs) && trajs.TryGetValue(iobj, out traj)) {
				return traj;
			}
			return null;
		}

		public void RefreshColors(Color lineColor, Color dotColor, Color lineSelectedColor, Color dotSelectedColor, ITrajectoryObject selectedObject, IViewer selectedViewer) {
			foreach(var viewerDict in trajectories) {
				var objectDict = viewerDict.Value;
				foreach(var objItem in objectDict) {
					var trajectory = objItem.Value;
					// Selection must match both object and viewer; the same object under another
					// viewer gets the normal colors.
					if(trajectory.TrajectoryObject == selectedObject && trajectory.Viewer == selectedViewer) {
						trajectory.SetColors(lineSelectedColor, dotSelectedColor);
					} else {
						trajectory.SetColors(lineColor, dotColor);
					}
				}
			}
		}

		public void SetColors(ITrajectoryObject iobj, IViewer viewer, Color lineColor, Color dotColor) {
			Trajectory traj = GetTrajectory(iobj, viewer);
			if(traj != null) {
				traj.SetColors(lineColor, dotColor);
			}
		}

		public void HideTrajectory(ITrajectoryObject iobj, IViewer viewer) {
			Trajectory traj = GetTrajectory(iobj, viewer);
			if(traj != null) {
				// The entry stays in the dictionary until Update sees IsDistroyed after the hide
				// callback runs Destroy.
				traj.Hide(true, () => traj.Destroy());
			}
		}

		public void HideTrajectories() {
			foreach(var trajs in trajectories.Values) {
				foreach(var trajectory in trajs.Values) {
					trajectory.Hide(true, () => trajectory.Destroy());
				}
			}
		}

		/// <summary>
		/// Animated, each viewer's trajectory hides and then reparents and reshows in its callback.
		/// Not animated, it only sets the parent without redrawing. If no viewer holds iobj, the
		/// parent is not set at all.
		/// </summary>
		public void SetParent(ITrajectoryObject iobj, BaseSolarObject obj, bool animated) {
			foreach(var dictItem in trajectories) {
				Trajectory traj;
				if(dictItem.Value.TryGetValue(iobj, out traj)) {
					if(animated) {
						traj.Hide(true, () => {
							iobj.TrajectoryParent = obj;
							traj.ShowTrajectory(iobj, dictItem.Key, true);
						});
					} else {
						iobj.TrajectoryParent = obj;
					}
				}
			}
		}

		// --- private ---

		private Dictionary<IViewer, Dictionary<ITrajectoryObject, Trajectory>> trajectories = new Dictionary<IViewer, Dictionary<ITrajectoryObject, Trajectory>>();

		/// <summary>
		/// A period of 0 at the given JD counts as unusable, just like a null object.
		/// </summary>
		public static bool BadObject(ITrajectoryObject iobj, double JD) {
			return iobj == null || iobj.TrajectoryPeriod(JD) == 0;
		}
	}
}
