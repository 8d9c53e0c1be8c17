using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky.Atlas;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The info panel's atlas page: the named surface features of the body, by name, each row
	/// with the feature's place and size. Tapping a row raises OnAtlasItemSelected.
	/// </summary>
	public class AtlasView : ListControl
	{
		const string ItemPrefab = "Prefabs/Interface/ListItem";

		public delegate void OnAtlasItemSelectedDelegate(FeatureData item);
		public event OnAtlasItemSelectedDelegate OnAtlasItemSelected;

		AtlasProvider _provider;
		List<FeatureData> _features = new List<FeatureData>();
		List<AtlasItem> _items = new List<AtlasItem>();

		public void SetAtlasProvider(AtlasProvider provider)
		{
			_provider = provider;
		}

		/// <summary>
		/// Fills the list with the features of the body named by tag; radius (km) gives their sizes.
		/// Markers of scenes are left out, as on the surface.
		/// </summary>
		public void Prepare(string tag, double radius)
		{
			_features.Clear();
			_items.Clear();
			PlanetAtlas atlas = _provider.GetAtlas(tag);
			for (int i = 0; i < atlas.FeatureDataCount; i++) {
				FeatureData d = atlas.GetFeatureDataByIndex(i);
				if (d.kind == 0 && d.name.StartsWith("Scene"))
					continue;
				_features.Add(d);
			}
			_features.Sort((x, y) => string.Compare(x.name, y.name, System.StringComparison.CurrentCulture));

			foreach (FeatureData d in _features) {
				double lon, lat;
				MathEx.DecartToLonLatDeg(d.loc, out lon, out lat);
				if (lon < 0)
					lon += 360;
				AtlasItem item = new AtlasItem();
				item.Title = d.name;
				item.Comment = string.Format("{0:0.0}°{1} {2:0.0}°E, {3:0} {4}", Mathf.Abs((float)lat), lat < 0 ? "S" : "N", lon,
					d.drawSize * radius, Localization.Localize("kmeter"));
				_items.Add(item);
			}

			ResetContent();
			ScrollToPos(0, false);
		}

		public override int ItemCount(int section)
		{
			return _items.Count;
		}

		public override float GetItemSpace(int section, int index)
		{
			return 48;
		}

		public override Control CreateItem(int section, int index)
		{
			ListItem row = ((GameObject)Instantiate(Resources.Load(ItemPrefab))).GetComponent<ListItem>();
			row.transform.parent = transform;
			row.Text = _items[index].Title;
			row.Comment = _items[index].Comment;
			row.TextColorTag = "cellTextColor";
			row.CommentColorTag = "cellBottomTextColor";
			row.OnButtonClick = who => OnItemClick(section, index);
			UIUtils.ChangeStyleRecursively(row.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			return row;
		}

		public override void OnItemClick(int section, int index)
		{
			Audio.PlayClick();
			if (OnAtlasItemSelected != null)
				OnAtlasItemSelected(_features[index]);
		}
	}
}
