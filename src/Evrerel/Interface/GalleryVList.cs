/*
 * Lays out gallery thumbnails as rows of a scrolling list. ItemCount and GetItemSpace size the
 * rows, and CreateItem builds each row's sprites and requests their textures asynchronously.
 * PictureCorner reproduces the same geometry for hit testing in OnClick and for placement in
 * GetPicturePos. All of it derives from the list width, PicsInRow and spacing, so changing those
 * moves the layout and the click areas together.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.SolarWalk;

namespace Evrerel.Interface
{
	/// <summary>
	/// Thumbnails of galleryMediaIds, PicsInRow to a row, scrolling down. A tap on a thumbnail opens
	/// it in the InfoView above (ShowBigGallery).
	/// </summary>
	public class GalleryVList : ListControl
	{
		public List<string> galleryMediaIds = new List<string>();
		public PictureProvider pictureProvider;
		public int PicsInRow = 3;
		public float spacing = 4;

		public Vector2 PictureSize {
			get {
				// Spacing sits at both edges and between pictures. Example: a width of 400,
				// spacing 4 and three per row give (400 - 16) / 3 = 128.
				float side = (get_size(true).x - spacing * (PicsInRow + 1)) / PicsInRow;
				return new Vector2(side, side);
			}
		}

		public override int ItemCount(int section)
		{
			// Ceiling division: 7 media at 3 per row need 3 rows, the last holding one picture.
			return (galleryMediaIds.Count + PicsInRow - 1) / PicsInRow;
		}

		public override float GetItemSpace(int section, int index)
		{
			return PictureSize.y + spacing;
		}

		public override Control CreateItem(int section, int index)
		{
			GameObject go = new GameObject("Row " + index);
			go.transform.parent = transform;
			Control row = go.AddComponent<Control>();
			Vector2 picture = PictureSize;
			for (int i = 0; i < PicsInRow; i++) {
				int n = index * PicsInRow + i;
				if (n >= galleryMediaIds.Count)
					break;
				GameObject pgo = new GameObject("Picture " + n);
				pgo.transform.parent = row.transform;
				Sprite sprite = pgo.AddComponent<Sprite>();
				sprite.Anchor = new anchor[] { anchor.MIN_SIDE, anchor.MAX_SIDE };
				sprite.DesignSize = picture;
				sprite.BorderMin.x = spacing + i * (picture.x + spacing);
				if (pictureProvider != null) {
					sprite.SetMaterial(pictureProvider.DummyMaterial(true));
					// The callback may arrive after the row was destroyed; Unity's null comparison
					// on a destroyed sprite then skips it.
					pictureProvider.GetTextureByMediaId(galleryMediaIds[n], true, (id, texture) => {
						if (sprite != null)
							sprite.SetTexture(texture);
					});
				}
			}
			return row;
		}

		/// <summary>The lower-left corner of picture index, in design units within view.</summary>
		public Vector2 GetPicturePos(int index, BigGalleryView view)
		{
			// Subtracts the view's lower-left corner (its centre minus half its size), so the
			// result is relative to the view.
			return PictureCorner(index) - (view.get_position() / view.PixelScale - view.get_size(true) / 2);
		}

		// The lower-left corner of a picture from the screen centre, in design units.
		Vector2 PictureCorner(int index)
		{
			Vector2 picture = PictureSize;
			int row = index / PicsInRow, column = index % PicsInRow;
			Vector2 topLeft = get_position() / PixelScale + new Vector2(-get_size(true).x / 2, get_size(true).y / 2);
			// Example with 3 per row and 128-unit pictures: index 4 is row 1, column 1, so x = 4 +
			// 132 = 136 from the left edge and y = scrollPosition - 132 - 128 below the top.
			return topLeft + new Vector2(spacing + column * (picture.x + spacing), scrollPosition - row * (picture.y + spacing) - picture.y);
		}

		public override void OnClick(Vector2 pos)
		{
			for (int n = 0; n < galleryMediaIds.Count; n++) {
				Vector2 corner = PictureCorner(n);
				// Converts the screen position to design units measured from the screen centre,
				// the same space PictureCorner uses.
				Vector2 p = (pos - ScreenSize / 2) / PixelScale - corner;
				Vector2 picture = PictureSize;
				if (p.x >= 0 && p.y >= 0 && p.x <= picture.x && p.y <= picture.y) {
					// Only the first hit counts: the nearest InfoView ancestor opens picture n,
					// and with no such ancestor the click is ignored.
					for (Transform t = transform.parent; t != null; t = t.parent) {
						InfoView info = t.GetComponent<InfoView>();
						if (info != null) {
							info.ShowBigGallery(n);
							return;
						}
					}
					return;
				}
			}
		}
	}
}
