/*
 * Keeps a virtualised scrolling list. Each layout pass first moves the scroll position, either
 * animating toward a target or coasting on the velocity left by a drag as friction slows it. When
 * neither a drag nor an animation is active, it clamps the position into [0, ContentSize -
 * InsetedSize]. It then walks every row, summing row spaces, creates the rows that overlap the
 * view and releases the rest. Drag callbacks change scrollPosition directly and record velocity,
 * so OnLayout must run every frame for animation, inertia and row placement to happen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A scrolling list along Dimension (0 = x, 1 = y, from the top). Rows come from the data
	/// source (SectionCount, ItemCount, GetItemSpace, CreateItem); only the rows in view exist, the
	/// others are handed back through WillItemDestroy. Positions are in design units.
	/// </summary>
	public class ListControl : Control
	{
		/// <summary>
		/// Used as an index into Vector2 values, so only 0 and 1 work; Place and Step both branch
		/// on whether it is 1.
		/// </summary>
		public int Dimension = 1;
		public ClippingPanel clippingPanel;
		/// <summary>
		/// Decay rate per second for inertia: velocity is multiplied by e^(-scrollFriction*dt), so
		/// with 4 it falls to about 2% of its value after one second.
		/// </summary>
		public float scrollFriction = 4;

		/// <summary>
		/// Distance in design units from the content start to the view start; it may leave [0,
		/// MaxScroll] while dragging or coasting, and OnLayout pulls it back.
		/// </summary>
		protected float scrollPosition;
		/// <summary>
		/// Design units per second, set by OnSlide and spent by OnLayout only while no drag is in
		/// progress.
		/// </summary>
		float velocity;
		/// <summary>
		/// Meaningful only while animating is true; ScrollBySpace builds on it so that consecutive
		/// animated scrolls add up.
		/// </summary>
		float targetPosition;
		bool animating;
		bool dragging;
		/// <summary>
		/// The rows that currently exist, keyed by (section, index); UpdateItems removes a key
		/// before releasing its row.
		/// </summary>
		readonly Dictionary<KeyValuePair<int, int>, Control> items = new Dictionary<KeyValuePair<int, int>, Control>();

		public ListControl()
		{
			MouseControl = true;
		}

		/// <summary>
		/// Data-source hooks with empty defaults for a subclass to override; ContentSize,
		/// ItemOffset and UpdateItems call them for every row, so they run many times per layout.
		/// </summary>
		public virtual int SectionCount()
		{
			return 1;
		}

		public virtual int ItemCount(int section)
		{
			return 0;
		}

		public virtual float GetItemSpace(int section, int index)
		{
			return 0;
		}

		public virtual Control CreateItem(int section, int index)
		{
			return null;
		}

		/// <summary>
		/// Returning false keeps the row's GameObject, deactivated, for the subclass; returning
		/// true lets Release destroy it.
		/// </summary>
		public virtual bool WillItemDestroy(Control ctrl, int section, int index)
		{
			return true;
		}

		public virtual void OnItemClick(int section, int index)
		{
		}

		public override bool IsScrollable()
		{
			return true;
		}

		/// <summary>Visible length along Dimension, in design units.</summary>
		public float InsetedSize {
			get { return get_size(true)[Dimension]; }
		}

		public float ScrollPosition {
			get { return scrollPosition; }
		}

		/// <summary>
		/// Sums every row's space on each read, so MaxScroll, and with it every clamp, costs a full
		/// pass over the data source.
		/// </summary>
		public float ContentSize {
			get {
				float total = 0;
				for (int s = 0; s < SectionCount(); s++)
					for (int i = 0; i < ItemCount(s); i++)
						total += GetItemSpace(s, i);
				return total;
			}
		}

		/// <summary>
		/// Zero when the content fits: content 300 in a view of 500 gives max(0, -200) = 0, so the
		/// list cannot scroll.
		/// </summary>
		float MaxScroll {
			get { return Mathf.Max(0, ContentSize - InsetedSize); }
		}

		/// <summary>
		/// Offset of a row from the content start; for a pair that does not exist the loops finish
		/// and the total content size comes back, which ScrollToPos clamps to MaxScroll.
		/// </summary>
		float ItemOffset(int section, int index)
		{
			float offset = 0;
			for (int s = 0; s < SectionCount(); s++)
				for (int i = 0; i < ItemCount(s); i++) {
					if (s == section && i == index)
						return offset;
					offset += GetItemSpace(s, i);
				}
			return offset;
		}

		/// <summary>Drops every row; they are made again at the next layout.</summary>
		public void ResetContent()
		{
			// Walks a snapshot and then clears the dictionary in one step, so GetItem returns null
			// for every pair and the next UpdateItems creates all visible rows anew.
			foreach (var pair in new List<KeyValuePair<KeyValuePair<int, int>, Control>>(items))
				Release(pair.Value, pair.Key.Key, pair.Key.Value);
			items.Clear();
		}

		void Release(Control item, int section, int index)
		{
			if (item == null)
				return;
			// The hook runs while the row is still active; the row is deactivated either way and
			// destroyed only when the hook returned true.
			bool destroy = WillItemDestroy(item, section, index);
			item.gameObject.SetActive(false);
			if (destroy)
				Destroy(item.gameObject);
		}

		/// <summary>
		/// With clamp false the position may lie outside [0, MaxScroll]; once no drag or animation
		/// is running, OnLayout clamps it. Velocity is zeroed so earlier inertia does not carry on.
		/// </summary>
		public void ScrollToPos(float pos, bool animated, bool clamp = true)
		{
			if (clamp)
				pos = Mathf.Clamp(pos, 0, MaxScroll);
			velocity = 0;
			if (animated) {
				targetPosition = pos;
				animating = true;
			} else {
				scrollPosition = pos;
				animating = false;
			}
		}

		public void ScrollToItem(int section, int index, bool animated = true)
		{
			ScrollToPos(ItemOffset(section, index), animated);
		}

		public void ScrollBySpace(float space, bool animated)
		{
			// Starts from the pending target while an animation runs, so two animated calls of
			// +100 move 200 in total instead of restarting from the current position.
			ScrollToPos((animating ? targetPosition : scrollPosition) + space, animated);
		}

		/// <summary>Whether c is one of the rows in view.</summary>
		public bool IsRow(Control c)
		{
			return items.ContainsValue(c);
		}

		public Control GetItem(int section, int index)
		{
			Control c;
			return items.TryGetValue(new KeyValuePair<int, int>(section, index), out c) ? c : null;
		}

		/// <summary>Section and index of the first row in view; index int.MaxValue when none.</summary>
		public KeyValuePair<int, int> FirstVisibleItem {
			get {
				// (0, int.MaxValue) marks no row; the first key always replaces it, and later keys
				// win by lower section, then lower index.
				KeyValuePair<int, int> first = new KeyValuePair<int, int>(0, int.MaxValue);
				foreach (var key in items.Keys)
					if (first.Value == int.MaxValue || key.Key < first.Key || key.Key == first.Key && key.Value < first.Value)
						first = key;
				return first;
			}
		}

		public override void OnBegin(Vector2 pos)
		{
			// A new touch cancels any animation and inertia, so the list follows the pointer.
			dragging = true;
			animating = false;
			velocity = 0;
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			scrollPosition += Step(deltaPos);
		}

		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
			// Speed of the last slide step in design units per second; a zero deltaTime gives 0
			// rather than dividing by zero.
			velocity = deltaTime > 0 ? Step(deltaPos) / deltaTime : 0;
		}

		public override void OnEnd()
		{
			dragging = false;
		}

		// Dragging up or left moves the rows up or left, that is further down the list.
		float Step(Vector2 deltaPos)
		{
			// Dividing by PixelScale converts pointer movement into design units.
			float d = deltaPos[Dimension] / PixelScale;
			return Dimension == 1 ? d : -d;
		}

		public override void OnClick(Vector2 pos)
		{
			// The first row whose HitTest accepts the point gets the click; only rows in view
			// exist, so nothing off screen can be hit.
			foreach (var pair in items)
				if (pair.Value != null && pair.Value.HitTest(pos)) {
					OnItemClick(pair.Key.Key, pair.Key.Value);
					return;
				}
		}

		public override void OnLayout()
		{
			float dt = Time.deltaTime;
			if (animating) {
				// Moves ten times the remaining distance per second, but at least 1 unit per
				// frame, so it always arrives. For example, 200 away at dt 0.016 steps 32, while
				// 0.5 away steps 1 and snaps onto the target.
				float step = Mathf.Max(1, Mathf.Abs(targetPosition - scrollPosition) * 10 * dt);
				if (Mathf.Abs(targetPosition - scrollPosition) <= step)
					scrollPosition = targetPosition;
				else
					scrollPosition += Mathf.Sign(targetPosition - scrollPosition) * step;
				animating = scrollPosition != targetPosition;
			} else if (!dragging && velocity != 0) {
				scrollPosition += velocity * dt;
				// Frame-rate independent exponential decay; once speed drops under 1 unit per
				// second the coasting stops.
				velocity *= Mathf.Exp(-scrollFriction * dt);
				if (Mathf.Abs(velocity) < 1)
					velocity = 0;
			}
			// Overscroll from a drag or from coasting is corrected in one step, not animated, and
			// any remaining velocity is dropped.
			if (!dragging && !animating) {
				float clamped = Mathf.Clamp(scrollPosition, 0, MaxScroll);
				if (clamped != scrollPosition) {
					scrollPosition = clamped;
					velocity = 0;
				}
			}
			// Rows are placed after this frame's scroll position is settled and before
			// base.OnLayout runs.
			UpdateItems();
			base.OnLayout();
		}

		void UpdateItems()
		{
			float visible = InsetedSize;
			float offset = 0;
			var shown = new HashSet<KeyValuePair<int, int>>();
			int sections = SectionCount();
			for (int s = 0; s < sections; s++) {
				int count = ItemCount(s);
				for (int i = 0; i < count; i++) {
					float space = GetItemSpace(s, i);
					// A row is kept when it overlaps [scrollPosition, scrollPosition + visible).
					// With a view of 500 at scroll 120, a row spanning 100 to 150 is kept, and one
					// spanning 620 to 670 is not.
					if (offset + space > scrollPosition && offset < scrollPosition + visible) {
						var key = new KeyValuePair<int, int>(s, i);
						Control item = GetItem(s, i);
						if (item == null) {
							item = CreateItem(s, i);
							// A null row is skipped and never stored, so CreateItem is asked again
							// on the next layout.
							if (item == null) {
								offset += space;
								continue;
							}
							items[key] = item;
						}
						// Start of the row relative to the view, negative when it is partly
						// scrolled past the leading edge.
						Place(item, offset - scrollPosition, space);
						shown.Add(key);
					}
					offset += space;
				}
			}
			// Iterates a snapshot so entries can be removed; every row not marked shown in this
			// pass leaves items before Release is called.
			foreach (var pair in new List<KeyValuePair<KeyValuePair<int, int>, Control>>(items))
				if (!shown.Contains(pair.Key)) {
					items.Remove(pair.Key);
					Release(pair.Value, pair.Key.Key, pair.Key.Value);
				}
		}

		void Place(Control item, float from, float space)
		{
			// Reparents only when needed and activates a row that arrives inactive.
			if (item.transform.parent != transform)
				item.transform.parent = transform;
			if (!item.gameObject.activeSelf)
				item.gameObject.SetActive(true);
			if (Dimension == 1) {
				// Vertical rows stretch across the width and are pinned by BorderMax.y from the
				// top edge; horizontal rows stretch across the height and are pinned by
				// BorderMin.x from the left.
				item.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.MAX_SIDE };
				item.DesignSize.y = space;
				item.BorderMax.y = from;
			} else {
				item.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.BOTH_SIDE };
				item.DesignSize.x = space;
				item.BorderMin.x = from;
			}
		}
	}
}
