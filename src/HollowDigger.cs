/*
 * Cuts holes into a building's floor, or fills them back, beneath the cells a player drags over,
 * as one mode of the shared area-building tool. Candidate cells are screened by CheckCanAdd and
 * their neighbours by CheckNeighborPoint. FinalCheckCanBuild then requires the floor's remaining
 * solid cells to stay connected. Modify shifts the chosen cells one level down, applies them to
 * the building beneath, and charges or refunds money at the current style's price. StartAdd or
 * StartRemove must set the style before any price is read.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.Map.Object;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

public class HollowDigger : AreaBuilder
{
    [EventRef]
    public string Audio_OnModify;
    
    public override GlobalToolsModule.BuilderType type
    {
        get { return GlobalToolsModule.BuilderType.HollowDigger; }
    }

    HollowStyle style;
    public override Area currentArea { get { return null; } }

    protected override float buyPrice => style.GetBuyPrice;

    protected override float sellPrice => style.GetSellPrice();

    /// <summary>
    /// The style sets the price charged per hole; StartRemove keeps whatever style was set before,
    /// or takes the table's first style when none was set yet.
    /// </summary>
    public void StartAdd(HollowStyle style)
    {
        this.style = style;
        modifyMode = ModifiMode.Add;
        StartBuild();
        OnModifyModeChanged?.Invoke();
    }

    public void StartRemove()
    {
        style ??= StructureStyleTable.instance.hollowStyles[0];
        modifyMode = ModifiMode.Remove;
        StartBuild();
        OnModifyModeChanged?.Invoke();
    }

    /// <summary>
    /// Disables the map selector after the base setup.
    /// </summary>
    protected override void StartBuildInternal()
    {
        base.StartBuildInternal();
        
        Module<MapModule>.Instance.MapSelecterSubModule.Disable(true);
    }

    protected override void StopBuildInternal()
    {
        base.StopBuildInternal();
    }

    protected override void Add()
    {
        Modify(true);
    }

    protected override void Remove()
    {
        Modify(false);
    }

    /// <summary>
    /// The building is found once, one level below the first point, and all points are applied to
    /// that building. The points are lowered in place, so pointsToModify holds the building-level
    /// cells afterwards. Money is the count times the style price: 5 holes at a buy price of 20
    /// charge -100, while filling adds count times the sell price.
    /// </summary>
    void Modify(bool add)
    {
        if (pointsToModify.Count == 0)
        {
            return;
        }

        var building = Module<MapModule>.Instance.GetBuilding(pointsToModify[0] + Vector3Int.down);
        if (building == null)
        {
            return;
        }

        for (int i = 0; i < pointsToModify.Count; i++)
        {
            pointsToModify[i] += Vector3Int.down;
        }

        building.SetHoles(pointsToModify, null, add);

        int totalMoney = pointsToModify.Count * (add ? -style.GetBuyPrice : style.GetSellPrice());
        Module<SchoolModule>.Instance.AddMoney(totalMoney, MoneyUseType.Build);

        HideDragMoneyIconAfterBuild();

        Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnModify);
    }

    /// <summary>
    /// The connectedness check for this tool is done in FinalCheckCanBuild.
    /// </summary>
    protected override bool needCheckConnectedness => false;

    /// <summary>
    /// A point belongs to the edited area when the building one level below reports a manual hole
    /// at that point.
    /// </summary>
    protected override bool CheckBelongToArea(Vector3Int point)
    {
        var building = Module<MapModule>.Instance.GetBuilding(point + Vector3Int.down);
        if (building == null)
        {
            return false;
        }
        return building.IsManualHole(point);
    }

    /// <summary>
    /// Checks run in order and the first failure wins: ground floor, roof (no building at the point
    /// but one below), nothing below, existing hole, non-pad room, main furniture, walls. An
    /// existing hole returns Duplicate with no message instead of Fail.
    /// </summary>
    protected override PointCheckResult CheckCanAdd(Vector3Int point, bool isInternal)
    {
        if (point.y == 0)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("无法镂空一楼"));
            return PointCheckResult.Fail;
        }
        var pointBuilding = Module<MapModule>.Instance.GetBuilding(point);
        var downBuilding = Module<MapModule>.Instance.GetBuilding(point + Vector3Int.down);
        if (pointBuilding == null && downBuilding != null)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("无法镂空楼顶"));
            return PointCheckResult.Fail;
        }

        if (downBuilding == null)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("key镂空区域下方没有建筑", "镂空区域下方没有建筑"));
            return PointCheckResult.Fail;
        }

        if (downBuilding.IsHole(point))
        {
            return PointCheckResult.Duplicate;
        }

        var pointArea = Module<MapModule>.Instance.GetArea(point);
        if (pointArea is Zennerix.Map.Room room && !room.isBuildingPad)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("无法镂空设施"));
            return PointCheckResult.Fail;
        }

        var pointBlock = Module<MapModule>.Instance.GetBlock(point);
        if (pointBlock.haveMainFurniture)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("镂空区域被占用"));
            return PointCheckResult.Fail;
        }

        if (pointBlock.haveAnyWall)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("镂空区域不能靠近墙"));
            return PointCheckResult.Fail;
        }

        return PointCheckResult.Success;
    }

    /// <summary>
    /// Neighbours above or below, and cells with no building, are always accepted. A stair hole, or
    /// a room that is not a building pad, rejects the neighbour with its own message.
    /// </summary>
    protected override bool CheckNeighborPoint(Vector3Int point, NeighborPointType type)
    {
        if (type.HasFlag(NeighborPointType.Up))
        {
            return true;
        }

        if (type.HasFlag(NeighborPointType.Down))
        {
            return true;
        }

        var building = Module<MapModule>.Instance.GetBuilding(point);
        if (building == null)
        {
            return true;
        }

        if (building.IsStairHole(point))
        {
            buildMessage.Append(Framework.I18nMgr.GetText("镂空区域不能靠近楼梯"));
            return false;
        }

        Area area = Module<MapModule>.Instance.GetArea(point);

        if (area is Zennerix.Map.Room room)
        {
            if (!room.isBuildingPad)
            {
                buildMessage.Append(Framework.I18nMgr.GetText("镂空区域不能靠近墙"));
                return false;
            }

        }

        return true;
    }

    /// <summary>
    /// Starts from the building's occupied cells on the first point's floor, passed with that point
    /// to GetIslandByPivot, then removes existing manual holes. Adding removes the selected points
    /// and removing puts them back, and the result must stay one connected piece. On a solid 3 by 3
    /// floor, cutting the whole middle column leaves two separate columns and is rejected.
    /// </summary>
    protected override bool FinalCheckCanBuild(bool isAdd)
    {
        if (pointsToModify.Count == 0)
        {
            return true;
        }

        Vector3Int first = pointsToModify[0];
        var building = Module<MapModule>.Instance.GetBuilding(first);
        if (building == null)
        {
            return true;
        }

        HashSet<Vector3Int> nextFloorPoints = new HashSet<Vector3Int>(building.Occupy.Where(p => p.y == first.y));
        ConnectednessTools.GetIslandByPivot(nextFloorPoints, first);
        nextFloorPoints.RemoveRange(building.manualHoles);
        if (isAdd)
        {
            nextFloorPoints.RemoveRange(pointsToModify);
        }
        else
        {
            nextFloorPoints.AddRange(pointsToModify);
        }

        if (!ConnectednessTools.CheckConnectedness(nextFloorPoints))
        {
            buildMessage.Append(Framework.I18nMgr.GetText("镂空区域内部不能包含非镂空区域"));
            return false;
        }

        return true;
    }
}
