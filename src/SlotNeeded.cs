/*
 * Facility open condition requiring a minimum number of interactive slots of a configured selector
 * type, as counted by the facility's GetProviderSlotCount. It re-checks right away when the
 * furniture list changes. On facility level changes it re-checks one frame later through a timer
 * call. Count is the pass threshold, while maxCount, unless noLimit is set, is the displayed
 * target and the PrettyMax value. A click opens the organization builder and furniture panel with
 * matching furniture highlighted. AutoInvokeTool starts placing the highest-level unlocked
 * furniture that provides the slot.
 */
using System;
using FrameworkNs;
using FrameworkNs.RedPointNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using Sirenix.OdinInspector;
using UnityEngine;
using static FrameworkNs.Framework;
using AssetNs = ProjectSchoolNs.AssetNs;
using Map = Zennerix.Map;
using UINs = ProjectSchoolNs.UINs;
using WorldNs = ProjectSchoolNs.WorldNs;

public class SlotNeeded : FacilityOpenConditions,
    ProjectSchoolNs.WorldNs.FacilityNs.IConditionTargetValueRange
{
    public InteractiveSlotSelectorV2 type;
    public string IconKey = "DefaultFurnitureIcon";
    /// <summary>
    /// Minimum slot count needed to pass; also the low end of GetRange.
    /// </summary>
    public int Count;
    /// <summary>
    /// Display target and PrettyMax value. It is not used when noLimit is set, and it is not the
    /// shown target when it is zero or less.
    /// </summary>
    public int maxCount;
    public bool noLimit;
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.SlotNeeded;

    public Vector2Int GetRange()
    {
        return new Vector2Int(Count, maxCount);
    }

    public override void OnStart()
    {
        currentFacility.Room.OnFurnitureListChanged += Check;
        // Level changes go through NextFremeCheck, so their check runs on the next frame instead
        // of immediately.
        currentFacility.OnFacilityLvChanged += NextFremeCheck;
    }

    public override void OnEnd()
    {
        currentFacility.Room.OnFurnitureListChanged -= Check;
        currentFacility.OnFacilityLvChanged -= NextFremeCheck;
    }

    private void NextFremeCheck()
    {
        FrameworkNs.UtilitiesNs.TimerUtility.NextFrameCall(Check);
    }

    protected override CheckConditionResult CheckCondition()
    {
        // For example, with Count 2, maxCount 4 and noLimit false, the shown target is 4 but 2
        // slots already pass. With noLimit set or maxCount 0, the shown target is Count.
        int shownTarget = !noLimit && maxCount > 0 ? maxCount : Count;
        var providerSlotCount = GetProviderSlotCount();
        Vector2Int preValue = new Vector2Int(providerSlotCount, shownTarget);
        bool is_true = providerSlotCount >= Count;
        if (!noLimit)
        {
            PrettyMax.RawValue = maxCount;
        }

        return new CheckConditionResult(is_true, preValue);
    }

    protected override string OnGetMessage()
    {
        return type.interactiveSlotBlock.GetText();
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
        UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(currentFacility, GetRecommendedFurnitureTab());
        UINs.FurnitureUIWidget.Highlight(IsFurnitureRecommended);
    }

    public override bool AutoInvokeTool()
    {
        // Scans unlocked furniture prefabs for any child InteractiveSlot of the configured type
        // and keeps the one with the highest Level. On equal levels the first one found is kept.
        WorldNs.Furniture placeableBase = null;
        foreach (var placeable in Module<SchoolModule>.Instance.GetUnlockFurnitures())
        {
            if (placeable && placeable.prefab)
            {
                var slots = placeable.prefab.GetComponentsInChildren<Map.InteractiveSlot>();
                foreach (var slot in slots)
                {
                    if (slot.Type == type)
                    {
                        if (placeableBase == null || placeableBase.Level < placeable.Level)
                        {
                            placeableBase = placeable;
                        }
                    }
                }
            }
        }

        // When nothing qualifies, no build starts and false is returned.
        if (placeableBase != null)
        {
            GlobalToolsModule.furnitureBuilderV2.SetData(placeableBase, true);
            GlobalToolsModule.furnitureBuilderV2.StartBuild();
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when the prefab has at least one child slot of the configured type. It serves as the
    /// highlight filter on click.
    /// </summary>
    public override bool IsFurnitureRecommended(WorldNs.Furniture furniture)
    {
        if (furniture && furniture.prefab)
        {
            var slots = furniture.prefab.GetComponentsInChildren<Map.InteractiveSlot>();
            foreach (var slot in slots)
            {
                if (slot.Type == type)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public override PlaceableBase.UIPanelType GetRecommendedFurnitureTab()
    {
        return WorldNs.PlaceableBase.UIPanelType.especial;
    }

    public int GetProviderSlotCount()
    {
        // Without a facility the count is 0, so the condition then fails unless Count is zero or
        // less.
        if (currentFacility == null)
        {
            return 0;
        }

        return currentFacility.GetProviderSlotCount(type);
    }
}
