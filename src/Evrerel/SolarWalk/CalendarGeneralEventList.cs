/*
 * Adds a today row to the event list at TodayIndex and scrolls to a chosen row. When TodayIndex is
 * 0 or more the list reports one extra slot; CreateItem hands out an inactive dummy control for
 * that slot and shifts later slots back by one to reach real events. The real row, made from
 * _todayPrefab, is placed in OnLayout, either on its slot or pinned to an edge. Setting Events,
 * TodayIndex or InitialViewIndex starts a coroutine that scrolls once the frame ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class CalendarGeneralEventList : CalendarEventList
	{
		[SerializeField]
		GameObject _todayPrefab;
		CalendarTodayRow _todayControl;
		Control _dummyRow;

		int _initialViewIndex = -1;
		int _todayIndex = -1;

		/// <summary>
		/// Creates the today row on demand, so the buttons can be wired before the first layout.
		/// </summary>
		public Button CurrentTimeButton
		{
			get
			{
				InitTodayControl();
				return _todayControl.currentTimeButton;
			}
		}
		public Button TimePickerButton
		{
			get
			{
				InitTodayControl();
				return _todayControl.timePickerButton;
			}
		}

		void InitTodayControl()
		{
			if (_todayControl != null)
				return;

			_todayControl = Instantiate(_todayPrefab).GetComponent<CalendarTodayRow>();
			_todayControl.transform.parent = transform;
		}

		/// <summary>
		/// Placeholder control returned for the today slot; the visible today row is positioned
		/// separately in OnLayout.
		/// </summary>
		void InitDummyRow()
		{
			if (_dummyRow != null)
				return;

			var go = new GameObject("DummyRow");
			_dummyRow = go.AddComponent<Control>();
			go.transform.parent = transform;
			go.SetActive(false);
		}

		public int InitialViewIndex
		{
			get { return _initialViewIndex; }
			set
			{
				_initialViewIndex = value;
				ScrollToInitialViewIndex();
			}
		}

		public int TodayIndex
		{
			get { return _todayIndex; }
			set
			{
				// An unchanged value skips the content reset and scroll.
				if (_todayIndex == value)
					return;

				_todayIndex = value;
				ResetContent();
				ScrollToInitialViewIndex();
			}
		}

		public override IList<CalendarEvent> Events
		{
			set
			{
				base.Events = value;
				ResetContent();
				ScrollToInitialViewIndex();
			}
		}

		void OnDestroy()
		{
			if (_dummyRow != null)
			{
				_dummyRow.transform.parent = null;
				_dummyRow = null;
			}
		}

		public override void OnLayout()
		{
			base.OnLayout();

			if (_todayIndex >= 0)
			{
				InitTodayControl();

				var size = get_size(true);

				var item = GetItem(0, _todayIndex);
				// The row follows its slot only while that slot's BorderMax.y is between 0 and
				// size.y minus the row height; otherwise it is pinned to size.y minus its height
				// when the first visible item comes before today, or to zero when it does not. If
				// FirstVisibleItem is int.MaxValue, the row stays where it was.
				if ((item != null) && (item.BorderMax.y >= 0) && (item.BorderMax.y < size.y - _todayControl.DesignSize.y))
				{
					_todayControl.BorderMax = item.BorderMax;
				}
				else
				{
					var firstVisItem = FirstVisibleItem;
					if (firstVisItem.Value != int.MaxValue)
					{
						if (firstVisItem.Value < _todayIndex)
							_todayControl.BorderMax = new Vector2(0, size.y - _todayControl.DesignSize.y);
						else
							_todayControl.BorderMax = Vector2.zero;
					}
				}
			}
		}

		public override int ItemCount(int section)
		{
			// Example: 10 events with TodayIndex 4 give 11 slots.
			return base.ItemCount(section) + (_todayIndex < 0 ? 0 : 1);
		}

		public override float GetItemSpace(int section, int index)
		{
			if (index == _todayIndex)
			{
				InitTodayControl();
				return _todayControl.DesignSize.y;
			}

			return base.GetItemSpace(section, index);
		}

		public override Control CreateItem(int section, int index)
		{
			// With TodayIndex 4: slot 3 shows event 3 without a separator, slot 4 is the dummy,
			// and slot 6 shows event 5.
			int realIndex = index;
			bool doShowSeparator = true;
			if (_todayIndex >= 0)
			{
				if (index > _todayIndex)
					realIndex--;
				else if (index == _todayIndex)
				{
					InitDummyRow();
					return _dummyRow;
				}
				else if (index == _todayIndex - 1)
				{
					doShowSeparator = false;
				}
			}

			var item = base.CreateItem(section, realIndex) as CalendarEventItemView;

			if ((item != null) && (item.Separator.gameObject.activeSelf != doShowSeparator))
				item.Separator.gameObject.SetActive(doShowSeparator);

			return item;
		}

		public override bool WillItemDestroy(Control ctrl, int section, int index)
		{
			// For the today slot, returns false without consulting the base class.
			if (index == _todayIndex)
				return false;

			return base.WillItemDestroy(ctrl, section, index);
		}

		void ScrollToInitialViewIndex()
		{
			// An inactive list starts no coroutine, so no scroll happens until the next set.
			if (gameObject.activeInHierarchy)
				StartCoroutine(ScrollToInitialViewIndexCoroutine());
		}

		IEnumerator ScrollToInitialViewIndexCoroutine()
		{
			yield return new WaitForEndOfFrame();

			var events = Events;

			if (events == null)
				yield break;

			// Any initial index greater than _todayIndex is moved one slot down to account for the
			// today row.
			var index = _initialViewIndex;
			if (index > _todayIndex)
				index++;

			if (index >= 0)
			{
				// Example: a height of 600 gives (600 + 24) / 96 = 6, so slot 21 becomes 15,
				// clamped to between 0 and the event count.
				index -= ((int)get_size(true).y + 24) / 96;
				index = Mathf.Clamp(index, 0, events.Count);

				ScrollToItem(0, index, false);
			}
		}
	}
}
