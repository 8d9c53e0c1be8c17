/*
 * Queues requests to open or close a body's named surfaces and plays them one at a time. Each
 * SurfaceAction names a surface and says whether it opens. The queue stamps each action with a
 * batch number, keeps the list sorted, and hands the head to the surface's Launch. OnActionFinish
 * is the completion callback: it reports to the owner body and starts the next action. Optimize
 * drops opposite pairs that cancel out against a surface's current state, and it can reverse the
 * running action.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
	public class SurfaceAction
	{
		public int priority = 0;
		public string SurfaceName { get; private set; }
		public bool Open { get; private set; }
		public bool Playing;

		public SurfaceAction(string name, bool open)
		{
			SurfaceName = name;
			Open = open;
			Playing = false;
		}

		public override bool Equals(System.Object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			SurfaceAction p = (SurfaceAction)obj;
			// Equality uses the name and direction only; priority and Playing are ignored.
			return (SurfaceName == p.SurfaceName) && (Open == p.Open);
		}

		public override int GetHashCode()
		{
			// Adds 0 or 1 for the direction, which keeps equal actions on equal hashes.
			return SurfaceName.GetHashCode() + Convert.ToInt16(Open);
		}

		public string Description
		{
			get
			{
				return "/ " + SurfaceName + " " + Open + " /";
			}
		}
	} 

	class SurfaceActionQueue
	{
		int currentPriority = 0;
		List<SurfaceAction> q = new List<SurfaceAction>();
		BaseBody ownerBody;
		SurfaceAction currentAction;

		public SurfaceActionQueue(BaseBody body)
		{
			this.ownerBody = body;
		}

		public void UpdatePriority()
		{
			// Actions enqueued after this call sort behind all earlier ones.
			currentPriority++;
		}

		public void Dequeue()
		{
			// Dequeue and Peek throw on an empty list; ProcessActionQueue checks Count before
			// calling them.
			q.RemoveAt(0);
		}

		public SurfaceAction Peek()
		{
			return q[0];
		}

		public void Enqueue(SurfaceAction action)
		{
			action.priority = currentPriority;
			q.Add(action);
			q.Sort(delegate(SurfaceAction x, SurfaceAction y)
			{
				return HasMorePriority(x, y);
			}
			);
		}

		public string Description
		{
			get
			{
				string resultString = String.Empty;
				for (int i = 0; i < q.Count; i++)
				{
					resultString += q[i].Description;
				}
				return resultString;
			}
		}

		public void Launch()
		{	
			if (currentAction == null)
				ProcessActionQueue();
		}

		/// <summary>
		/// Orders by batch first, lower before higher. Within a batch, closing main surfaces come
		/// first, then other surfaces with closes before opens, and opening main surfaces come
		/// last.
		/// </summary>
		int HasMorePriority(SurfaceAction x, SurfaceAction y)
		{
			bool xIsMain = ownerBody.IsMainSurface(x.SurfaceName);
			bool yIsMain = ownerBody.IsMainSurface(y.SurfaceName);
			bool xIsOpen = x.Open;
			bool yIsOpen = y.Open;

			if (x.priority != y.priority)
			{
				if (x.priority < y.priority)
					return -1;
				else
					return  1;
			} 


			if (xIsMain == yIsMain)
			{
				if (xIsOpen == yIsOpen)
					return  0;
				else if (xIsOpen)
					return  1;
				else
					return -1;
			}
			else
			if (!xIsMain)
			{
				if (!yIsOpen)
					return 1;
				else
					return -1;
			}
			else
			{
				if (!xIsOpen)
					return -1;
				else
					return  1;
			}
		}

		public int Count
		{
			get
			{
				return q.Count;
			}
		}

		/// <summary>
		/// For each pair on one surface with opposite directions, exactly one branch matches the
		/// surface's active state. If the surface already matches the later action, both actions
		/// are cancelled, with j removed first so that i stays valid; otherwise the earlier action
		/// is redundant. For example, with the surface active, [close, open] is removed entirely
		/// and [open, close] keeps only close. Each removal restarts the scan by recursion, and
		/// nested calls return after their first match.
		/// </summary>
		public void Optimize(int recursiveLayer)
		{
			for (int i = 0; i < q.Count; i++)
			{
				for (int j = i + 1; j < q.Count; j++)
				{
					if (q[i].SurfaceName == q[j].SurfaceName && q[i].Open != q[j].Open)
					{
						var surface = ownerBody.GetSurface(q[i].SurfaceName);
						if (surface.gameObject.activeSelf == q[j].Open)
						{
							q.RemoveAt(j);
							q.RemoveAt(i);
						}
						else
						if (surface.gameObject.activeSelf == q[i].Open)
							q.RemoveAt(i);

						Optimize(recursiveLayer + 1);
						if (recursiveLayer > 0) return;
					}
				}
			}
			if (recursiveLayer == 0)
			if (q.Count > 0)
			{
				Debug.Log("Frame: " + Time.frameCount + ", Queue after optimize: " + Description);
				// If the queue now holds the opposite of the running action, that entry replaces it,
				// and its surface turns back from where it is.
				if (currentAction != null)
				{
					for (int i = 0; i < Count; i++)
					{
						if (currentAction.SurfaceName == q[i].SurfaceName && currentAction.Open != q[i].Open)
						{
							currentAction = q[i];
							q.RemoveAt(i);
							StartCurrentAction();
							break;
						}
					}
				}
			}
		}

		void ProcessActionQueue()
		{
			if (!ownerBody.IsReady)
				return;
			// A playing action is kept; otherwise the head of the queue replaces it.
			if ((currentAction == null) || (!currentAction.Playing))
			{
				if (Count > 0)
				{
					currentAction = Peek();
					Dequeue();
				}
			}

			StartCurrentAction();
		}

		void StartCurrentAction()
		{
			if ((currentAction != null) && (!currentAction.Playing))
			{
				var surface = ownerBody.GetSurface(currentAction.SurfaceName);
				// Playing is set before Launch, so later calls to StartCurrentAction skip this
				// action while it runs.
				currentAction.Playing = true;
				surface.VisibilityChangeFinished = OnActionFinish;
				
				surface.Launch(currentAction.Open);
			}
		}

		public void OnActionFinish()
		{
			ownerBody.SurfaceActionFinished(currentAction);
			currentAction = null;
			ProcessActionQueue();
		}

	}
}
