/*
 * Scrolling list of calendar categories, one fixed-height row each. Rows are built by CreateItem,
 * which takes a pooled CalendarCategoryItemView from a queue or instantiates the prefab. It fills
 * the row through the Formatter and wires both buttons to the row's index. When the list would
 * destroy a row, WillItemDestroy queues it for reuse instead. Clicks on a row or its detail button
 * raise ItemClicked or ItemDetailClicked carrying the index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Download;
using Evrerel.Cache;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{

	public class CalendarCategoryList : ListControl {
	
		const int ITEM_HEIGHT = 48;
		
		#region Serialized Attributes
		
		[SerializeField]
		GameObject _itemPrefab;
		
		#endregion
		
		#region Properties
		
		/// Categories for filtering list
		IList<CalendarCategory> _categories;
		public IList<CalendarCategory> Categories
		{
			get
			{
				return _categories;
			}
			set
			{
				// Assigning the same list again does nothing; a new list rebuilds the rows and
				// jumps back to the top.
				if( _categories == value ) return;
				_categories = value;
				
				ResetContent();
				ScrollToPos( 0, false );
			}
		}
		
		ICalendarFormatter _formatter;
		public ICalendarFormatter Formatter
				{ get
					{
						return _formatter;
					
					}
					set
					{
						if( _formatter == value ) return;
						_formatter = value;
						
						ResetContent();
						ScrollToPos( 0, false );
					}
				}
		
		#endregion

		#region Events
		
		public event EventHandler<CalendarListItemClickedEventArgs> ItemClicked;
		public event EventHandler<CalendarListItemClickedEventArgs> ItemDetailClicked;
		
		#endregion
		
		/// <summary>
		/// Rows the list has released; they stay alive for reuse and are destroyed only in
		/// OnDestroy.
		/// </summary>
		Queue<CalendarCategoryItemView> _itemCache = new Queue<CalendarCategoryItemView>();
		
		#region MonoBehaviour
		
		void OnDestroy()
		{
			// Pooled rows are no longer owned by the list, so their handlers are dropped and their
			// game objects destroyed here.
			foreach( CalendarCategoryItemView item in _itemCache )
			{
				item.OnButtonClick = null;
				item.DetailButton.OnButtonClick = null;
				Destroy(item.gameObject);
			}
			
			_itemCache.Clear();
		}
		
		#endregion

		#region ListControl Implementation
		
		public override int ItemCount (int section)
		{
			return _categories == null ? 0 : _categories.Count;
		}
		
		public override float GetItemSpace (int section, int index)
		{
			return ITEM_HEIGHT;
		}
		
		public override Control CreateItem(int section, int index)
		{
			CalendarCategoryItemView itemView = null;
			if( _itemCache.Count > 0)
			{
				itemView = _itemCache.Dequeue();
			}
			else
			{
			itemView = GameObject.Instantiate<GameObject>(_itemPrefab).GetComponent<CalendarCategoryItemView>();
			}
			
			// An index past the end or a null list leaves the row's text and icon unchanged.
			CalendarCategory category = _categories == null || index >= _categories.Count ? null : _categories[index];
			if( category != null )
			{
				itemView.Text = Formatter.FormatName( category );
				itemView.SetIcon( Formatter.GetIcon( category, PixelScale ));
			}
			Evrerel.Interface.UIUtils.ChangeStyleRecursively( itemView.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey );
			
			// Handlers are reassigned on every reuse, so a pooled row reports the index of its
			// current position rather than the one it had before.
			itemView.OnButtonClick = delegate (Button b) {OnItemClicked(index); };
			itemView.DetailButton.OnButtonClick = delegate (Button b) {OnItemDetailClicked(index);};
			
			return itemView;
		}
		
		public override bool WillItemDestroy (Control ctrl, int section, int index)
		{
			if( ctrl is CalendarCategoryItemView ) {
				// Returning false tells the list not to destroy the row, since it is now held in
				// the pool; other controls return true and are destroyed.
				_itemCache.Enqueue( ctrl as CalendarCategoryItemView );
				return false;
			}
			
			return true;
		}
		
		public override void OnItemClick (int section, int index)
		{
			base.OnItemClick (section, index);
			OnItemClicked(index);
		}
		
		#endregion
		
		protected void OnItemClicked(int index)
		{
			// The click sound plays only when someone is subscribed, so an unobserved click is
			// silent.
			if( ItemClicked != null )
			{
				Audio.PlayClick();
				ItemClicked(this, new CalendarListItemClickedEventArgs(index));
			}
		}
		
		protected void OnItemDetailClicked(int index)
		{
			if( ItemDetailClicked != null )
			{
				Audio.PlayClick();
				ItemDetailClicked(this, new CalendarListItemClickedEventArgs(index));
			}
		}
		
	}
	
}
