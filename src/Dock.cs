using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

/// <summary>
/// Scrollable strip of DockItems laid out along one axis; the item nearest to selection is enlarged
/// by Increase() and lit most brightly.
/// </summary>
public class Dock : Control
{
    private const int Wide = 1;
    private const float scrollFriction = 10f;

    /// <summary>
    /// Direction of Dock, 0 - horizontal, 1 - vertical
    /// </summary>
    public int direction;

    public delegate DockItem CreateItemDelegate(int index);

    public CreateItemDelegate CreateItem;

    /// <summary>
    /// Base item size, multiplied by Increase().
    /// </summary>
    public float itemSize = 50.0f;

    /// <summary>
    /// Minimum inset from the left/top border of dock.
    /// </summary>
    public float minInset = 50.0f;

    /// <summary>
    /// Inset from the right/bottom border of dock.
    /// </summary>
    public float maxInset = 50;

    /// <summary>
    /// Distance over which item fades out past the left/top inset.
    /// </summary>
    public float minFade = 50.0f;

    /// <summary>
    /// Distance over which item fades out past the right/bottom inset.
    /// </summary>
    public float maxFade = 100.0f;

    /// <summary>
    /// Absolute Item Size multiplier, default parameter - 2.
    /// </summary>
    public float increase = 2;

    /// <summary>
    /// Minimum light multiplier for items far from the selected item.
    /// </summary>
    public float minLight = 0.3f;

    /// <summary>
    /// Maximum light multiplier.
    /// </summary>
    public float maxLight = 1;

    /// <summary>
    /// Defines dock appearence. 0 - only horizontal items. 1 - items are perpendicular to the Dock's direction. 
    /// </summary>
    public float appearance = 1.0f;

    public float zStep;

    public int itemCount = 10;
    public float selection;
    public float minSelection;

    public int SelectedIndex {
	get { return (int) Mathf.Floor(selection + 0.5f); }
    }

    public Control SelectedItem {
	get { return GetItem(SelectedIndex); }
    }

    public Control.anchor xItemAnchor;
    public bool centering;
    private Dictionary<int, DockItem> items = new Dictionary<int, DockItem>();

    /// <summary>
    /// Size multiplier that falls linearly from increase at the selection to 1 one item away. With
    /// increase 2 and selection 2.5, items 2 and 3 get 1.5 and item 0 gets 1.
    /// </summary>
    public float Increase(int index) {
	var k = (increase - 1) / 1;
	return Mathf.Max(1, increase - Mathf.Abs(index - selection) * k);
    }

    #region layout

    /// <summary>
    /// Positions, sizes and light for every item are computed first, then insets are adjusted so
    /// the selected item stays visible, and then the results are applied to the items.
    /// </summary>
    public override void OnLayout() {
	var dockSize = size;

	var itemSizes = new float[itemCount];
	var itemPositions = new float[itemCount];
	var itemLights = new float[itemCount];

	// appearance 0 gives angle 0 (flat row), appearance 1 gives 90 degrees; ca drives perspective
	// shrink and sa drives spacing.
	var angle = (Mathf.PI / 2) * appearance; // appearance to angle
	var ca = Mathf.Cos(angle);
	var sa = Mathf.Sin(angle);

	var r0 = 0.3f;
	var r1 = 1 / r0;
	var distanceSum = itemSize * (sa - 1);
	var A = 0f;

	for (var i = 0; i < itemCount; ++i) {
	    // Perspective distance grows with index when ca > 0. At appearance 1, ca is 0, so distance
	    // is 1/r0 and both light and the size factor are 1.
	    var distance = r1 + (i + 1) * ca;
	    itemLights[i] = 1 / (r0 * distance);

	    var s = Increase(i) * itemSize;
	    itemSizes[i] = s / (r0 * distance);
	    // A accumulates unscaled enlarged sizes, so positions are projected by sa and distance.
	    // distanceSum shifts everything by itemSize*(sa-1), which is 0 at appearance 1.
	    itemPositions[i] = A * sa * r1 / distance + distanceSum;
	    A += s;
	}


	var minInsetLocal = minInset;
	var maxInsetLocal = maxInset;

	if (!centering) {
	    // add subpixel alignment for when itemSize won't not change horizontal dockSize
	    var newDockSize = dockSize[direction] - minInset - maxInset - A;
	    // Snaps the trailing inset to a whole item step so the last item's edge lines up as total
	    // size changes.
	    var finalInset = (float) MathEx.Remainder(newDockSize, itemSize);
	    // if item almost Enlarges, shorten dock
	    if (finalInset > itemSize / 2) {
		finalInset -= itemSize;
	    }
	    maxInsetLocal += finalInset;
	}

	// calculate selected item range

	// if dock overflowed
	var overflow = dockSize[direction] - minInset - maxInsetLocal - A;

	// Items fit: centering splits the spare space on both sides. Otherwise the leading inset stays
	// unchanged.
	if (overflow >= 0) {
	    if (centering) {
		minInsetLocal += overflow / 2;
	    }
	} else {
	    // Items overflow: the leading inset is pulled negative just enough that the end of the
	    // selected item (interpolated between neighbours for fractional selection) stays inside
	    // the trailing inset.
	    if (itemCount > 0) {
		var selectedItemIdx = (int) Mathf.Floor(Mathf.Clamp(selection, 0, itemCount - 1));
		var selectedItemSpace = itemPositions[selectedItemIdx] + itemSizes[selectedItemIdx];
		if (selection > 0 && selection < itemCount - 1) {
		    var k = selection - selectedItemIdx;
		    selectedItemSpace = (1 - k) * selectedItemSpace +
			k * (itemPositions[selectedItemIdx + 1] + itemSizes[selectedItemIdx + 1]);
		}
		if (minInsetLocal + selectedItemSpace > dockSize[direction] - maxInsetLocal) {
		    minInsetLocal -= minInsetLocal + selectedItemSpace - dockSize[direction] + maxInsetLocal;
		}
	    }
	}

	// update item layout

	for (var i = 0; i < itemCount; ++i) {

	    // create item

	    if (!items.ContainsKey(i)) {
		// Items are created lazily through CreateItem and cached by index. A null result is stored
		// too, so it is never requested again and is skipped on every layout.
		items[i] = CreateItem(i);
		if (items[i] != null) {
		    items[i].transform.parent = gameObject.transform;
		    items[i].transform.localPosition = Vector3.zero;
		}
	    }

	    if (items[i] == null) {
		continue;
	    }

	    items[i].Anchor = new[] { xItemAnchor, Control.anchor.MIN_SIDE };
	    items[i].DesignSize = itemSizes[i] * Vector2.one;

	    var pos = minInsetLocal + itemPositions[i];
	    items[i].BorderMin[direction] = pos;
	    items[i].BorderMin[1 - direction] = 0;

	    // How far the item lies past either inset, in units of the fade distance. This is positive
	    // only outside the visible range.
	    var distance = Mathf.Max(
		(minInset - pos) / minFade,
		(pos + itemSizes[i] - dockSize[direction] + maxInsetLocal) / maxFade
		);

	    // Alpha is 1 inside the insets and falls to 0 once one full fade distance is crossed. For
	    // example, distance 0.5 gives 0.5/1.5, about 0.33.
	    items[i].alpha = distance > 0 ? Mathf.Clamp01((1 - distance) / (distance + 1)) : 1;
	    var light = Mathf.Min(maxLight, 1 + (minLight - 1) * Mathf.Clamp01(Mathf.Abs(i - selection))) * itemLights[i];
	    items[i].lightColorComponent = light;
	    // Normalised selection weight, 1 at the selected item and 0 at minLight. It assumes
	    // minLight is not 1.
	    items[i].selected = (light - minLight) / (1 - minLight);

	    items[i].gameObject.SetActive(items[i].alpha > 0);
	}

	// update items z

	if (zStep > 0) {
	    // Each item's z is offset from the previous one, so the stack recedes in order. Pairs
	    // involving a null item are skipped.
	    for (var i = 1; i < itemCount; ++i) {
		if (items[i - 1] == null || items[i] == null) continue;
		float z = items[i - 1].transform.localPosition.z + zStep * ca;
		items[i].transform.localPosition = new Vector3(
		    items[i].transform.localPosition.x,
		    items[i].transform.localPosition.y,
		    z
		    );
	    }
	}
    }

    #endregion

    #region interaction

    public override bool IsScrollable() {
	return true;
    }

    public override void OnMove(Vector2 pos, Vector2 deltaPos) {
	OnSlide(pos, deltaPos, Time.deltaTime);
    }

    public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
	// Drag distance is converted to item units, so dragging one scaled itemSize moves selection by
	// one.
	var delta = deltaPos[direction]/(itemSize*PixelScale);

	selection = Mathf.Clamp(selection + delta, minSelection, itemCount - 1);

	if (delta != 0 && deltaTime != 0) {
	    SetTargetSelection(Mathf.Clamp(TargetSelection(delta/deltaTime), minSelection, itemCount - 1));
	}

	// Starting speed of the exponential glide toward the target, decayed in Update with
	// scrollFriction.
	releaseSpeed = (targetSelection - selection) * scrollFriction;
	SaveReleaseState();
    }

    private float TargetSelection(float speed) {
	var si = selection + speed/scrollFriction;
	var result = Mathf.Floor(si + 0.5f);
	// Near a whole index the target rounds to it. Otherwise it snaps to the next index in the
	// direction of motion.
	if (Mathf.Abs(si - result) > 0.1f && speed != 0) {
	    result = speed < 0 ? Mathf.Floor(si) : Mathf.Ceil(si);
	}

	return result;
    }

    void SetTargetSelection(float value) {
	// Listeners are notified only when the target actually changes.
	if (targetSelection == value) {
	    return;
	}
	targetSelection = value;
	if (SelectionWillChange != null) {
	    SelectionWillChange((int) Mathf.Floor(value + 0.5f));
	}
    }

    public delegate void SelectionWillChangeDelegate(int index);

    public SelectionWillChangeDelegate SelectionWillChange;

    private float releaseSpeed;
    private float releaseSelection;
    private float releaseTime;
    private float targetSelection = -1;

    void SaveReleaseState() {
	releaseSelection = selection;
	releaseTime = Time.time;
    }

    public void ScrollToIndex(int index) {
	SetTargetSelection(Mathf.Clamp(index, minSelection, itemCount - 1));
	releaseSpeed = (targetSelection - selection)*scrollFriction;
	SaveReleaseState();
    }

    #endregion

    private void Update() {
	// While not being dragged, selection follows the closed-form exponential decay from the
	// release state. Once motion is under half a pixel, it lands exactly on the target and stops.
	if (MouseManager.ScrolledControl != this && releaseTime > 0) {
	    var dt = Time.time - releaseTime;
	    var f = Mathf.Exp(-scrollFriction * dt);
	    var speed = releaseSpeed*f;
	    if (Mathf.Abs(speed)*itemSize < 0.5) {
		// stop dock
		selection = targetSelection;
		releaseTime = 0;
	    } else {
		selection = releaseSelection + releaseSpeed/scrollFriction*(1.0f - f);
	    }
	}
    }

    public Control GetItem(int index) {
	// Checks against the count, not the keys, so it relies on items being keyed 0..Count-1.
	if (index < 0 || index >= items.Count) return null;
	return items[index];
    }

    public void ClearItems(bool destroy) {
	if (items == null || items.Count == 0) return;


	// Assumes the keys are contiguous starting at the first key, as OnLayout creates them.
	var begin = items.Keys.First();
	var end = begin + items.Keys.Count() - 1;

	for (var i = end; i >= begin; i--) {
	    if (items[i] != null) items[i].gameObject.SetActive(false);
	    if (destroy && items[i] != null) {
		Destroy(items[i].gameObject);
		Destroy(items[i]);
	    }
	    items.Remove(i);
	}
    }
}
