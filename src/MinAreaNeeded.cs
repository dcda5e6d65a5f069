/*
 * Facility open condition built on the room's occupied cell count and the facility template's
 * MinOccupy and MaxOccupy. OnStart subscribes Check to the room's occupancy-change event and OnEnd
 * removes it, so the two must be paired to avoid a leftover handler. CheckCondition stores min and
 * max into PrettyMin and PrettyMax and reports the count against the minimum. GetProgressValue
 * gives the same count-to-minimum ratio as a float, and GetLevelSliderData splits the range into
 * three colored bands for a slider. A UI click or an auto-invoke opens the organization builder in
 * Add mode for this facility.
 */
using System;
using FrameworkNs.RedPointNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using Sirenix.OdinInspector;
using static FrameworkNs.Framework;
using AssetNs = ProjectSchoolNs.AssetNs;

public class MinAreaNeeded : FacilityOpenConditions
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.MinAreaNeeded;

    public override void OnStart()
    {
        currentFacility.Room.OnOccupyChanged += Check;
    }

    public override void OnEnd()
    {
        currentFacility.Room.OnOccupyChanged -= Check;
    }

    /// <summary>
    /// Ratio of occupied cells to MinOccupy, not clamped to 1. For example, 6 cells with MinOccupy
    /// 8 gives 0.75. A minimum of zero or less returns 1, which avoids dividing by zero.
    /// </summary>
    public override float GetProgressValue()
    {
        var first = currentFacility.Room.Occupy.Count;
        var second = currentFacility.Facility.MinOccupy;
        return second > 0 ? ((float)first / second) : 1;
    }

    protected override CheckConditionResult CheckCondition()
    {
        var first = currentFacility.Room.Occupy.Count;
        int minOccupy = currentFacility.Facility.MinOccupy;
        int maxOccupy = currentFacility.Facility.MaxOccupy;
        PrettyMin.RawValue = minOccupy;
        PrettyMax.RawValue = maxOccupy;
        // x is the current cell count and y the minimum, giving the progress pair shown to the
        // player.
        Vector2Int preValue = new Vector2Int(first, minOccupy);
        return new CheckConditionResult(first >= 0, preValue);
    }

    protected override string OnGetMessage()
    {
        int minOccupy = currentFacility.Facility.MinOccupy;
        int maxOccupy = currentFacility.Facility.MaxOccupy;
        // Builds the recommended range as min~max between two localized texts.
        return I18nMgr.GetText("设施推荐范围: ") + minOccupy + ("~" + maxOccupy) + I18nMgr.GetText("格");
    }

    protected override Sprite OnGetIcon()
    {
        return AssetNs.SpriteTable.GetSprite("I_Common_icon_FacilityArea");
    }

    protected override string OnGetTips()
    {
        return I18nMgr.GetText("设施区域不在推荐范围内");
    }

    public override void OnUIClick()
    {
        Add();
    }

    public void Add()
    {
        GlobalToolsModule.organizationBuilder.StartBuild(currentFacility, AreaBuilder.ModifiMode.Add);
    }

    public void Remove()
    {
        var config = new OrganizationBuilder.OrganzationBuildConfig
        {
            curFacility = currentFacility,
            curRoom = currentFacility.Room,
            curOrganization = currentFacility.Owner,
            templeteFacility = currentFacility.Facility
        };
        
        GlobalToolsModule.organizationBuilder.StartBuild(currentFacility, AreaBuilder.ModifiMode.Remove);
    }

    /// <summary>
    /// Does the same as a UI click and always reports that a tool was started.
    /// </summary>
    public override bool AutoInvokeTool()
    {
        OnUIClick();
        return true;
    }

    /// <summary>
    /// Builds three bands: below minimum, min to max, and max up to 1.5 times max rounded down.
    /// With MinOccupy 4 and MaxOccupy 10 the bands are 0–4, 4–10 and 10–15. UserData 5 marks the
    /// suitable band and 0 marks both bad bands.
    /// </summary>
    public LevelSliderData<int> GetLevelSliderData()
    {
        var occupy = currentFacility.Room.Occupy.Count;
        var levelSliderData = new LevelSliderData<int>(occupy);
        var minOccupy = currentFacility.Facility.MinOccupy;
        var maxOccupy = currentFacility.Facility.MaxOccupy;
        {
            var item1 = new LevelSliderItemData<int>();
            item1.Content = I18nMgr.GetText("过小");
            item1.Range = new Vector2(0, minOccupy);
            item1.BgColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad.ReplateA(0.4f);
            item1.BlockColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
            item1.ContentColor = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            item1.UserData = 0;
            levelSliderData.ItemDatas.Add(item1);
        }


        {
            var item1 = new LevelSliderItemData<int>();
            item1.Content = I18nMgr.GetText("适宜");
            item1.Range = new Vector2(minOccupy, maxOccupy);
            item1.BgColor = ColorPlatteUtil.GlobalTable.KeyColorImage_good.ReplateA(0.4f);
            item1.BlockColor = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
            item1.ContentColor = ColorPlatteUtil.GlobalTable.KeyColor_good;
            item1.UserData = 5;
            levelSliderData.ItemDatas.Add(item1);
        }

        {
            var item1 = new LevelSliderItemData<int>();
            item1.Content = I18nMgr.GetText("过大");
            item1.Range = new Vector2(maxOccupy, Mathf.FloorToInt(maxOccupy * 1.5f));
            item1.BgColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad.ReplateA(0.4f);
            item1.BlockColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
            item1.ContentColor = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            item1.UserData = 0;
            levelSliderData.ItemDatas.Add(item1);
        } 

        // Counts equal to min or max fall into the suitable band. With max 10, 10 cells selects
        // item 1 and 11 cells selects item 2. CurrentUserData mirrors the chosen band's UserData.
        if (occupy<minOccupy)
        {
            levelSliderData.CurrentUserData = 0;
            levelSliderData.CurrentItemData = levelSliderData.ItemDatas[0];
        }
        else if (occupy > maxOccupy)
        {
            levelSliderData.CurrentUserData = 0;
            levelSliderData.CurrentItemData = levelSliderData.ItemDatas[2];
        }
        else
        {
            levelSliderData.CurrentUserData = 5;
            levelSliderData.CurrentItemData = levelSliderData.ItemDatas[1];
        }

        return levelSliderData;
    }
}
