/*
 * Implements an open condition that is met when one of the facility's furniture links, through a
 * DoorBehaviour, to a room whose facility type equals facilitySelecter. It gathers the facility's
 * furniture of type ids 12 and 13 into a pooled list and checks each DoorBehaviour's LinkArea.
 * Check runs on every nav mesh rebake between OnStart and OnEnd. The first CheckCondition call
 * only sets inited and reports unmet. The click and auto-tool handlers open the windows-and-doors
 * tab or start placing the best unlocked small door.
 */
namespace ProjectSchoolNs.WorldNs.FacilityNs;

using System.Collections.Generic;
using Zennerix.Map;
using UnityEngine;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.SchoolNs;

public class FacilityConnectedNeeded : FacilityOpenConditions
{
    /// <summary>
    /// Facility type that a linked room's facility must match for the condition to pass.
    /// </summary>
    public FacilityTypeSelectorV2 facilitySelecter;
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.FacilityConnectedNeeded;

    /// <summary>
    /// False until the first CheckCondition, which sets it and skips the link search, so the
    /// condition starts unmet.
    /// </summary>
    private bool inited = false;

    public override void OnStart()
    {
        Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake += this.Check;
    }

    public override void OnEnd()
    {
        Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake -= this.Check;
    }


    protected override CheckConditionResult CheckCondition()
    {
        bool isReachble = false;
        if (!this.inited)
        {
            this.inited = true;
        }
        else
        {
            // The list comes from a pool and goes back when the scope ends at method exit, so it
            // must not be kept past this call.
            using var scope = CollectionPool.GetCollectionScope(out List<FurnitureInstance> doors);

            var doorTag = new FurnitureTypeSelectorV2 { FurnitureTypeID = 12 };
            // Both lookups append into the same list, so it holds the matches for both type ids.
            this.currentFacility.FindFurnitureWinthType((FurnitureTypeSelector)doorTag, doors);

            doorTag.FurnitureTypeID = 13;
            this.currentFacility.FindFurnitureWinthType((FurnitureTypeSelector)doorTag, doors);

            foreach (var furnitureInstance in doors)
            {
                foreach (var furnitureBehaviour in furnitureInstance.behaviourList)
                {
                    // The property pattern skips DoorBehaviours whose LinkArea is null.
                    if (furnitureBehaviour is DoorBehaviour { LinkArea: { } } doorBehaviour)
                    {
                        foreach (var area in doorBehaviour.LinkArea)
                        {
                            // Only linked areas that are Rooms with a facility can match; one
                            // match sets isReachble, and later matches leave it true.
                            if (area is Room room && room.facility != null &&
                                room.facility.Facility.facilityType == facilitySelecter)
                            {
                                isReachble = true;
                            }
                        }
                    }
                }
            }
        }

        // Progress is (1,1) when a link is found and (0,1) otherwise.
        var currentOpenLimit = new Vector2Int(isReachble ? 1 : 0, 1);

        return new FacilityOpenConditions.CheckConditionResult(isReachble, currentOpenLimit, false);
    }

    protected override Sprite OnGetIcon()
    {
        return SpriteTable.GetSprite("I_Common_icon_Unreachable_00");
    }

    protected override string OnGetMessage()
    {
        // Both texts are formatted with the display text of the required facility type.
        return Framework.I18nMgr.GetFormartText("需要用门与{0}相连", "需要用门与{0}相连",
            this.facilitySelecter.FacilityTypeBlock.GetText());
    }

    protected override string OnGetTips()
    {
        return Framework.I18nMgr.GetFormartText("确保设施与{0}连通，才能正常到达", "确保设施与{0}连通，才能正常到达",
            this.facilitySelecter.FacilityTypeBlock.GetText());
    }

    public override void OnUIClick()
    {
        // Opens the area builder in Add mode, then the furniture panel on the windows-and-doors
        // tab.
        GlobalToolsModule.organizationBuilder.StartBuild(this.currentFacility, AreaBuilder.ModifiMode.Add);

        var item = PlaceableBase.UIPanelType.windowsAndDoors;
        UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(this.currentFacility, item);
    }

    /// <summary>
    /// Picks the highest-level unlocked small door whose prefab has a DoorBehaviour, limited to the
    /// facility's FacilityDoor ids when those are set, and starts placing it. Returns false when
    /// nothing qualifies.
    /// </summary>
    public override bool AutoInvokeTool()
    {
        Furniture door = null;

        foreach (Furniture furniture in Module<SchoolModule>.Instance.GetUnlockFurnitures())
        {
            if (!this.currentFacility.Facility.FacilityDoor ||
                this.currentFacility.Facility.FacilityDoor.Ids.Contains(furniture.Id))
            {
                bool isSmallDoor = furniture.FurnitureType.isSmallDoor;
                bool haveDoorBehaviour = furniture.prefab.GetComponentInChildren<DoorBehaviour>() != null;
                if (isSmallDoor && haveDoorBehaviour)
                {
                    //筛选最高级家具
                    if (door == null || door.Level < furniture.Level)
                        door = furniture;
                }
            }
        }

        if (door != null)
        {
            GlobalToolsModule.furnitureBuilderV2.SetData(door);
            GlobalToolsModule.furnitureBuilderV2.StartBuild();
            return true;
        }
        
        return false;
    }
}
