/*
 * Vertical list of infographics rows. UpdateTable instantiates one inactive row per item from a
 * prefab chosen by type, so _rows and _itemsInfo stay index-aligned. SetContent fills keys and
 * values once per update. GetImagesAsync requests textures for the image items and applies them,
 * ignoring results that arrive after the object has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class InfographicsTVList : InfographicsList
	{
		private readonly Dictionary<InfographicsItemType, string> _typeToPrefabName = new Dictionary<InfographicsItemType, string>
		{
			{ InfographicsItemType.Text, "Prefabs/Interface/Info/Infographics/InfographicsTVTextRow" },
			{ InfographicsItemType.Image, "Prefabs/Interface/Info/Infographics/InfographicsSingleImageRow" },
		};

		public InfographicsTVList()
		{
		}

		public override void UpdateTable(IList<InfographicsItemInfo> itemsInfo, string objectName)
		{
			_itemsInfo = itemsInfo;
			_objectName = objectName;

			needsReload = true;

			var list = new List<InfographicsRow>();
			for (int i = 0; i < _itemsInfo.Count; ++i)
			{
				var itemInfo = _itemsInfo[i];
				// Only Text and Image have prefabs; any other type throws here.
				var prefabPath = _typeToPrefabName[itemInfo.Type];
				var go = Instantiate((GameObject)Resources.Load(prefabPath));
				var row = go.GetComponent<InfographicsRow>();
				UIUtils.ChangeStyleRecursively(row.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				row.gameObject.transform.parent = this.transform;
				row.SetActive(false);

				list.Add(row);
			}
			// Stops one short because each text row looks at the next row. The separator is hidden
			// before an image row, and the last row keeps its prefab setting.
			for (int i = 0; i < list.Count - 1; ++i)
			{
				if (list[i] is InfographicsTextRow)
				{
					(list[i] as InfographicsTextRow).IsSeparatorVisible = !(list[i + 1] is InfographicsImageRow);
				}
			}

			// Old rows are destroyed only after the new list has been built.
			DestroyRows();
			_rows = list.ToArray();

			// Cleared so that the next SetContent fills the new rows.
			_IsContentSet = false;
		}

		protected override void SetContent()
		{
			if (_IsContentSet == false)
			{
				_IsContentSet = true;
				int j = 0;
				for (int i = 0; i < _rows.Length; ++i)
				{
					Control row = _rows[i];
					// Row i and item i match because UpdateTable created one row per item, in
					// order.
					var itemInfo = _itemsInfo[j];
					if(itemInfo.Type == InfographicsItemType.Text)
					{
						var textRow = row as InfographicsTextRow;
						InfographicsRow.SetKeyAndValue(textRow.Key, textRow.Value, itemInfo);
					}
					else if (itemInfo.Type == InfographicsItemType.Image)
					{
						var imageRow = row as InfographicsImageRow;
						InfographicsRow.SetKeyAndValue(imageRow.LeftKey, imageRow.LeftValue, itemInfo);
					}

					++j;
				}
			}
		}

		public void LoadImages()
		{
			GetImagesAsync();
		}

		protected override void GetImagesAsync()
		{
			// Captured so that a callback for an earlier object is ignored once UpdateTable has
			// switched to another.
			var objName = _objectName;
			InfographicsProvider.GetImagesAsync(_objectName
				, _itemsInfo.Where(x => x.Type == InfographicsItemType.Image).Select(x => x.Name)
				, PixelScale
				, texMap => 
				{
					if (objName != _objectName || _rows == null)
					{
						return;
					}

					if (texMap == null)
					{
						// A null map means the load failed; replacing it with an empty map makes
						// every image row show its error state.
						texMap = new Dictionary<string, Texture2D>();
					}
					int j = 0;
					for (int i = 0; i < _rows.Length; ++i)
					{
						Control row = _rows[i];
						var itemInfo = _itemsInfo[j];
						if (itemInfo.Type == InfographicsItemType.Image)
						{
							Texture2D leftTexture = null;
							texMap.TryGetValue(itemInfo.Name, out leftTexture);

							var imageRow = row as InfographicsImageRow;
							if(leftTexture != null)
							{
								Dispatcher.Add(() => { imageRow.Layout(imageRow.parent); });
							}
							if (leftTexture != null)
							{
								imageRow.SetLeftContentVisible();

								Dispatcher.Add(() => { InfographicsImageRow.SetSpriteImage(imageRow.LeftImage, leftTexture); });
							}
							else
							{
								imageRow.SetLeftErrorVisible();
							}
							
						}

						++j;
					}
				});
		}
	}
}
