/*
 * Lists eight feature rows for the nag screen, each built from a prefab with an icon from a sprite
 * grid, a localized title and checkmarks. The rows share the control's height equally. The whole
 * list is rebuilt when the attached Orientation component reports a change.
 */
using System;
using UnityEngine;
using Evrerel.Interface;


public class NagList : ListControl {

	private Orientation orientationScript;
	
	/// <summary>
	/// Icon offsets go in steps of 28: rows 0 to 3 take the first column and rows 4 to 7 the
	/// second. ItemCount uses this array's length, so titles must have at least as many entries.
	/// </summary>
	private Vector2[] iconsUVLeftTop = new Vector2[] {
		new Vector2(0 * 28, 0 * 28),
		new Vector2(0 * 28, 1 * 28),
		new Vector2(0 * 28, 2 * 28),
		new Vector2(0 * 28, 3 * 28),
		new Vector2(1 * 28, 0 * 28),
		new Vector2(1 * 28, 1 * 28),
		new Vector2(1 * 28, 2 *28),
		new Vector2(1 * 28, 3 * 28),
	};
	
	private String[] titles = new String[] {
		"SLW2_NAG_SCREEN_ITEM1",
		"SLW2_NAG_SCREEN_ITEM2",
		"SLW2_NAG_SCREEN_ITEM3",
		"SLW2_NAG_SCREEN_ITEM4",
		"SLW2_NAG_SCREEN_ITEM5",
		"SLW2_NAG_SCREEN_ITEM6",
		"SLW2_NAG_SCREEN_ITEM7",
		"SLW2_NAG_SCREEN_ITEM8",
	};

	public override void Awake()
	{
		base.Awake();
		
		Orientation o = GetComponent<Orientation>();
		if (o != null)
		{
			o.OrientationChanged += ResizeAll;
		}
	}

	public override int ItemCount(int section)
	{
		return iconsUVLeftTop.Length;
	}
	
	public override Control CreateItem(int section, int index)
	{
		string resource = "Prefabs/Interface/NagScreen/NagListItemWithCheckmarks";
		GameObject obj = (GameObject)Resources.Load(resource);
		GameObject objNew = (GameObject) GameObject.Instantiate(obj);

		NagListItemWithCheckmarks item = objNew.GetComponent<NagListItemWithCheckmarks>();
		
		item.Icon.uv_left = iconsUVLeftTop[index].x;
		item.Icon.uv_top = iconsUVLeftTop[index].y;
		item.Title.Text = Localization.Localize(titles[index], "nag");
		
		// Only the first three rows keep CheckMark1.
		if (index > 2) {
			item.CheckMark1.SetActive(false);
		}
		
		// The first and last rows inset their vertical borders by 4 at the list's outer ends.
		if (index == 0) {
			item.VBorder1.BorderMax.y = 4;
			item.VBorder2.BorderMax.y = 4;
		}
		
		if (index == ItemCount(section) - 1) {
			item.VBorder1.BorderMin.y = 4;
			item.VBorder2.BorderMin.y = 4;
		}

		Evrerel.Interface.UIUtils.ColorizeRecursively(objNew.transform, Styles.Instance.ColorByKey);

		return item;
	}
	
	public override float GetItemSpace(int section, int index)
	{
		// A 640-high list gives each of the eight rows 80.
		return this.get_size(true).y/iconsUVLeftTop.Length;
	}

	void ResizeAll() {
		ResetContent();
	}

}
