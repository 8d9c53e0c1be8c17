/*
 * Shows a store product as a button: assigning StoreId fills the title and price labels from
 * StoreManager and attaches a click handler that plays a click, logs an analytics event and buys
 * the product. Start repeats that setup for an id the component already holds when it starts,
 * clearing OnButtonClick first so one click buys only once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evrerel.Interface
{
	public class PremiumButton : Button
	{
		protected string _storeId;
		[SerializeField]
		protected SpriteText _title;
		[SerializeField]
		protected SpriteText _price;
		/// <summary>
		/// This is read only while the price text is built, so set it before StoreId; a price "X"
		/// then shows as "X*".
		/// </summary>
		public bool astericsEnabled = false;
		
		public string StoreId {
			get {
				return _storeId;
			}
			set
			{
				// Assigning the same id does nothing, so the labels and handler are not rebuilt;
				// OnButtonClick is reset so the previous product's handler cannot fire as well.
				if (value != _storeId)
				{
					OnButtonClick = null;
					_storeId = value;

					if (_title != null)
					{
						_title.Text = string.Empty;
						if (_storeId != null)
						{
							// Titles are localized from the "store" table, while prices go through
							// the default one.
							string text = StoreManager.Instance.GetTitle(_storeId);
							if (text != null)
								_title.Text = Localization.Localize(text, "store");
						}
					}

					if (_price != null)
					{
						_price.Text = string.Empty;
						if (_storeId != null)
						{
							string price = StoreManager.Instance.PriceForProduct(_storeId);
							if (price != null)
								_price.Text = Localization.Localize(price) + (astericsEnabled ? "*" : string.Empty);
						}
					}

					OnButtonClick += x =>
					{
						Audio.PlayClick();
						FlurryAgent.Instance.logEvent("Store item button clicked", new Dictionary<string, string>(){{"Item", _storeId}});
						StoreManager.Instance.BuyProduct(_storeId);
					};
				}
			}
		}

		// Use this for initialization
		protected void Start() {

			// make sure that events not doubled
			if (!String.IsNullOrEmpty(StoreId))
			{
				OnButtonClick = null;
			if(_title != null)
				{
					_title.Text = string.Empty;
					string text = StoreManager.Instance.GetTitle(StoreId);
					if(text != null)
						_title.Text = Localization.Localize(text, "store");
				}

				// As in the setter, _price is checked for null here.
				if(_price != null)
				{
					_price.Text = string.Empty;
					string price = StoreManager.Instance.PriceForProduct(StoreId);
					if(price != null)
						_price.Text = Localization.Localize(price) + (astericsEnabled ? "*" : string.Empty);
				}

				OnButtonClick += x =>
				{
					FlurryAgent.Instance.logEvent("Store item button clicked", new Dictionary<string, string>(){{"Item", StoreId}});
					Audio.PlayClick();
					StoreManager.Instance.BuyProduct(StoreId);
				};

			}
		}
	}
}
