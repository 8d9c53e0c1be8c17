/*
 * Holds the mission list and its clipping panel. Prepare hands the list its missions sorted by
 * localized name. Each enable scrolls back to the top, shows the list and reloads it. ColorTags
 * supplies the text colour tags that MissionList applies to rows, and IsProcessingAnimation lets
 * the list ignore clicks.
 */
using System;
using Evrerel.Interface;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Module;
using Evrerel.Engine;
using UnityEngine;

public class MissionView : Control 
{
    MissionList missionList;
    ClippingPanel listClippingPanel;
    
    AnimatedFloat shiftAnimation = new AnimatedFloat();
    
    public delegate void OnMissionItemSelectedDelegate(MissionData item);
    public OnMissionItemSelectedDelegate OnMissionItemSelected;

    public override void Awake()
    {
        missionList = base.transform.Find("CommonList").GetComponent<MissionList>();
        missionList.SetActive(false);
        listClippingPanel = base.transform.Find("ListClippingPanel").GetComponent<ClippingPanel>();

        var pos = transform.localPosition;
        // The view is moved to local z -10000; the list stays inactive until OnReset.
        transform.localPosition = new Vector3(pos.x, pos.y, -10000);
    }

    void OnDestroy()
    {
    }

    public void Prepare(List<MissionData> missionTags)
    {
    	missionList.missionItems = missionTags;
        // The caller's list is sorted in place by a culture-sensitive comparison of localized
        // names, then the rows are rebuilt.
        missionList.missionItems.Sort((x, y) => 
            {
                var xLoc = Localization.Localize("name_" + x.Tag, "name");
                var yLoc = Localization.Localize("name_" + y.Tag, "name");
                return xLoc.CompareTo(yLoc);
            });
        missionList.ResetContent();
    }
    
    public SearchColorTags ColorTags
    {
        get
        {
            // Light tags when no premium check is set or the check returns true; dark tags
            // otherwise.
            return Unlocker.PremiumAccessEnabled == null || Unlocker.PremiumAccessEnabled() 
                       ? new SearchColorTags("cellTextColor", "cellBottomTextColor")
                       : new SearchColorTags("cellDarkTextColor", "cellDarkBottomTextColor");
        }
    }

	void ScrollToStart()
	{
		missionList.ScrollToItem(0, 0, false);
	}

    public override void OnEnableImplEvrerel()
    {
        OnReset();
        ChangeState(true);
    }

    public override void OnDisableImplEvrerel()
    {
        ChangeState(false);
    }

    void OnReset()
    {
        ScrollToStart();
        missionList.SetActive(true);
        missionList.BorderMin.y = 0;
        missionList.ResetContent();
        
        listClippingPanel.BorderMin.y = 0.0f;
    }

    public void ChangeState(bool val)
    {
    }

    public bool IsProcessingAnimation
    {
        get { return shiftAnimation.Processing; }
    }
}
