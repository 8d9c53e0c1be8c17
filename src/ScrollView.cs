/*
 * ListControl holding exactly one item: a bare Control created on first request and parented under
 * the view, whose extent along the scroll axis is ContentSize. Size and Displacement give the
 * viewport extent and the item's offset along Dimension (1 vertical, 0 horizontal). Both are 0
 * before the item exists or for any other Dimension.
 */
using UnityEngine;
using Evrerel.Interface;

public class ScrollView : ListControl
{
    protected Control theOnlyItem;
	private float _contentSize = 0;
    public float ContentSize
    {
        get { return _contentSize; }
        set { _contentSize = value; }
    }

    public float Size
    {
        get
        {
            if (theOnlyItem == null) return 0;
            if (Dimension == 1) return size.y;
            if (Dimension == 0) return size.x;
            return 0;
        }
    }

    public float Displacement
    {
        get
        {
            if (theOnlyItem == null) return 0;
            if (Dimension == 1) return theOnlyItem.BorderMax.y;
            if (Dimension == 0) return theOnlyItem.BorderMin.x;
            return 0;
        }
    }

    public int ItemLayer
    {
        get
        {
            if (theOnlyItem == null) return 0;
            return theOnlyItem.gameObject.layer;
        }
    }

    /// <summary>
    /// Returning false keeps the single item alive so later requests reuse it.
    /// </summary>
    public override bool WillItemDestroy(Control ctrl, int section, int index)
    {
        return false;
    }

    public override int ItemCount(int section)
    {
        return 1;
    }

    public override float GetItemSpace(int section, int index)
    {
        return ContentSize;
    }

    public override Control CreateItem(int section, int index)
    {
        if (theOnlyItem == null)
        {
            var go = new GameObject();
            theOnlyItem = go.AddComponent<Control>();
            go.name = "Item " + section + " " + index;
            go.transform.parent = transform;
        }
        return theOnlyItem;
    }
}
