using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// The store's list: one row per product not bought yet, the base unlock and then the premium
	/// one. Owners of the first app get premium at the sale price, shown against the full one.
	/// Rows are store buttons (PremiumButton, or PremiumButtonUnlimSale for the crossed-out price)
	/// from the item prefab; a tap buys.
	/// </summary>
	public class PremiumViewList : ListControl
	{
		[SerializeField]
		GameObject _itemPrefab;
		[SerializeField]
		float _itemSpace = 64;

		List<string> Products()
		{
			StoreManager store = StoreManager.Instance;
			List<string> products = new List<string>();
			if (!store.HasBaseAccess)
				products.Add(store.GetUnlockBaseID());
			if (!store.HasPremiumAccess)
				products.Add(StoreManager.HasFirstSolarInstalled ? store.GetUnlockPremiumIDforSLW1() : store.GetUnlockPremiumID());
			return products;
		}

		public override int ItemCount(int section)
		{
			return Products().Count;
		}

		public override float GetItemSpace(int section, int index)
		{
			return _itemSpace;
		}

		public override Control CreateItem(int section, int index)
		{
			string id = Products()[index];
			PremiumButton item = ((GameObject)Instantiate(_itemPrefab)).GetComponent<PremiumButton>();
			item.transform.parent = transform;
			PremiumButtonUnlimSale sale = item as PremiumButtonUnlimSale;
			if (sale != null && id == StoreManager.Instance.GetUnlockPremiumIDforSLW1())
				sale.CrossStoreId = StoreManager.Instance.GetUnlockPremiumID();
			item.StoreId = id;
			UIUtils.ChangeStyleRecursively(item.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			return item;
		}
	}
}
