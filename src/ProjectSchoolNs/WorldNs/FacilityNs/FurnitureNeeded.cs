/*
 * Implements an open condition that counts the unbroken furniture in the facility's room whose
 * type equals tag, and is met once that count reaches Count. It re-checks when the room's
 * furniture list or the facility level changes. Each check also sets PrettyMin from a
 * per-star-rank table plus the capacity of the bound job slots, and sets PrettyMax from maxCount
 * unless noLimit is set. GetRange exposes (Count, maxCount) for IConditionTargetValueRange.
 */
namespace ProjectSchoolNs.WorldNs.FacilityNs;

using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;

public class FurnitureNeeded : FacilityOpenConditions, IConditionTargetValueRange
{
    public FurnitureTypeSelector tag;
    /// <summary>
    /// Minimum number of matching furniture needed for the condition to pass.
    /// </summary>
    public int Count;
    /// <summary>
    /// Upper bound shown in progress; zero or below falls back to Count.
    /// </summary>
    public int maxCount;
    /// <summary>
    /// Base PrettyMin values, indexed by the organization's StarRank minus one.
    /// </summary>
    public int[] PrettyCountPreLevel;
    /// <summary>
    /// Job slots named here add their capacity to PrettyMin.
    /// </summary>
    public List<string> BindingJobSlotNames = new();
    /// <summary>
    /// When set, progress uses Count as its limit and PrettyMax is left unchanged.
    /// </summary>
    public bool noLimit;

    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.FurnitureNeeded;

    public Vector2Int GetRange() => new(this.Count, this.maxCount);

    public override void OnStart()
    {
        this.currentFacility.Room.OnFurnitureListChanged += this.Check;
        this.currentFacility.OnFacilityLvChanged += this.Check;
    }

    public override void OnEnd()
    {
        this.currentFacility.Room.OnFurnitureListChanged -= this.Check;
        this.currentFacility.OnFacilityLvChanged -= this.Check;
    }

    public int GetLevelPrettyCount()
    {
        if (this.PrettyCountPreLevel.IsNullOrEmpty())
            return 0;

        // With a table {2,4,6}, StarRank 2 gives index 1 and the value 4; StarRank 0 or 5 falls
        // outside and uses the last entry, 6.
        var level = this.currentFacility.organization.StarRank - 1;

        if (level < 0 || level >= this.PrettyCountPreLevel.Length)
            return this.PrettyCountPreLevel[^1];

        return this.PrettyCountPreLevel[level];
    }

    protected override CheckConditionResult CheckCondition()
    {
        // openLimit is Count under noLimit, otherwise maxCount if positive, else Count. For
        // example, Count 2 with maxCount 0 gives 2, and with maxCount 5 gives 5.
        int currentFurnitrueCount = 0, openLimit = this.noLimit ? Count : this.maxCount <= 0 ? Count : this.maxCount;
        var levelPrettyCount = this.GetLevelPrettyCount();

        if (this.BindingJobSlotNames != null)
        {
            foreach (var jobSlotName in this.BindingJobSlotNames)
            {
                // A name that the organization has no job slot for adds nothing.
                if (this.currentFacility != null && this.currentFacility.organization != null &&
                    this.currentFacility.organization.TryGetJobSlot(jobSlotName, out JobSlot jobSlot))
                {
                    levelPrettyCount += jobSlot.Capacity;
                }
            }
        }

        this.PrettyMin.RawValue = levelPrettyCount;

        if (!this.noLimit)
        {
            this.PrettyMax.RawValue = this.maxCount;
        }

        if (this.currentFacility?.Room?.FurnitureInstances != null &&
            this.currentFacility.Room.FurnitureInstances.Count > 0)
        {
            foreach (var furnitureInstance in this.currentFacility.Room.FurnitureInstances)
            {
                // Null or broken instances, and instances with no PlaceableBase, are not counted.
                if (furnitureInstance == null || furnitureInstance.isBroken ||
                    furnitureInstance.PlaceableBase == null)
                    continue;

                if (furnitureInstance.PlaceableBase.FurnitureType == this.tag)
                {
                    currentFurnitrueCount++;
                }
            }
        }

        var currentOpenLimit = new Vector2Int(currentFurnitrueCount, openLimit);

        // Passing depends only on the count reaching Count. Three matches with Count 2 and
        // maxCount 5 pass, with progress (3,5).
        return new FacilityOpenConditions.CheckConditionResult(currentFurnitrueCount >= this.Count, currentOpenLimit,
            false);
    }

    protected override string OnGetMessage()
    {
        return this.tag.furnitureTypeBlock.GetText();
    }

    protected override Sprite OnGetIcon()
    {
        return SpriteTable.GetSprite("I_icon_itemNeccessary_01");
    }

    protected override string OnGetTips()
    {
        return Framework.I18nMgr.GetText("缺少指定家具");
    }


    public override void OnUIClick()
    {
        GlobalToolsModule.organizationBuilder.StartBuild(this.currentFacility, AreaBuilder.ModifiMode.Add);
        UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(this.currentFacility, this.GetRecommendedFurnitureTab());

        FurnitureUIWidget.Highlight(IsFurnitureRecommended);
    }

    public override bool AutoInvokeTool()
    {
        // Chooses the highest-level unlocked furniture of the tag type and starts placing it;
        // returns false when none is unlocked.
        Furniture board = null;

        foreach (Furniture furniture in Module<SchoolModule>.Instance.GetUnlockFurnitures())
        {
            if (furniture.FurnitureType == this.tag)
            {
                if (board == null || board.Level < furniture.Level)
                    board = furniture;
            }
        }

        if (board != null)
        {
            GlobalToolsModule.furnitureBuilderV2.SetData(board);
            GlobalToolsModule.furnitureBuilderV2.StartBuild();
            return true;
        }

        return false;
    }

    public override bool IsFurnitureRecommended(Furniture furniture) => furniture.FurnitureType == this.tag;

    /// <summary>
    /// Recommended furniture is shown on the especial tab.
    /// </summary>
    public override PlaceableBase.UIPanelType GetRecommendedFurnitureTab() => PlaceableBase.UIPanelType.especial;
}
