/*
 * Scrolling list of missions in a single section, filled from missionItems by MissionView. Each
 * row is a ListItem prefab with an optional texture icon on the left and a details control on the
 * right. Up to five released rows are pooled and reused instead of destroyed. Tapping a row passes
 * its MissionData to the view's OnMissionItemSelected unless the view is animating, and a
 * subscription change reloads the content.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;
using Evrerel.Sky;
using Evrerel.Module;
using Evrerel.Engine;

public class MissionList : ListControl
{
	private MissionView missionView;

	/// <summary>
	/// Pool of released row objects; CreateItem takes from the front, first in, first out.
	/// </summary>
	List<GameObject> itemCache = new List<GameObject>();
    public int tabIndex = 0;

    public override void Awake()
	{
		base.Awake();
		this.missionView = transform.parent.gameObject.GetComponent<MissionView>();

        StoreManager.Instance.OnSubscriptionChanged += ResetContent;
	}

	void OnDestroy()
	{
		StoreManager.Instance.OnSubscriptionChanged -= ResetContent;
	}

	public List<MissionData> missionItems;

    public override int SectionCount ()
    {
        // A null list yields no section; an empty list yields one section with no rows.
        return (missionItems == null) ? 0 : 1;
    }

    public override int ItemCount(int section)
    {
        return (missionItems == null) ? 0 : missionItems.Count;
    }

    public override bool WillItemDestroy(Control ctrl, int section, int index)
	{
		// Returning false keeps the row for reuse; once five are pooled, further rows are
		// destroyed.
		if (itemCache.Count < 5)
		{
			itemCache.Add(ctrl.gameObject);
			return false;
        }
		return true;
    }
    
    public override Control CreateItem(int section, int index)
    {
		var label = Localization.Localize("name_" + missionItems[index].Tag, "name");
		var comment = Localization.Localize("MISSION_TYPE_TAG_VALUE_" + missionItems[index].Tag, "info");

        string prefab = "Prefabs/Interface/ListItem";
        ListItem listItem;
        GameObject ui;
		// Reused rows keep the details control and icon from earlier use; fresh ones get a details
		// control anchored to the right side and centred.
		if (itemCache.Count > 0)
		{
			ui = itemCache[0];
			itemCache.RemoveAt(0);
			listItem = ui.GetComponent<ListItem>();
        }
        else
        {
            ui = (GameObject)GameObject.Instantiate(Resources.Load(prefab));
            ui.transform.position = transform.position;
            listItem = ui.GetComponent<ListItem>();
            string detailsPrefab = "Prefabs/Interface/ListItemDetails";
            GameObject listDetailsUI = (GameObject)GameObject.Instantiate(Resources.Load(detailsPrefab));
            ListItemDetails itemDetails = listDetailsUI.GetComponent<ListItemDetails>();
            itemDetails.Anchor = new Control.anchor[] {Control.anchor.MAX_SIDE, Control.anchor.CENTER};
            listItem.Right = itemDetails;
            var pos = itemDetails.transform.localPosition;
            pos.z = 0.0f;
            itemDetails.transform.localPosition = pos;
        }

        // Screens with PixelScale 2 or more load the texture name with an "@2x" suffix.
        var str = Utils.PixelScale() >= 2.0f ? "@2x" : string.Empty;
        Texture tex = Resources.Load("Textures/Interface/Search/" + missionItems[index].Icon + str) as Texture;
        Sprite icon = listItem.Left as Sprite;

        if (listItem.Left != null)
        {
            // The old left control is destroyed when there is no texture or it is not exactly a
            // Sprite. If a texture exists, it is replaced below; otherwise Left is cleared.
            if (tex == null || listItem.Left.GetType() != typeof(Sprite))
            {
                listItem.Left.transform.parent = null;
                GameObject.Destroy(listItem.Left.gameObject);
                icon = null;
                if (tex == null) listItem.Left = icon;
            }
        }

        if (tex != null)
        {
            if (icon == null)
            {
                var iconPrefab = "Prefabs/Interface/Search/Icon";
                var bodyTexObject = GameObject.Instantiate(Resources.Load<GameObject>(iconPrefab));
                // Uses the Sprite on the prefab root, or else one in its children.
                icon = bodyTexObject.GetComponent<Sprite>() ?? bodyTexObject.GetComponentInChildren<Sprite>();
                listItem.Left = bodyTexObject.GetComponent<Control>();
            }
            if (icon != null)
            {
                icon.SetTexture(tex);
            }
        }

        if (listItem.Left != null)
        {
            var pos = listItem.Left.transform.localPosition;
            pos.z = 0.0f;
            listItem.Left.transform.localPosition = pos;
        }

        if (listItem.Right != null)
        {
            ListItemDetails listItemDetails = listItem.Right.GetComponent<ListItemDetails>();
            if (listItemDetails != null)
            {
                listItemDetails.CurrentType = ListItemDetails.ItemDetailsType.None;
                listItem.UpdateBorders();

                // Handlers are assigned, not added, so a reused row drops the section and index it
                // captured at its previous position.
                listItemDetails.OnDetailClick = (who) => { OnItemDetailButtonClick(section, index); };
            }
        }

        ui.GetComponent<Button>().OnButtonClick = (_) => { OnItemClick(section, index); };

		listItem.Text = label;
		listItem.Comment = comment;
        var ct = missionView.ColorTags;
        // Tags left null in the view's ColorTags keep the row's current tag.
        listItem.TextColorTag = ct.TitleColorTag ?? listItem.TextColorTag;
		listItem.CommentColorTag = ct.CommentColorTag ?? listItem.CommentColorTag;
        var leftIcon = listItem.Left as Sprite;
        if (leftIcon != null) leftIcon.colorTag = ct.IconColorTag ?? leftIcon.colorTag;

        UIUtils.ChangeStyleRecursively(ui.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        
		return ui.GetComponent<Control>();
    }

    public override float GetItemSpace(int section, int index)
    {
        return 48.0f;
    }

    public override void OnItemClick(int section, int index)
    {
		Debug.Log("On item click " + section + " " + index + ", animation = " + missionView.IsProcessingAnimation);
        // Clicks during the view's shift animation are ignored.
        if (missionView.IsProcessingAnimation) return;
        if (missionView.OnMissionItemSelected != null) missionView.OnMissionItemSelected(missionItems[index]);
    }

    public void OnItemDetailButtonClick(int section, int index)
    {
    }
}
