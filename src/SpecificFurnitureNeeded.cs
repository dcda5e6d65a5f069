/*
 * Facility open condition requiring at least Count furniture instances in the room whose template
 * id equals the configured furniture id. It re-checks on furniture-list and facility-level
 * changes. Besides pass or fail, it sets PrettyMin to a per-star-rank count plus the capacity of
 * the named job slots. It sets PrettyMax from maxCount unless noLimit is set. AutoInvokeTool
 * starts placing that furniture when it is unlocked; otherwise it shows what must be unlocked, and
 * what must be bought when the source is a DLCConfig.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.RedPointNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using static FrameworkNs.Framework;
using AssetNs = ProjectSchoolNs.AssetNs;

/// <summary>
/// 需要特定家具
/// </summary>
public class SpecificFurnitureNeeded : FacilityOpenConditions,
    ProjectSchoolNs.WorldNs.FacilityNs.IConditionTargetValueRange
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.SpecificFurnitureNeeded;

    /// <summary>
    /// Template id compared with each room instance's TempleteId.
    /// </summary>
    [FurnitureSelector]
    public long furniture;

    public int Count;
    public int maxCount;
    /// <summary>
    /// Indexed by the organization's star rank minus one.
    /// </summary>
    public int[] PrettyCountPreLevel;
    public List<string> BindingJobSlotNames = new List<string>();
    public bool noLimit;

    public Vector2Int GetRange()
    {
        return new Vector2Int(Count, maxCount);
    }

    public override void OnStart()
    {
        currentFacility.Room.OnFurnitureListChanged += Check;
        currentFacility.OnFacilityLvChanged += Check;
    }

    public override void OnEnd()
    {
        currentFacility.Room.OnFurnitureListChanged -= Check;
        currentFacility.OnFacilityLvChanged -= Check;
    }

    /// <summary>
    /// Rank 1 reads index 0. A rank of 0 or one past the array's end falls back to the last entry,
    /// so rank 5 with three entries returns the third. A null or empty array gives 0.
    /// </summary>
    public int GetLevelPrettyCount()
    {
        if (PrettyCountPreLevel.IsNullOrEmpty())
        {
            return 0;
        }

        int index = currentFacility.organization.StarRank - 1;
        if (index < 0 || index >= PrettyCountPreLevel.Length)
        {
            return PrettyCountPreLevel[^1];
        }

        return PrettyCountPreLevel[index];
    }

    protected override CheckConditionResult CheckCondition()
    {
        var matchCount = 0;
        int shownTarget = !noLimit && maxCount > 0 ? maxCount : Count;
        var levelPrettyCount = GetLevelPrettyCount();        
        // Each named job slot that exists adds its Capacity, and names that are not found are
        // skipped. For example, a level count of 2 plus slots of capacity 3 and 1 gives PrettyMin
        // 6.
        if (BindingJobSlotNames != null)
        {
            foreach (var bindingJobSlotName in BindingJobSlotNames)
            {
                if (currentFacility.organization.TryGetJobSlot(bindingJobSlotName, out var jobSlot))
                {
                    levelPrettyCount += jobSlot.Capacity;
                }
            }
        }

        PrettyMin.RawValue = levelPrettyCount;
        if (!noLimit)
        {
            PrettyMax.RawValue = maxCount;
        }

        foreach (var instance in currentFacility.Room.FurnitureInstances)
        {
            if (instance.TempleteId == furniture)
            {
                ++matchCount;
            }
        }

        // The shown target may be maxCount, but passing needs only Count matches.
        var preValue = new Vector2Int(matchCount, shownTarget);
        return new CheckConditionResult(matchCount >= Count, preValue);
    }

    protected override string OnGetMessage()
    {
        // Falls back to the raw id when no template is found.
        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furniture, out var furnitures))
        {
            return I18nMgr.GetText("需求:") + furnitures.FurnitureNameI18n.GetText();
        }

        return I18nMgr.GetText("需求:") + furniture.ToString();
    }

    protected override Sprite OnGetIcon()
    {
        return AssetNs.SpriteTable.GetSprite("I_icon_itemNeccessary_01");
    }

    protected override string OnGetTips()
    {
        return I18nMgr.GetText("缺少指定家具");
    }

    public override void OnUIClick()
    {
        GlobalToolsModule.organizationBuilder.StartBuild(currentFacility, AreaBuilder.ModifiMode.Add);
        UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(currentFacility,
            PlaceableBase.UIPanelType.especial);
    }

    public override bool AutoInvokeTool()
    {
        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furniture, out var placeable))
        {
            // Only a template that is a Furniture can be placed. Otherwise, and also when it is
            // still locked, the method returns false.
            if (placeable is Furniture furniture1)
            {
                if (Module<SchoolModule>.Instance.CheckFurnitureIsUnlock(furniture1))
                {
                    GlobalToolsModule.furnitureBuilderV2.SetData(furniture1, true);
                    GlobalToolsModule.furnitureBuilderV2.StartBuild();
                    return true;
                }
                else
                {
                    var tips=I18nMgr.GetFormartText("需要解锁:{0}","需要解锁:{0}",furniture1.GetFurnitureName());
                    // When the furniture's source is a DLCConfig, a second line names the item to
                    // buy.
                    if (furniture1.sources is DLCConfig lockBySourceItemFurniture)
                    {
                        tips+=Environment.NewLine;
                        tips+=I18nMgr.GetFormartText("需要购买:{0}","需要购买:{0}",lockBySourceItemFurniture.GetName);
                    }
                    
                    UIManager.Instance.ShowTips(tips);
                }
            }
        }

        return false;
    }
}
