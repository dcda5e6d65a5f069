/*
 * Places or removes procedure structures of one chosen style on the map grid. StartAdd prepares a
 * state checker from the style's state, and StartRemove starts in removal mode. The overrides are
 * hooks of the base AreaBuilder: OnBeforeCheck clears the shared state, the per-point checks judge
 * each point, and Add or Remove apply the collected points. Checks share currentStructure, so a
 * point that meets a same-style structure makes Add extend it rather than start a new one. Each
 * change charges or refunds money through the school module and plays a sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.Map;
using Zennerix.Map.Object;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.MapNs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.WorldNs;

using Vector3Int = UnityEngine.Vector3Int;

public class StructureBuilder : AreaBuilder
{
    [NonSerialized]
    public int styleID;
    private Zennerix.Map.ProcedureStructure currentStructure;
    private Zennerix.Map.Object.ProcedureStructureStyle style;
    /// <summary>
    /// Raised only through the Style setter; StartAdd assigns the field directly, so the event does
    /// not fire there.
    /// </summary>
    public Action<ProcedureStructureStyle> onStyleChanged;
    /// <summary>
    /// Set by CheckNeighborPoint when a neighbour is a same-style structure or a building, and
    /// cleared in OnBeforeCheck.
    /// </summary>
    private bool isConnected;

    private MapStateTempleteV2 checker = new();
    public ProcedureStructureStyle Style
    {
        get => style;
        set
        {
            style = value;
            onStyleChanged?.Invoke(style);
        }
    }

    public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.StructureBuilder;
    public override Area currentArea => null;
    protected override float buyPrice => style.GetBuyPrice;
    protected override float sellPrice => style.GetSellPrice();

    #region 开始和停止修改

    public void StartAdd(Zennerix.Map.Object.ProcedureStructureStyle style)
    {
        // The checker gets a single point of data, the style's state at the origin, and is then
        // processed and rebuilt. CheckCanAdd then tests each map point against that one state.
        failOnAnyPointFail = style.failOnAnyPointFail;
        this.style = style;
        modifyMode = ModifiMode.Add;
        checker.StateBoundData = new MapStatePointDataV2();
        ((MapStatePointDataV2)checker.StateBoundData).data[Vector3Int.zero] = style.state;
        checker.StateBoundData.ProcessData();
        checker.RebuildData();
        StartBuild();
        OnModifyModeChanged?.Invoke();
    }

    public void StartRemove()
    {
        modifyMode = ModifiMode.Remove;
        StartBuild();
        OnModifyModeChanged?.Invoke();
    }

    protected override void StartBuildInternal()
    {
        base.StartBuildInternal();
        Module<MapModule>.Instance.MapSelecterSubModule.Disable(true);
        UseTool(ModifiMode.Add);
    }

    protected override void StopBuildInternal()
    {
        base.StopBuildInternal();
    }

    #endregion

    #region 修改结构

    protected override void Add()
    {
        if (pointsToModify.Count == 0) return;
        // If no check recorded a same-style structure, a new one is created from the style id;
        // otherwise the points join the recorded one.
        currentStructure ??= new Zennerix.Map.ProcedureStructure(style.id);

        // The value AddAreaPoints returns is multiplied by the negated buy price. For example, a
        // return of 4 at buy price 5 gives -20, a negative amount passed to AddMoney.
        var mo = currentStructure.AddAreaPoints(pointsToModify) * (-style.buyPrice);
        Module<SchoolModule>.Instance.AddMoney(mo, MoneyUseType.Build, null);
        HideDragMoneyIconAfterBuild();
        
        Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.buildingBuilder.Audio_OnBuildBuilding);
    }

    protected override void Remove()
    {
        if (pointsToModify.Count == 0) return;
        // The pooled dictionary groups points by the structure that holds them. It goes back to
        // the pool when the scope is disposed at method end.
        using var scope = CollectionPool.GetCollectionScope<Dictionary<ProcedureStructure,List<Vector3Int>>>(out var dictionary);
        foreach (var vector3Int in pointsToModify)
        {
            // Only points inside a structure of the current style are collected; all other points
            // are skipped without a message.
            if (Module<MapModule>.Instance.GetArea(vector3Int.x, vector3Int.y, vector3Int.z) is Zennerix.Map.ProcedureStructure {style: var s} structure && s == style)
            {
                if (!dictionary.TryGetValue(structure, out var points))
                {
                    points = new List<Vector3Int>();
                    dictionary[structure] = points;
                }

                points.Add(vector3Int);
            }
        }

        var lengh = 0;
        foreach (var (structure, points) in dictionary)
        {
            // The removed counts are summed over all structures, and a structure left with no
            // occupied points is destroyed.
            lengh += structure.RemoveAreaPoints(points);
            if (structure.Occupy.Count == 0)
            {
                structure.Destroy();
                continue;
            }
        }

        // The refund is the summed count times the sell price; for example, 3 points at 2 give 6.
        var mo = lengh * style.GetSellPrice();
        Module<SchoolModule>.Instance.AddMoney(mo, MoneyUseType.Build, null);
        HideDragMoneyIconAfterBuild();
        
        Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.buildingBuilder.Audio_OnRemoveBuilding);
    }

    #endregion

    #region 检查

#nullable enable
    protected override bool needCheckConnectedness => false;

    protected override void OnBeforeCheck(bool add)
    {
        // Cleared before each check pass, so a structure found in an earlier pass is not reused.
        currentStructure = null;
        isConnected = false;
    }

    protected override bool CheckBelongToArea(Vector3Int point)
    {
        return Module<MapModule>.Instance.GetArea(point.x, point.y, point.z) is Zennerix.Map.ProcedureStructure;
    }

    private HashSet<string> log = new();

    /// <summary>
    /// The checks run in order: floor limit, then buildable grid unless the style can be placed on
    /// air, then occupancy, then the state checker. The first failure appends a translated message.
    /// A point already in a same-style structure returns Duplicate and records that structure.
    /// </summary>
    protected override PointCheckResult CheckCanAdd(Vector3Int point, bool isInternal)
    {
        if (this.style.firstFloorOnly && point.y != 0)
        {
            buildMessage.Append(FrameworkNs.Framework.I18nMgr.GetText("无法在地面以上建造"));
            return PointCheckResult.Fail;
        }

        if (!GlobalToolsModule.BuildableGrid[point.x, point.z] && !style.CanplaceOnAir)
        {
            buildMessage.Append(FrameworkNs.Framework.I18nMgr.GetText("建造区域存在网格外"));
            return PointCheckResult.Fail;
        }

        if (Module<MapModule>.Instance.GetArea(point.x, point.y, point.z) is {} area)
        {
            if (area is ProcedureStructure ps)
            {
                if (ps.style == style)
                {
                    currentStructure = ps;
                    return PointCheckResult.Duplicate;
                }

                buildMessage.Append(FrameworkNs.Framework.I18nMgr.GetText("建造区域被占用"));
                return PointCheckResult.Fail;
            }

            buildMessage.Append(FrameworkNs.Framework.I18nMgr.GetText("建造区域被占用"));
            return PointCheckResult.Fail;
        }

        // The set is cleared for each point, so only this point's messages are appended, and a
        // repeated message appears once.
        log.Clear();
        if (!checker.CheckStateFromMapData(
                point, Zennerix.FourDirAxis.NegativeX, log))
        {
            foreach (var item in log)
            {
                buildMessage.Append(item);
            }

            return PointCheckResult.Fail;
        }

        return PointCheckResult.Success;
    }

    /// <summary>
    /// Uses the same floor and grid limits as CheckCanAdd, then accepts only points occupied by a
    /// same-style structure.
    /// </summary>
    protected override bool CheckCanRemove(Vector3Int point)
    {
        if (this.style.firstFloorOnly && point.y != 0)
            return false;
        if (!GlobalToolsModule.BuildableGrid[point.x, point.z] && !style.CanplaceOnAir)
            return false;
        if (Module<MapModule>.Instance.GetArea(point.x, point.y, point.z) is {} area)
        {
            if (area is ProcedureStructure ps)
            {
                if (ps.style != style)
                {
                    return false;
                }

                return ps.Occupy.Contains(point);
            }
        }

        return false;
    }

    protected override bool CheckNeighborPoint(Vector3Int point, NeighborPointType type)
    {
        if (type.HasFlag(NeighborPointType.Up)) return true;
        if (type.HasFlag(NeighborPointType.Down)) return true;
        var area = Module<MapModule>.Instance.GetArea(point);
        // A same-style neighbour is recorded only while no structure has been recorded yet. Any
        // building beside the point also marks it as connected.
        if (currentStructure == null)
        {
            if (area is ProcedureStructure ps && ps.style == style)
            {
                currentStructure = ps;
                isConnected = true;
            }
        }

        if (!isConnected && Module<MapModule>.Instance.GetBuilding(point) != null)
        {
            isConnected = true;
        }

        return true;
    }

    protected override bool FinalCheckCanBuild(bool isAdd)
    {
        return true;
    }

#nullable disable

    #endregion
}
