/*
 * Drives a two-level picker made of two docks: horizontal holds the sections and vertical holds
 * the items of the section at shownIndex, both built through the caller's delegates. Changing
 * section collapses the vertical dock over 0.2 seconds, then switches shownIndex and expands it
 * again over 0.3 seconds, while the hooks report selection changes and vertical open and close.
 * Init must run after the delegates are set, since it calls SectionCount and opens the first list.
 */
using UnityEngine;
using System;
using Evrerel.SolarWalk;
using Evrerel.Interface;
using Evrerel.MathLib;

public class SelectionControl: Evrerel.Interface.Control
{
	public Func<int> SectionCount;
	public Func<int, DockItem> CreateSection;
	public Func<int, int> ItemCount;
	public Func<int, int, DockItem> CreateItem;
	public Action<int, int> SelectionWillChange;
	public Action<int> VerticalWillOpen;
	public Action<int> VerticalDidClose;

	public Dock horizontal, vertical;
	int shownIndex;
	public bool destroyItems = true;

	AnimatedFloat appearanceAnimation = new AnimatedFloat();
		
	public void Init()
	{
		horizontal.Anchor = new []{anchor.BOTH_SIDE, anchor.MIN_SIDE};
		vertical.Anchor = new []{anchor.MIN_SIDE, anchor.BOTH_SIDE};
		vertical.xItemAnchor = anchor.CENTER;

		horizontal.itemCount = SectionCount();
		horizontal.CreateItem = (int i) => {
			return CreateSection(i);
		};
		vertical.itemCount = 0;
		vertical.CreateItem = (int i) => {
			return CreateItem(shownIndex,i);
		};

		if(SelectionWillChange != null)
		{
			horizontal.SelectionWillChange = (int i) => {
				SelectionWillChange(i, -1);
			};
			vertical.SelectionWillChange = (int i) => {
				SelectionWillChange(shownIndex, i);
			};
		}

		// Places the vertical dock at least as far along z as the horizontal dock's enlarged item
		// reaches; for example, z 0, increase 1.5 and item size 100 give 250.
		float additionalZ = horizontal.transform.localPosition.z + (horizontal.increase+1)*horizontal.itemSize;
		if(additionalZ > vertical.transform.localPosition.z)
		{
			vertical.transform.localPosition = new Vector3(vertical.transform.localPosition.x, vertical.transform.localPosition.y, additionalZ);
		}

		OpenVertical();
	}

	public override void OnLayout ()
	{
		horizontal.increase = vertical.Increase(-1);
		// The vertical list starts past the shown section's scaled item and is centred over it; an
		// item at x 200 that is 100 wide, with a list 60 wide, gives 220.
		vertical.minInset = horizontal.Increase(shownIndex)*horizontal.itemSize;

		float lightCoef = (horizontal.increase - 1) / (vertical.increase - 1);
		horizontal.maxLight = 1 + (horizontal.minLight - 1)*(1 - lightCoef);
		Evrerel.Interface.Control item = horizontal.GetItem(shownIndex);
		if(item != null)
		{
			vertical.BorderMin.x = item.BorderMin.x + (item.DesignSize.x - vertical.DesignSize.x)/2;
		}
	}

	void Update()
	{
		if(appearanceAnimation.Processing)
		{
			// The step is capped at 0.1 seconds so that a long frame does not make the animation
			// jump.
			vertical.appearance = appearanceAnimation.Update(Math.Min(Time.deltaTime, 0.1f));
		}
	}

	public void SetSelection(int section, int item)
	{	
		section = Mathf.Clamp(section, 0, horizontal.itemCount-1);
		// The item index is not clamped; on the same section only the vertical dock scrolls, so
		// pressing Right on the last section clamps back to it and deselects the item with -1.
		if (shownIndex != section) {
			horizontal.ScrollToIndex (section);
			CloseVertical (() => {
				if(VerticalDidClose != null && vertical.itemCount != 0)
				{
					VerticalDidClose(shownIndex);
				}
				shownIndex = section;
				OpenVertical ();
				if(VerticalWillOpen != null && vertical.itemCount != 0)
				{
					VerticalWillOpen(shownIndex);

				}
				vertical.ScrollToIndex (item);
			});
		} else {
			vertical.ScrollToIndex(item);
		}
	}

	public void OpenVertical()
	{
		vertical.itemCount = ItemCount(shownIndex);
		
		appearanceAnimation.StopAnimation();
		appearanceAnimation.StartAnimation(1.0f, vertical.appearance, Curve.Linear, 0.3f);
		// OnFinish is cleared after starting so that an interrupted close never runs its
		// clear-and-callback step.
		appearanceAnimation.OnFinish = null;
	}

	public void CloseVertical(Action onClosed = null)
	{
		vertical.ScrollToIndex(-1);

		appearanceAnimation.StopAnimation();
		appearanceAnimation.StartAnimation(0.0f, vertical.appearance, Curve.Linear, 0.2f);
		// A later CloseVertical or OpenVertical replaces this handler, so only the most recent
		// onClosed runs.
		appearanceAnimation.OnFinish = () => {
			vertical.ClearItems(destroyItems);
			if(onClosed != null)
			{
				onClosed();
			}
		};
	}

	public bool VerticalIsOpened()
	{
		// This checks the target, so it is already true from the start of opening.
		return appearanceAnimation.target == 1.0f;
	}

	public void OnDPadPressed(HardwareInputManager.DPad dpad)
	{
		int sectionIndex = horizontal.SelectedIndex;
		int itemIndex = vertical.SelectedIndex;

		if(dpad == HardwareInputManager.DPad.Left)
		{
			sectionIndex--;
			itemIndex = -1;
		}else if(dpad == HardwareInputManager.DPad.Right)
		{
			sectionIndex++;
			itemIndex = -1;
		}else if(dpad == HardwareInputManager.DPad.Down)
		{
			itemIndex--;
		}else if(dpad == HardwareInputManager.DPad.Up)
		{
			itemIndex++;
		}

		SetSelection(sectionIndex, itemIndex);
	}
}
