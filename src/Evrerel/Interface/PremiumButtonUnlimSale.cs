/*
 * Adds a sale display to the product button: CrossStoreId names a second product whose price fills
 * the crossed-price label, and Start compares that price with the current product's price to fill
 * a discount label and show or hide a star. Only Start computes the discount, so changing
 * CrossStoreId later updates just the crossed price.
 */
using UnityEngine;
using System;

namespace Evrerel.Interface
{
	public class PremiumButtonUnlimSale : PremiumButton {

		protected string _crossStoreId;
		[SerializeField]
		protected SpriteText _priceCross;
		[SerializeField]
		protected SpriteText _discount;
		[SerializeField]
		protected Control _star;


		public string CrossStoreId {
			get {
				return _crossStoreId;
			}
			set
			{
				if (value != _crossStoreId)
				{	
					_crossStoreId = value;
					if (_priceCross != null)
					{
						_priceCross.Text = string.Empty;
						string price = StoreManager.Instance.PriceForProduct(_crossStoreId);
						if (price != null)
							_priceCross.Text = Localization.Localize(price);
					}
				}
			}
		}
		
		// Use this for initialization
		protected void Start() {
			// Runs the base setup of title, price and purchase handler before the sale fields are
			// added.
			base.Start();
			
			if (!String.IsNullOrEmpty(CrossStoreId))
			{
				if (_priceCross != null) _priceCross.Text = string.Empty;
				string price = StoreManager.Instance.PriceForProduct(CrossStoreId);
				if(price != null && _priceCross != null) _priceCross.Text = Localization.Localize(price);

				string priceNow = StoreManager.Instance.PriceForProduct(StoreId);
				string sale = StoreUtils.GetDiscountString(price, priceNow);
				if (_star != null)
				{
					// The star is shown only when GetDiscountString returns a non-empty result.
					if (string.IsNullOrEmpty(sale)) _star.SetActive(false);
					else _star.SetActive(true);
				}

				if (_discount != null)
				{
					_discount.Text = "-" + sale;
				}
				
			}
		}
	}
}
