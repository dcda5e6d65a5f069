/*
 * Implements a facility-open condition that is met only when a path exists from the facility to
 * the first school gate. OnStart hooks Check to the nav mesh rebake event and OnEnd removes it, so
 * each rebake re-runs CheckCondition. The check first tries a path from the facility's world
 * center. If that fails, it tries the pivots of unbroken furniture that carry
 * ConnectednessPivotBehaviour, and while no such behaviour has been met it also tries door
 * furniture positions. The click and auto-tool handlers steer the player toward building a small
 * door.
 */
using System;
using System.Linq;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;

public class ConnectedNeeded : FacilityOpenConditions
{
    /// <summary>
    /// Stays false until the first CheckCondition call; that call sets it and skips pathfinding, so
    /// it reports unreachable.
    /// </summary>
    private bool inited = false;
    public override ProjectSchoolNs.WorldNs.FacilityNs.FacilityOpenConditionType ConditionType => ProjectSchoolNs.WorldNs.FacilityNs.FacilityOpenConditionType.ConnectedNeeded;

    public override void OnStart()
    {
        // From here until OnEnd, every nav mesh rebake calls Check; OnEnd must remove the same
        // handler or it stays on the event.
        Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake += this.Check;
    }

    public override void OnEnd()
    {
        Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake -= this.Check;
    }


    protected override CheckConditionResult CheckCondition()
    {
        // Without a first gate there is no target, so the condition fails with progress
        // Vector2Int.up, which is (0,1).
        if (Module<MapModule>.Instance?.MaplandSubModule?.schoolGates == null ||
            Module<MapModule>.Instance.MaplandSubModule.schoolGates.Count <= 0 ||
            Module<MapModule>.Instance.MaplandSubModule.schoolGates[0] == null)
            return new FacilityOpenConditions.CheckConditionResult(false, Vector2Int.up, false);

        var gatePos = Module<MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position;
        
        var isReachble = false;

        // The first evaluation only sets the flag and leaves isReachble false, so the condition
        // starts unmet until a later Check.
        if (!this.inited)
        {
            this.inited = true;
        }
        else
        {

            // Pathfinding only runs when the room occupies at least one cell; a missing or empty
            // room stays unreachable.
            if (this.currentFacility?.Room != null && this.currentFacility.Room.Occupy != null &&
                this.currentFacility.Room.Occupy.Count > 0)
            {
                isReachble = Module<MapModule>.Instance.NavMeshSubModule.FindPath(
                    this.currentFacility.GetFacilityWorldPositionCenter(),
                    gatePos);

                
                
                // Fallback: a usable connection point inside the room can still make the facility
                // reachable when its center has no path.
                if (!isReachble)
                {
                    bool haveConnectednessPivotBehaviour = false;
                    
                    foreach (var furnitureInstance in this.currentFacility.Room.FurnitureInstances)
                    {
                        
                        if(furnitureInstance == null) continue;
                        
                        // Broken furniture is skipped, so it can never provide a connection.
                        if (furnitureInstance.isBroken)
                            continue;

                        foreach (var furnitureBehaviour in furnitureInstance.behaviourList)
                        {
                            if (furnitureBehaviour is ConnectednessPivotBehaviour connectedFurnitureBehaviour)
                            {
                                haveConnectednessPivotBehaviour = true;
                                
                                // A pivot flagged needInsideFacility counts only if its grid cell
                                // maps to this room's area; other pivots are skipped.
                                if (connectedFurnitureBehaviour.needInsideFacility &&
                                    Module<MapModule>.Instance.GetArea(
                                        TiledMapTransfrom.WorldPosToGridPosToInt3(
                                            connectedFurnitureBehaviour.pivot.position)) !=
                                    this.currentFacility.Room)
                                    continue;


                                if (Module<MapModule>.Instance.NavMeshSubModule.FindPath(
                                        connectedFurnitureBehaviour.pivot.position, gatePos))
                                {
                                    isReachble = true;
                                    // This break only leaves the behaviour loop; the isReachble
                                    // test below then leaves the furniture loop.
                                    break;
                                }
                            }
                        }

                        if (isReachble)
                            break;

                        // Door furniture is tested at its grid position turned into world space,
                        // but only while no ConnectednessPivotBehaviour has been seen. The flag is
                        // not reset per item, so after any pivot behaviour later doors are not
                        // tried.
                        if (!haveConnectednessPivotBehaviour && furnitureInstance.furniture != null &&
                            furnitureInstance.furniture.FurnitureType.isDoor && Module<MapModule>.Instance.NavMeshSubModule.FindPath(
                                TiledMapTransfrom.GridPosToworldPos(furnitureInstance.pos),
                                gatePos))
                        {
                            isReachble = true;
                            break;
                        }
                    }
                }
            }
        }

        // Progress is (1,1) when reachable and (0,1) when not.
        var currentOpenLimit = new Vector2Int(isReachble ? 1 : 0, 1);

        return new FacilityOpenConditions.CheckConditionResult(isReachble, currentOpenLimit, false);
    }

    protected override string OnGetMessage()
    {
        return Framework.I18nMgr.GetText("该设施无法到达");
    }

    protected override Sprite OnGetIcon()
    {
        return SpriteTable.GetSprite("I_Common_icon_Unreachable_00");
    }

    protected override String OnGetTips()
    {
        return Framework.I18nMgr.GetText("key连通性", "须建造<color=#BE3C00>门</color>确保设施与外部连通，才能正常到达；\n高层须额外建造<color=#BE3C00>楼梯</color>。");
    }

    public override void OnUIClick()
    {
        // Facilities of a wonder organization get no build tools from the click.
        if (currentFacility.organization.isWonder)
            return;
        
        GlobalToolsModule.organizationBuilder.StartBuild(currentFacility, AreaBuilder.ModifiMode.Add);
        
        // Opens the furniture panel on the recommended doors tab and highlights the entries that
        // IsFurnitureRecommended accepts, namely small doors.
        UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(currentFacility, GetRecommendedFurnitureTab());
        FurnitureUIWidget.Highlight(IsFurnitureRecommended);
    }

    /// <summary>
    /// Chooses the highest-level unlocked small door whose prefab has a DoorBehaviour and starts
    /// placing it, or returns false when none qualifies. For levels 1, 3, 2 the level-3 door wins;
    /// because the comparison is strict, the first of equal levels stays.
    /// </summary>
    public override bool AutoInvokeTool()
    {
        Furniture door = null;

        foreach (Furniture furniture in Module<SchoolModule>.Instance.GetUnlockFurnitures())
        {
            // When the facility defines no FacilityDoor, every unlocked furniture is a candidate;
            // otherwise only its listed ids are.
            if (!currentFacility.Facility.FacilityDoor ||
                currentFacility.Facility.FacilityDoor.Ids.Contains(furniture.Id))
            {
                bool isSmallDoor = furniture.FurnitureType.isSmallDoor;
                bool haveDoorBehaviour =
                    furniture.prefab.GetComponentInChildren<DoorBehaviour>() != null;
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

    public override bool IsFurnitureRecommended(Furniture furniture) => furniture.FurnitureType.isSmallDoor;

    public override PlaceableBase.UIPanelType GetRecommendedFurnitureTab() => PlaceableBase.UIPanelType.windowsAndDoors;
}
