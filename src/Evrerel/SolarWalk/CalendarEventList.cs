/*
 * A scrolling list of CalendarEvent rows of fixed height, built from CalendarEventItemView cells.
 * Cells leaving view are kept in a queue for reuse rather than destroyed. Setting Events, or a
 * different Formatter, resets the content and scrolls to the top. Row clicks raise ItemClicked
 * with the row index.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class CalendarEventList : ListControl
	{
		#region Constants
		protected const int ITEM_HEIGHT = 48; 
		#endregion

		#region Serialized properties
		[SerializeField] private GameObject _itemPrefab;
		#endregion

		private IList<CalendarEvent> _events;
		private ICalendarFormatter _formatter;

		public event System.EventHandler<CalendarListItemClickedEventArgs> ItemClicked;
		public event System.EventHandler<CalendarListItemClickedEventArgs> ItemInfoClicked;

		/// <summary>
		/// Cells kept by WillItemDestroy wait here for CreateItem; OnDestroy destroys the ones left
		/// over.
		/// </summary>
		private Queue<CalendarEventItemView> _itemCache = new Queue<CalendarEventItemView>();

		#region Properties
		public virtual IList<CalendarEvent> Events
		{
			get { return _events; }
			set
			{
				_events = value;
				ResetContent();
				ScrollToPos(0f, false, false);
			}
		}

		public ICalendarFormatter Formatter
		{
			get
			{
				return _formatter;
			}
			set
			{
				// Reassigning the same formatter skips the reset and scroll.
				if (_formatter == value) return;
				_formatter = value;
				ResetContent();
				ScrollToPos(0f, false, false);
			}
		}

		public bool AreIconsHidden { get; set; }
		#endregion

		#region MonoBehaviour contract
		void OnDestroy()
		{
			foreach (CalendarEventItemView cell in _itemCache)
			{
				Destroy(cell.gameObject);
			}
			_itemCache.Clear();
		}
		#endregion

		#region ListControl contract
		public override int ItemCount(int section)
		{
			// A null list shows zero rows.
			return _events == null ? 0 : _events.Count;
		}

		public override float GetItemSpace(int section, int index)
		{
			return ITEM_HEIGHT;
		}

		public override Control CreateItem(int section, int index)
		{
			CalendarEventItemView item = null;
			if (_itemCache.Count > 0)
			{
				item = _itemCache.Dequeue();
			}
			else
			{
				item = Instantiate(_itemPrefab).GetComponent<CalendarEventItemView>();
			}

			item.IconHidden = AreIconsHidden;
			// Without data, a reused cell keeps the text from its earlier row.
			CalendarEvent data = _events == null || index >= _events.Count ? null : _events[index];
			if (data != null)
			{
				// Formatter must be set before rows with data are built; UpdateData sets it before
				// Events.
				item.Text = Formatter.FormatName(data);
				item.Comment = Formatter.FormatDate(data);
				item.SetIcon(Formatter.GetIcon(data, PixelScale));
				item.IsGrayedOut = Formatter.IsGrayedOut(data);
			}
			
			// Assigns with = so a reused cell drops the handler bound to its earlier index.
			item.OnButtonClick = _ => OnItemClicked(index);

			UIUtils.ChangeStyleRecursively(item.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			return item;
		}

		public override bool WillItemDestroy(Control ctrl, int section, int index)
		{
			CalendarEventItemView itemView = ctrl as CalendarEventItemView;
			if (itemView != null)
			{
				#region Optimisation
				// Keeps the cell for reuse and returns false; controls of any other type return
				// true.
				_itemCache.Enqueue(itemView);
				return false;
				#endregion
			}
			return true;
		}
		#endregion

		#region ListControl overrides
		public override void OnItemClick(int section, int index)
		{
			base.OnItemClick(section, index);
			OnItemClicked(index);
		}
		#endregion

		#region Events
		protected void OnItemClicked(int index)
		{
			// With no subscribers, neither the click sound nor the event happens.
			if (ItemClicked != null)
			{
				Audio.PlayClick();
				ItemClicked(this, new CalendarListItemClickedEventArgs(index));
			}
		}

		protected void OnItemInfoClicked(int index)
		{
			if (ItemInfoClicked != null)
			{
				Audio.PlayClick();
				ItemInfoClicked(this, new CalendarListItemClickedEventArgs(index));
			}
		}
		#endregion
	}
}
