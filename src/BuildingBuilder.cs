/*
 * Runs the building edit tool: each session works on one current building and style, checks every
 * point the player drags over, then adds, re-styles, merges or removes cells and charges or
 * refunds school money. SetData chooses the building, style and reusable site that the other
 * methods read, and Start/StopBuildInternal open and close a session. Each check pass begins in
 * OnBeforeCheck, which clears the merge set and replace map; CheckCanAdd, CheckReplace and
 * CheckNeighborPoint then fill them. Add and Remove use those results, asking for confirmation
 * before a merge or a split, and ApplyAdd and RemoveAndSplit settle money and redraw the preview
 * of all building sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs;
using Zennerix.Map.Object;
using Zennerix.Procedural;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityExtensions;

public class BuildingBuilder : AreaBuilder
{
    [EventRef]
    public string Audio_OnBuildBuilding;

    [EventRef]
    public string Audio_OnRemoveBuilding;

    public Transform GUILayout;

    /// <summary>
    /// Maps each grid cell to a style ID for every building-site cell. The renderer receives this
    /// instance in Start, and UpdatePreview clears and refills it rather than replacing it.
    /// </summary>
    private readonly Dictionary<Vector3Int, Zennerix.Procedural.ProceduralUtility.GridData> previewData = new();
    
    public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.BuildingBuilder;
    
    protected override intBound buildBound => buildBound2x2;
    
    protected override intBound innerBound => buildBound2x2;

    public BuildingStyleV2 currentBuildingStyle { get; private set; }
    
    public override Area currentArea => currentBuilding;
    
    /// <summary>
    /// The per-point price is a quarter of the style's price, e.g. a style price of 100 gives 25.
    /// ApplyAdd and RemoveAndSplit multiply it by point counts and round the result.
    /// </summary>
    protected override float buyPrice => currentBuildingStyle.GetBuyPrice / 4f;
    
    protected override float sellPrice => currentBuildingStyle.GetSellPrice / 4f;

    public BuildingSite currentBuildingSite { get; private set; }
    
    /// <summary>
    /// Taken from the pool once in Start and reused by every RemoveAndSplit, which clears it before
    /// each use.
    /// </summary>
    private List<Vector3Int> removedPoints;
    private ProceduralRenderer previewRenderer;
    /// <summary>
    /// Buildings the current selection touches, rebuilt on each check pass. Add folds them into the
    /// current building, through a confirmation box when needed.
    /// </summary>
    private HashSet<Building> toMerge = new();
    /// <summary>
    /// Points to re-style, grouped by the area that owns them now: either a BuildingSite of the
    /// current building, or a Building whose cell has another style or a pending replacement.
    /// </summary>
    private Dictionary<Area, List<Vector3Int>> replaceDict = new();
    private Building currentBuilding;
    
    [SerializeField]
    private Color gridColor;
    [SerializeField]
    private Color subGridColor;

    /// <summary>
    /// Instance objects produced by the last UpdatePreview, kept so the next update or
    /// RemovePreview can take them off the renderer.
    /// </summary>
    private GPUInstancingObject[] tempData;

    protected override void Start()
    {
        base.Start();
        
        removedPoints = CollectionPool.GetCollection<List<Vector3Int>>();
        
        previewRenderer = ObjectTable.GetGameObjectDataInstance("building preview", transform).GetComponent<ProceduralRenderer>();
        previewRenderer.transform.position = default;
        // Gives the renderer the preview dictionary once; later updates change that same
        // dictionary.
        previewRenderer.porperty.SetPorperty("Bound", previewData);
    }

    protected override void Add()
    {
        // With nothing to add and nothing to re-style, no site is created and no money moves.
        if (pointsToModify.Count + replaceDict.Count == 0)
        {
            return;
        }
        
        using (CollectionPool.GetCollectionScope<List<Vector3Int>>(out var oriPoints))
        {
            currentBuilding.GetTotalOccupy(oriPoints);
            // When the current building is still empty and touches exactly one other building, the
            // empty building and its sites are discarded. The neighbour becomes the current
            // building, so the points join it directly without a merge prompt.
            if (toMerge.Count == 1 && oriPoints.Count == 0)
            {
                foreach (var buildingSite in currentBuilding.buildingSites)
                {
                    buildingSite.Destroy();
                }
                
                Module<MapModule>.Instance.BuildingSubModule.RemoveBuilding(currentBuilding);
                currentBuildingSite = null;
                UI_BuildMode_BuildingModePanel.instance.currentBuilding = currentBuilding = toMerge.First();
                UI_BuildMode_BuildingModePanel.instance.InitReversionData();
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(currentBuilding);
                toMerge.Clear();
            }
            
            // Reuses the unstarted site found in SetData when there is one; otherwise a new site
            // of the current style is created and registered with the panel.
            if (currentBuildingSite == null)
            {
                currentBuildingSite = new BuildingSite()
                {
                    building = currentBuilding,
                    style = currentBuildingStyle,
                };
                UI_BuildMode_BuildingModePanel.instance.newBuildingSites.Add(currentBuildingSite);
            }

            // Any merge still pending needs confirmation. lockChecking holds off re-checks while
            // the box is open, and the close callback releases it and re-checks. ApplyAdd and
            // MergeBuildings run only on confirm.
            if (toMerge.Count > 0)
            {
                lockChecking = true;
                CommonMessageBox.NewBox(Framework.I18nMgr.GetText("key询问是否合并建筑标题", "合并建筑"), Framework.I18nMgr.GetText("key询问是否合并建筑", "确定要合并相邻建筑吗？该操作无法撤销。"), "",
                        new List<CommonButton.CommonButtonConfig>
                        {
                            CommonButton.NewConfirmConfig(() =>
                            {
                                ApplyAdd();
                                
                                Module<MapModule>.Instance.BuildingSubModule.MergeBuildings(currentBuilding, toMerge);
                                UI_BuildMode_BuildingModePanel.instance.InitReversionData();
                            }),
                            CommonButton.NewCancelConfig()
                        },
                        
                        true, onCloseCall: () =>
                        {
                            lockChecking = false;
                            RefreshNeedCheckState();
                        }).UIPriority = 999f;
                return;
            }
            
            ApplyAdd();
        }
    }

    /// <summary>
    /// Commits the checked points to the current site and sums their cost in totalMoney, which can
    /// end negative when refunds outweigh charges.
    /// </summary>
    private void ApplyAdd()
    {
        int totalMoney = 0;

        if (pointsToModify.Count > 0)
        {
            currentBuildingSite.AddAreaPoints(pointsToModify);
            totalMoney += Mathf.RoundToInt(buyPrice * pointsToModify.Count);
        }

        if (replaceDict.Count > 0)
        {
            foreach (var (area, points) in replaceDict)
            {
                // 翻新建筑区
                if (area is BuildingSite buildingSite)
                {
                    buildingSite.RemoveAreaPoints(points);
                    currentBuildingSite.AddAreaPoints(points);
                    // The old price is the sell price once construction on that site has
                    // progressed, else its buy price. Both are whole style prices, so the
                    // difference is multiplied by the point count and divided by four with integer
                    // division: new 100, old 60, 3 points gives 40*3/4 = 30.
                    var lastPrice = buildingSite.progress > 0
                                    ? buildingSite.style.GetSellPrice
                                    : buildingSite.style.GetBuyPrice;
                    totalMoney += (currentBuildingStyle.GetBuyPrice - lastPrice) * points.Count / 4;
                    UI_BuildMode_BuildingModePanel.instance.RegisterChangedBuildingSite(buildingSite);

                    continue;
                }
                
                var owner = (Building)area;
                // Walks backwards so RemoveAt does not shift indices still to be visited.
                for (int i = points.Count - 1; i >= 0; i--)
                {
                    var point = points[i];
                    // 从该设施移除点，添加到建筑区
                    if (owner.replaceDict.TryGetValue(point, out var bs))
                    {
                        bs.RemoveReplacePoint(point);
                        totalMoney -= bs.sellPrice;
                        UI_BuildMode_BuildingModePanel.instance.RegisterChangedBuildingSite(bs);
                    }

                    // A cell that already has the current style needs no replacement, so it is
                    // dropped and not charged. This is how a pending replacement is undone back to
                    // the cell's own style.
                    if (owner.styleDict.TryGetValue(point, out var style) && style == currentBuildingStyle)
                    {
                        points.RemoveAt(i);
                    }
                }
                
                currentBuildingSite.AddReplacePoints(points);
                totalMoney += Mathf.RoundToInt(buyPrice * points.Count);
            }
        }

        if (totalMoney != 0)
        {
            // AddMoney receives the negated sum: a cost of 30 subtracts 30, while a net refund
            // adds money. The build sound plays only when money moves.
            var moneyToAdd = -totalMoney;
            Module<SchoolModule>.Instance.AddMoney(moneyToAdd, MoneyUseType.Build);
            Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnBuildBuilding);
        }

        HideDragMoneyIconAfterBuild();
        
        UpdatePreview();
        
        UI_BuildMode_BuildingModePanel.instance.RegisterChangedBuildingSite(currentBuildingSite);
        currentBuilding.RefreshSelectionFrame();
    }

    /// <summary>
    /// Blocked with a tip while the building editor lock is held; otherwise the base rules decide.
    /// </summary>
    public override bool CheckCanStartBuild()
    {
        if (Module<MapModule>.Instance.BuildingSubModule.EditLocker.IsLocked)
        {
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("暂时无法编辑教学楼", "暂时无法编辑教学楼\n请先完成教学至“解锁时间控制”"));
            return false;
        }
        
        return base.CheckCanStartBuild();
    }

    protected override void Remove()
    {
        // Checks whether the building's cells left after removal stay connected. If they do, the
        // points are removed at once; otherwise the player must confirm splitting the building.
        using (CollectionPool.GetHashSetScope<Vector3Int>(out var points))
        {
            currentBuilding.GetTotalOccupy(points);
            points.RemoveRange(pointsToModify);
            if (ConnectednessTools.CheckConnectedness(points))
            {
                RemoveAndSplit(false);
                return;
            }
            
            lockChecking = true;
            CommonMessageBox.NewBox(Framework.I18nMgr.GetText("key询问是否拆分建筑标题", "拆分建筑"), Framework.I18nMgr.GetText("key询问是否拆分建筑", "确定要拆分建筑吗？该操作无法撤销。"), "",
                        new List<CommonButton.CommonButtonConfig>
                        {
                            CommonButton.NewConfirmConfig(() =>
                            {
                                RemoveAndSplit(true);
                            }),
                            CommonButton.NewCancelConfig(RefreshNeedCheckState)
                        },
                        true, onCloseCall: () =>
                        {
                            // Only the close callback releases the lock; cancelling also re-runs
                            // the check through RefreshNeedCheckState.
                            lockChecking = false;
                        }).UIPriority = 999f;
        }
    }

    protected override string tooHighMessage => Framework.I18nMgr.GetText("建筑已达到最大高度", null);

    /// <summary>
    /// The existing cells for connectedness checks are the building's own cells plus every cell of
    /// its building sites, so new points may attach to unfinished sites.
    /// </summary>
    protected override IEnumerable<Vector3Int> pointsToCheckConnectedness
    {
        get
        {
            List<Vector3Int> result = new(currentBuilding.Occupy);
            foreach (var buildingSite in currentBuilding.buildingSites)
            {
                result.AddRange(buildingSite.Occupy);
            }

            return result;
        }
    }

    /// <summary>
    /// Only adding to a building that already has cells must stay connected; the first placement
    /// for an empty building may go anywhere.
    /// </summary>
    protected override bool needCheckConnectedness
    {
        get
        {
            if (modifyMode != ModifiMode.Add)
            {
                return false;
            }

            using (CollectionPool.GetCollectionScope<List<Vector3Int>>(out var oriPoints))
            {
                currentBuilding?.GetTotalOccupy(oriPoints);
                return oriPoints.Count > 0;
            }
        }
    }

    /// <summary>
    /// Resets the merge and replace results so each pass starts empty.
    /// </summary>
    protected override void OnBeforeCheck(bool add)
    {
        toMerge.Clear();
        replaceDict.Clear();
    }

    /// <summary>
    /// A point directly above a building cell counts as connected, so upper floors can be stacked
    /// without touching neighbours on their own level. point is a struct copy, so lowering y does
    /// not affect the caller.
    /// </summary>
    protected override bool SkipCheckConnectedness(Vector3Int point)
    {
        point.y -= 1;
        return currentBuilding.Occupy.Contains(point);
    }

    /// <summary>
    /// A point belongs if it is a cell of the building itself or a cell of one of this building's
    /// sites.
    /// </summary>
    protected override bool CheckBelongToArea(Vector3Int point)
    {
        if (currentBuilding.Occupy.Contains(point))
        {
            return true;
        }

        if (Module<MapModule>.Instance.GetArea(point) is BuildingSite { building: var building } && building == currentBuilding)
        {
            return true;
        }

        return false;
    }

    protected override PointCheckResult CheckCanAdd(Vector3Int point, bool isInternal)
    {
        // Above ground level, a point needs a buildable base in the block below it.
        if (point.y != 0 && Module<MapModule>.Instance.GetBlock(point.x, point.y - 1, point.z).buildableBase <= 0)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("建造区域存在网格外"));
            return PointCheckResult.Fail;
        }

        // Another building's cells can be taken over only while the current building is empty.
        // That building then becomes a merge target, its cell may be queued for re-styling, and
        // the point returns Duplicate instead of Success.
        var building = Module<MapModule>.Instance.GetBuilding(point);
        if (building != null && building != currentBuilding)
        {
            // 当前建筑相邻的其他建筑
            using (CollectionPool.GetCollectionScope<List<Vector3Int>>(out var oriPoints))
            {
                currentBuilding.GetTotalOccupy(oriPoints);
                if (oriPoints.Count == 0)
                {
                    CheckReplace(point, building);
                    
                    toMerge.Add(building);
                    return PointCheckResult.Duplicate;
                }
                
                buildMessage.Append(Framework.I18nMgr.GetText("建造区域存在其他建筑"));
                return PointCheckResult.Fail;
            }
        }

        var furniture = Module<MapModule>.Instance.GetFurniture(point);
        if (furniture != null)
        {
            // Furniture on a non-internal point fails outright; on an internal point only
            // furniture that can be removed implicitly is allowed.
            if (!isInternal)
            {
                buildMessage.Append(Framework.I18nMgr.GetText("墙所在区域存在家具"));
                return PointCheckResult.Fail;
            }
            
            if (!furniture.CanRemoveImplicitly)
            {
                buildMessage.Append(Framework.I18nMgr.GetText("建造区域存在不可移除的家具"));
                return PointCheckResult.Fail;
            }
        }
        
        var area = Module<MapModule>.Instance.GetAreaUncheckPoint(point);
        if (area != null)
        {
            // A room of this building returns Duplicate, and its cell may only be queued for
            // re-styling.
            if (area is Room room && room.ParientBuilding == currentBuilding)
            {
                CheckReplace(point, currentBuilding);
                
                return PointCheckResult.Duplicate;
            }

            // A site of this building with another style has the point queued so ApplyAdd moves it
            // to the current site; a site of the same style needs nothing.
            if (area is BuildingSite buildingSite && buildingSite.building == currentBuilding)
            {
                // 覆盖翻新的建筑
                if (buildingSite.style != currentBuildingStyle)
                {
                    replaceDict.GetOrAddNew(buildingSite).Add(point);
                }
                
                return PointCheckResult.Duplicate;
            }

            // Any other area occupying the point blocks building.
            buildMessage.Append(Framework.I18nMgr.GetText("key建造区域被占用", "建造区域被占用"));
            return PointCheckResult.Fail;
        }
        
        return PointCheckResult.Success;
    }

    /// <summary>
    /// Queues a building cell for re-styling when its style differs, unless the current site
    /// already holds that replacement. A same-style cell is queued only if some site has a pending
    /// replacement there, so ApplyAdd can take it back.
    /// </summary>
    private void CheckReplace(Vector3Int point, Building building)
    {
        if (building.styleDict[point] != currentBuildingStyle)
        {
            if (currentBuildingSite == null || building.replaceDict.GetValueOrDefault(point) != currentBuildingSite)
            {
                replaceDict.GetOrAddNew(building).Add(point);
            }
        }
        else if (building.replaceDict.ContainsKey(point))
        {
            replaceDict.GetOrAddNew(building).Add(point);
        }
    }

    /// <summary>
    /// Fails only for a diagonal neighbour that is another building not yet marked for merging.
    /// Edge neighbours add that building to toMerge, and all other content is accepted.
    /// </summary>
    protected override bool CheckNeighborPoint(Vector3Int point, NeighborPointType type)
    {
        var building = Module<MapModule>.Instance.GetBuilding(point);
        if (building != null)
        {
            if (building != currentBuilding)
            {
                if (toMerge.Contains(building))
                {
                    return true;
                }

                if (type.HasFlag(NeighborPointType.Diagonal))
                {
                    buildMessage.Append(Framework.I18nMgr.GetText("建造区域不能与其他建筑相邻"));
                    return false;
                }
                
                toMerge.Add(building);
                return true;
            }
            
            return true;
        }

        if (Module<MapModule>.Instance.GetArea(point) is { } area)
        {
            // A site of another building causes a merge only on edge contact; diagonal contact is
            // allowed without merging.
            if (area is BuildingSite { building: var building2 } buildingSite)
            {
                if (building2 == currentBuilding)
                {
                    return true;
                }

                if (toMerge.Contains(building2))
                {
                    return true;
                }

                if (type.HasFlag(NeighborPointType.Diagonal))
                {
                    return true;
                }
                    
                toMerge.Add(building2);
                return true;
            }

            if (area is ProcedureStructure)
            {
                return true;
            }
        }
        
        return true;
    }

    protected override bool CheckCanRemove(Vector3Int point)
    { 
        // A cell with this building's cells or site cells above it holds up a higher floor and
        // cannot be removed.
        if (CheckBelongToArea(point + Vector3Int.up))
        {
            buildMessage.Append(Framework.I18nMgr.GetText("key无法拆除多层建筑的底部区域", "无法拆除多层建筑的底部区域。"));
            return false;
        }

        var area = Module<MapModule>.Instance.GetArea(point);
        // Unfinished site cells and pending replacements can always be removed.
        if (area is BuildingSite || currentBuilding.replaceDict.ContainsKey(point))
        {
            return true;
        }
        
        // Rooms other than the building pad must be removed as facilities first.
        if (area is Room { isBuildingPad: false })
        {
            buildMessage.Append(Framework.I18nMgr.GetText("key需要先拆除设施", "需要先拆除设施。"));
            return false;
        }
        
        // Above ground, hole cells and the eight planar neighbours of any hole are kept.
        if (point.y > 0)
        {
            if (currentBuilding.IsHole(point))
            {
                buildMessage.Append(Framework.I18nMgr.GetText("key无法拆除镂空区域", "无法拆除镂空区域。"));
                return false;
            }

            foreach (var off in DirToolKit.PlaneEightDir)
            {
                if (currentBuilding.IsHole(off + point))
                {
                    buildMessage.Append(Framework.I18nMgr.GetText("key无法拆除镂空区域的周围", "无法拆除镂空区域的周围。"));
                    return false;
                }
            }
        }
      
        return true;
    }

    protected override bool FinalCheckCanBuild(bool isAdd)
    {
        if (isAdd)
        {
            // In add mode, only the replaced points are checked against the school's money, at
            // buyPrice each: 8 points at 25 need 200.
            var totalReplaceCount = replaceDict.Values.Sum(ps => ps.Count);
            if (buyPrice * totalReplaceCount > Module<SchoolModule>.Instance.money)
            {
                buildMessage.Append(Framework.I18nMgr.GetText("资金不足"));
                return false;
            }
        }

        return base.FinalCheckCanBuild(isAdd);
    }

    /// <summary>
    /// Fills in missing arguments. A null style keeps the current style or takes the first
    /// registered one. A null building becomes the one being edited in the panel, or a new building
    /// with a unique id.
    /// </summary>
    public void SetData(Building building, BuildingStyleV2 style)
    {
        if (style == null)
        {
            if (currentBuildingStyle != null)
            {
                style = currentBuildingStyle;
            }
            else
            {
                style = BuildingSubModule.styleDic.First().Value;
            }
        }
        
        if (building == null)
        {
            if (UI_BuildMode_BuildingModePanel.instance.isEditing)
            {
                building = UI_BuildMode_BuildingModePanel.instance.currentBuilding;
            }
            else
            {
                building = Module<MapModule>.Instance.BuildingSubModule.CreateBuilding(Utilities.NewUniqueLongId(), style.ID);
            }
        }
        
        currentBuilding = building;
        currentBuildingStyle = style;

        // Reuses a site of this building and style that has not started (progress 0); null makes
        // Add create a new one.
        currentBuildingSite = Module<MapModule>.Instance.BuildingSubModule.buildingSites.FirstOrDefault(bs => bs.progress == 0 && bs.building == building && bs.style == style);
    }

    protected override void StartBuildInternal()
    {
        base.StartBuildInternal();
        
        Module<MapModule>.Instance.FloorViewSubModule.RefrenshFloorView();
        Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(currentBuilding);
        Module<MapModule>.Instance.MapSelecterSubModule.Disable(false);
        
        Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);

        GPUInstanceDrawerGroupV3.GetDrawer(2, 1).CullY = true;

        // Outside panel editing, the UI stack is reset to just the building panel, which is then
        // bound to the current building.
        if (!UI_BuildMode_BuildingModePanel.instance.isEditing)
        {
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("建筑建造模式"));

            UI_Main.Instance.UITopSSM.PopAllStates();
            UI_Main.Instance.UITopSSM.PushState(UI_BuildMode_BuildingModePanel.instance);

            UI_BuildMode_BuildingModePanel.instance.SetData(currentBuilding);
        }
        
        UpdatePreview();
    }

    /// <summary>
    /// Clears the session's building and site, so the next session depends on SetData, and removes
    /// the preview.
    /// </summary>
    protected override void StopBuildInternal()
    {
        base.StopBuildInternal();
        
        currentBuilding = null;

        currentBuildingSite = null;
        
        GlobalToolsModule.onRefreshBuildableGrid = null;
        
        Module<MapModule>.Instance.FloorViewSubModule.RefrenshFloorView();
        
        Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);
      
        RemovePreview();
    }

    /// <summary>
    /// Rebuilds the preview from scratch. The old instances are taken off the renderer, then every
    /// building site's cells and pending replacement points are mapped to that site's style ID.
    /// </summary>
    public void UpdatePreview()
    {
        if (tempData != null)
        {
            foreach (var shelfData in tempData)
            {
                shelfData.RemoveFromRenderer();
            }

            tempData = null;
        }

        previewData.Clear();
        
        foreach (var bs in Module<MapModule>.Instance.BuildingSubModule.buildingSites)
        {
            foreach (var point in bs.Occupy.Concat(bs.pointsToReplace))
            {
                var id = bs.style.ID;
                previewData.Add(point, new Zennerix.Procedural.ProceduralUtility.GridData(id));
            }
        }
        
        previewRenderer.porperty.SetPorperty(balconyWallKey, false);
        previewRenderer.porperty.SetPorperty("MaterialIndex", 1);
        previewRenderer.UpdateInstance();
        // The produced instances are copied out and the renderer's list is cleared, so tempData
        // alone holds them until the next update or RemovePreview.
        tempData = previewRenderer.instanceData.InstanceObjects.ToArray();
        previewRenderer.instanceData.InstanceObjects.Clear();
    }

    public void RemovePreview()
    {
        if (tempData != null)
        {
            foreach (var shelfData in tempData)
            {
                shelfData.RemoveFromRenderer();
            }

            tempData = null;
        }
    }
    
    /// <summary>
    /// Renderer property key that UpdatePreview sets to false for the preview.
    /// </summary>
    public const string balconyWallKey = "balcony";

    /// <summary>
    /// Removes the selected points from the building and its sites and refunds them. With split,
    /// the building is then broken apart and the panel closed; otherwise the preview and selection
    /// frame are refreshed.
    /// </summary>
    private void RemoveAndSplit(bool split)
    {
        removedPoints.Clear();
        int totalReturn = 0;
        // Building cells removed at the bound's height refund sellPrice each, rounded: 5 cells at
        // 25 return 125. Site cells refund their own site's sellPrice per point.
        int removeCount = Module<MapModule>.Instance.RemoveBuildingPoints(currentBuilding, innerBound.pos.y, pointsToModify, removedPoints);
        totalReturn += Mathf.RoundToInt(sellPrice * removeCount);
        foreach (var buildingSite in currentBuilding.buildingSites)
        {
            var pointRemoved = buildingSite.RemoveAreaPoints(pointsToModify);
            if (pointRemoved > 0)
            {
                totalReturn += buildingSite.sellPrice * pointRemoved;
                UI_BuildMode_BuildingModePanel.instance.RegisterChangedBuildingSite(buildingSite);
            }
        }
        
        if (removeCount != 0)
        {
            // Spawns one smoke effect per removed point, each placed at a randomly chosen removed
            // point, so positions can repeat.
            for (int i = 0; i < removedPoints.Count; i++)
            {
                GlobalToolsModule.mapObjectDeleter.pool.Spawn("Smoke").transform.position =
                        TiledMapTransfrom.GridPosToworldPos(removedPoints[Random.Range(0, removedPoints.Count)]);
            }
            
            Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnRemoveBuilding);
        }

        // Only a positive refund is paid out.
        if (totalReturn > 0)
        {
            Module<SchoolModule>.Instance.AddMoney(totalReturn, MoneyUseType.Build);
        }
        
        HideDragMoneyIconAfterBuild();
      
        if (split)
        {
            Module<MapModule>.Instance.BuildingSubModule.SplitBuilding(currentBuilding);
            UI_BuildMode_BuildingModePanel.instance.EndDirectly();
        }
        else
        {
            UpdatePreview();
            currentBuilding.RefreshSelectionFrame();
        }
    }
}
