/*
 * Scrolling list that turns infographics item infos into row controls: each text item gets its own
 * row, and consecutive image items are paired two per row. UpdateTable builds fresh inactive rows
 * and marks the list for reload. The next OnLayout fills row texts once through SetContent, which
 * also requests images for the current object asynchronously. When textures arrive, each image
 * side shows content or error and the textures are fitted on the dispatcher. The rows array is
 * owned here and freed with its textures by DestroyRows.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;

namespace Evrerel.SolarWalk
{
	public class InfographicsList : ListControl
	{
        #region Private fields

        //Must be approx, because will be measured real size after setup data to except overlaping
        private readonly Dictionary<InfographicsItemType, int> _typeToHeight = new Dictionary<InfographicsItemType, int>
        {
            {InfographicsItemType.Text, 40},
            {InfographicsItemType.Image, 202},
        };

        /// <summary>
        /// Resources path of the row prefab per item type; an item type missing here throws in
        /// UpdateTable.
        /// </summary>
        private readonly Dictionary<InfographicsItemType, string> _typeToPrefabName = new Dictionary<InfographicsItemType, string>
        {
            {InfographicsItemType.Text, "Prefabs/Interface/Info/Infographics/InfographicsTextRow"},
            {InfographicsItemType.Image, "Prefabs/Interface/Info/Infographics/InfographicsImageRow"},
        };

        protected IList<InfographicsItemInfo> _itemsInfo;
        protected InfographicsRow[] _rows;
        protected bool _IsContentSet = false;
        protected string _objectName;

        /// <summary>
        /// Two cells fit in 598 units; CreateItem passes any list width beyond that to the row.
        /// </summary>
        const int MAX_CELL_WIDTH = 299;

        /// <summary>
        /// Set by UpdateTable so the next OnLayout resets the list content once.
        /// </summary>
        protected bool needsReload = false;
        /// <summary>
        /// Last laid-out size; a change triggers a content reset and a scroll to the top.
        /// </summary>
        private Vector2 prevSize = Vector2.zero;
        #endregion

        #region Public fields

        public Action OnItemClickAction;

        #endregion

        #region Unity lifecycle
        void OnDestroy()
        {
            DestroyRows();
        }
        #endregion

            #region ListControl overriden methods

        public override int ItemCount(int section)
		{
			return _rows.Length;
        }
        
		public override float GetItemSpace(int section, int index)
		{
            // Text rows report their measured height at the current width, starting from the 40
            // estimate; image rows report a fixed 202, and any other row 0.
            var row = _rows[index];

            if (row is InfographicsTextRow)
            {
                var textRow = row as InfographicsTextRow;
                textRow.SetExpectedWidth(size.x);
                return (float)textRow.CalcHeight(_typeToHeight[InfographicsItemType.Text]);
            }
            if (row is InfographicsImageRow)
            {
                return _typeToHeight[InfographicsItemType.Image];
            }
            return 0;
		}

		public override Control CreateItem(int section, int index)
		{
			var item = _rows[index];
            var x = size.x;
            // For example, a width of 700 gives a diff of 102; lists narrower than 598 give a
            // negative value.
            var diff = (int)(x - MAX_CELL_WIDTH * 2);
            item.SetBordersForExtraSpace(diff);

            // Deferred so the row's image UVs are recomputed after it is placed; text rows cast to
            // null and are skipped.
            Dispatcher.Add(() =>
            {
                ReApplyImages(item as InfographicsImageRow);
            });
			return item;
		}


        public override void OnLayout()
        {
            // Nothing to lay out until UpdateTable has been called.
            if (_itemsInfo == null) return;
            // Fills row texts only on the first layout after UpdateTable.
            SetContent();
            if (needsReload)
            {
                ResetContent();
                needsReload = false;
            }
            if (prevSize != this.size)
            {
                prevSize = this.size;
                ResetContent();
                ScrollToItem(0, 0);
            }
            base.OnLayout();
        }
        #endregion

            #region Public Methods
        public virtual void UpdateTable(IList<InfographicsItemInfo> itemsInfo, string objectName)
        {
            _itemsInfo = itemsInfo;
            _objectName = objectName;
            needsReload = true;

            // Uses the same pairing as SetContent and GetImagesAsync: [Text, Image, Image, Image,
            // Text] makes rows Text, Image (items 1 and 2), Image (item 3 alone), Text. The i--
            // lets a non-image item after a lone image get its own row.
            var rows = new List<InfographicsRow>();
            for (int i = 0; i < _itemsInfo.Count; i++)
            {
                var item = _itemsInfo[i];
                var prefabName = _typeToPrefabName[item.Type];
                var prefab = (GameObject)Resources.Load(prefabName);
                var rowGO = Instantiate(prefab) as GameObject;
                var row = rowGO.GetComponent<InfographicsRow>();
                UIUtils.ChangeStyleRecursively(row.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                // Rows start inactive as children of the list; CreateItem hands them out by index.
                row.gameObject.transform.parent = transform;
                row.SetActive(false);
				rows.Add (row);

                if (item.Type == InfographicsItemType.Image)
                {
                    i++;
                    if (i < _itemsInfo.Count && _itemsInfo[i].Type != InfographicsItemType.Image)
                        i--;
                }
			}

            // A text row hides its separator when an image row follows; the last row keeps its
            // prefab setting.
            for (int i = 0; i < rows.Count - 1; i++)
            {
                if (rows[i] is InfographicsTextRow)
                    (rows[i] as InfographicsTextRow).IsSeparatorVisible = !(rows[i + 1] is InfographicsImageRow);
            }

            // Old rows and their textures are freed only after the new set is built; clearing
            // _IsContentSet makes the next OnLayout refill the texts.
            DestroyRows();
			_rows = rows.ToArray();
            _IsContentSet = false;
		}

		public override bool WillItemDestroy(Control ctrl, int section, int index)
		{
			// Returns false for every item; rows are destroyed only through DestroyRows.
			return false;
        }
        
        public override void OnEnableImplEvrerel()
        {
            clippingPanel.SetActive(true);
            base.OnEnableImplEvrerel();

            // After enabling, image UVs are recomputed on the dispatcher from the textures already
            // on the row materials.
            Dispatcher.Add(()=>
            {
                if (_rows != null)
                {
                    foreach (var row in _rows)
                    {
                        ReApplyImages(row as InfographicsImageRow);
                    }
                }
            });
        }

        public override void OnDisableImplEvrerel()
        {
            clippingPanel.SetActive(false);
            base.OnDisableImplEvrerel();
        }

        public override void OnItemClick(int section, int index)
        {
            if (OnItemClickAction != null)
            {
                OnItemClickAction();
            }
        }

        public void UnloadContent()
        {
            DestroyRows();
        }

        #endregion
        #region Protected Methods

        protected virtual void SetContent()
		{
			if (!_IsContentSet)
			{
				_IsContentSet = true;

                // i counts rows and j counts items; j takes an extra step for each paired image,
                // so both stay aligned with the rows UpdateTable built.
                for (int i = 0, j = 0; i < _rows.Length; ++i, ++j)
				{
                    var control = _rows[i];
                    var itemInfo = _itemsInfo[j];
                    if (itemInfo.Type == InfographicsItemType.Text)
                    {
                        var row = control as InfographicsTextRow;
                        InfographicsRow.SetKeyAndValue(row.Key, row.Value, itemInfo);
                    }
                    else if (itemInfo.Type == InfographicsItemType.Image)
                    {
                        InfographicsItemInfo itemInfoSecond = null;

                        j++;
                        if (j < _itemsInfo.Count)
                        {
                            itemInfoSecond = _itemsInfo[j];
                            if (itemInfoSecond.Type != InfographicsItemType.Image)
                            {
                                Debug.LogError("InfographicsList.SetContent: Wrong item info type for the second image in row(" + i + "). ");
                                itemInfoSecond = null;
                                j--;
                            }
                        }
                        else
                        {
                            // A lone image at the end gets a null right info; the error is logged
                            // and the row is still filled.
                            Debug.LogError("InfographicsList.SetContent: No info for the second image in row(" + i + "). ");
                        }

                        var imageRow = control as InfographicsImageRow;
                        InfographicsRow.SetKeyAndValue(imageRow.LeftKey as SpriteText, imageRow.LeftValue as SpriteText, itemInfo);
                        InfographicsRow.SetKeyAndValue(imageRow.RightKey as SpriteText, imageRow.RightValue as SpriteText, itemInfoSecond);
                    }
                }

                GetImagesAsync();
            }
		}

        protected virtual void GetImagesAsync()
        {
            // Object name at request time; the callback drops the results if the table was rebuilt
            // for another object or the rows were destroyed.
            var objName = _objectName;
            InfographicsProvider.GetImagesAsync(_objectName, _itemsInfo.Where(x => x.Type == InfographicsItemType.Image).Select(x=>x.Name), PixelScale,
                (IDictionary<string, Texture2D> texMap) =>
            {
                if (objName != _objectName || _rows == null) return;
                if (texMap == null)
                {
                    // A null map counts as empty, so every image side switches to its error state.
                    texMap = new Dictionary<string, Texture2D>();
                }
                
                for (int i = 0, j = 0; i < _rows.Length; ++i, ++j)
                {
                    var control = _rows[i];
                    var itemInfo = _itemsInfo[j];
                    if (itemInfo.Type == InfographicsItemType.Image)
                    {
                        InfographicsItemInfo itemInfoSecond = null;

                        j++;
                        if (j < _itemsInfo.Count) //check for a pair image
                        {
                            itemInfoSecond = _itemsInfo[j];
                            if (itemInfoSecond.Type != InfographicsItemType.Image)
                            {
                                itemInfoSecond = null;
                                j--;
                            }
                        }

                        Texture2D leftTexture = null;
                        Texture2D rightTexture = null;
                        texMap.TryGetValue(itemInfo.Name, out leftTexture);
                        if (itemInfoSecond != null)
                        {
                            texMap.TryGetValue(itemInfoSecond.Name, out rightTexture);
                        }

                        var imageRow = control as InfographicsImageRow;
                        //recalc the layout if any image was loaded
                        if (leftTexture != null || rightTexture != null)
                        {
                            Dispatcher.Add(()=>
                          {                          
                            imageRow.Layout(imageRow.parent);
                          });
                        }


                        // Visibility switches immediately, while the texture fit is deferred to
                        // the dispatcher. A side without a texture, including the empty right side
                        // of a lone image, shows its error.
                        if (leftTexture != null)
                        {
                            imageRow.SetLeftContentVisible();
                            Dispatcher.Add(() =>
								{
									InfographicsImageRow.SetSpriteImage(imageRow.LeftImage, leftTexture);
								});
                        }
                        else
                        {
                            imageRow.SetLeftErrorVisible();
                        }

                        if (rightTexture != null)
                        {
                            imageRow.SetRightContentVisible();
                            Dispatcher.Add(() =>
								{
									InfographicsImageRow.SetSpriteImage(imageRow.RightImage, rightTexture);
								});
                        }
                        else
                        {
                            imageRow.SetRightErrorVisible();
                        }
                    }
		        }
            });            
        }

        static void ReApplyImages(InfographicsImageRow imageRow)
        {
            if (imageRow == null)
                return;
            ReApplyImage(imageRow.LeftImage);
            ReApplyImage(imageRow.RightImage);
        }
        /// <summary>
        /// Refits the sprite to the texture already on its shared material; does nothing without a
        /// renderer, a material or a texture.
        /// </summary>
        static void ReApplyImage(Sprite sprite)
        {
            if (sprite == null) return;

            MeshRenderer meshRendererAsset = sprite.GetComponent<MeshRenderer>();
            if (meshRendererAsset == null) return;

            Material material = meshRendererAsset.sharedMaterial;
            if (material == null) return;

            var texture = material.mainTexture as Texture2D;

            InfographicsImageRow.SetSpriteImage(sprite, texture);
        }


        protected void DestroyRows()
        {
            if (_rows != null)
            {
                for (int i = 0; i < _rows.Length; ++i)
                {
                    var row = _rows[i];
                    row.UnloadAssets();
                    Destroy(row.gameObject);
                }       
                // Runs after all rows are destroyed so that assets no longer referenced can be
                // released; _rows stays null until the next UpdateTable.
                Resources.UnloadUnusedAssets();
                _rows = null;
            }
        }
        
        #endregion
    }

}
