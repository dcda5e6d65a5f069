/*
 * Keeps the map's buildings in a dictionary keyed by instance id, registering each with the area
 * sub-module when created and unregistering it when removed. It also drives construction sites
 * every frame, pausing them when the game requires. Loading uses the V2 building list when it has
 * entries. Otherwise it splits the legacy single building into connected groups with a
 * breadth-first flood fill. Saving writes every building back in V2 form, with its sites as JSON
 * and its holes shifted down one cell. Sites are added at once but removed only at the start of
 * the next update, and split and merge rebuild buildings and then reassign their sites, rooms and
 * holes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine.Utility;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.Map;
using Zennerix.Map.Object;
using Zennerix.Procedural;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs.WorldNs {
    public class BuildingSubModule : MapSubModule, IUpdatable {
#region public variables

        /// <summary>
        /// Keyed by instance id; CreateBuilding uses Add, so creating a second building with an id
        /// already present throws.
        /// </summary>
        public readonly Dictionary<long, Building> buildingDic = new();

        public LogicLock EditLocker { get; } = new();

#endregion

#region 数据

        /// <summary>
        /// Sites ticked each frame by OnUpdate; additions land here directly, removals go through
        /// buildingSitesToRemove first.
        /// </summary>
        private readonly List<BuildingSite> buildingSiteList = new();
        public IEnumerable<BuildingSite> buildingSites => buildingSiteList;

#endregion

        /// <summary>
        /// Raised once per RemoveBuilding call, so CleanData, MergeBuildings and SplitBuilding each
        /// fire it once for every building they remove.
        /// </summary>
        public event Action OnBuildingRemove;

        public Action OnStartBuild4Grids;
        public Action OnFinishBuild4Grids;

#region 建筑工程

        /// <summary>
        /// Pending removals, applied at the start of the next OnUpdate before any site is ticked,
        /// so unregistering never changes buildingSiteList while it is being looped over.
        /// </summary>
        private List<BuildingSite> buildingSitesToRemove = new();

        public GameObjectPool WallPool {
            get { return PoolManager.Instance.GameObjectPool; }
        }

        /// <summary>
        /// 建筑效率= Max(0.01,进度条速度+（强制修节点）（主楼施工调节器）+单个建筑的强制调节)
        /// </summary>
        public float buildingTimeFactor {
            // Floors the factor at 0.01, so a property value of -0.5 or 0 still yields 0.01, never
            // zero or a negative rate.
            get => Mathf.Max(0.01f, buildingTimeFactorProperty.Value);
        }

        /// <summary>
        /// 施工速度=（主楼施工调节器）
        /// </summary>
        public readonly Property<float> buildingTimeFactorProperty = new() { RawValue = 1 };

        /// <summary>
        /// 施工耗费=（强制修节点）=SiteManager.PriceFactor（主楼施工调节器）
        /// </summary>
        public readonly Property<float> deltaPriceProperty = new();

        /// <summary>
        /// 没做完的地建
        /// </summary>
        private Dictionary<Vector3Int, Zennerix.Procedural.ProceduralUtility.GridData> hollowBounds = new();

        /// <summary>
        /// 地建镂空表现
        /// </summary>
        private ProceduralRenderer hollowRenderer;

#endregion

        /// <summary>
        /// 创建一栋建筑，生产出除了墙、屋顶的东西
        /// </summary>
        public Building CreateBuilding(long instanceId, int buildingStyleId) {
            var style = GetBuildingStyleById(buildingStyleId);
            var building = new Building(instanceId);
            // Throws if instanceId is already in buildingDic, before the area module ever sees the
            // building.
            buildingDic.Add(instanceId, building);

            var areaModule = Owner.AreaSubModule;
            areaModule.RegisterArea(building);

            return building;
        }

#region 风格相关

        public static Dictionary<int, BuildingStyleV2> styleDic;

#endregion

        public Building GetBuilding(long areaInstanceId) {
            // Id 0 short-circuits to null; any other id not in the dictionary also yields null.
            if (areaInstanceId == default)
                return null;

            return !buildingDic.TryGetValue(areaInstanceId, out var building) ? null : building;
        }

        public void CleanData() {
            // Iterates a snapshot because RemoveBuilding deletes entries from buildingDic during
            // the loop.
            foreach (var building in buildingDic.Values.ToArray()) {
                RemoveBuilding(building);
            }
        }

        public void RemoveBuilding(Building building) {
            // Passes a copy of the manual holes with false before Release; SplitBuilding copies
            // these holes before calling here and re-applies them with true on the new buildings.
            building.SetHolesFromAbove(building.manualHoles.ToArray(), false);
            building.Release();
            buildingDic.Remove(building.InstanceId);
            var areaModule = Owner.AreaSubModule;
            areaModule.UnregisterArea(building);
            OnBuildingRemove?.Invoke();
        }

        public void RefreshDisplay() {
            foreach (var building in buildingDic.Values) {
                building.RefreshDisplay();
            }
        }

        /// <summary>
        /// Keys are the cell above each given point, e.g. (3,0,5) is stored as (3,1,5); adding a
        /// key twice just overwrites it, and removing an absent key does nothing, then the renderer
        /// is refreshed either way.
        /// </summary>
        public void UpdateHollow(IEnumerable<Vector3Int> pointsBelow, bool add) {
            if (add) {
                foreach (var pos in pointsBelow) {
                    hollowBounds[pos + Vector3Int.up] = default;
                }
            }
            else {
                foreach (var pos in pointsBelow) {
                    hollowBounds.Remove(pos + Vector3Int.up);
                }
            }

            UpdateHollowRenderer();
        }

        public void UpdateHollowRenderer() {
            // Null until OnStart has created the renderer, so calls made earlier only update
            // hollowBounds.
            if (hollowRenderer) {
                hollowRenderer.UpdateInstance(true);
            }
        }

#region loading

        protected override void OnStart() {
            base.OnStart();

            // The renderer sits under the map root at the origin, and its Bound property is given
            // this same hollowBounds dictionary, so later UpdateHollow edits show after
            // UpdateInstance.
            hollowRenderer =
                ObjectTable.GetGameObjectDataInstanceComponment<ProceduralRenderer>("HollowRenderer",
                    Module<MapModule>.Instance.MapRootTrans);
            hollowRenderer.transform.position = default;
            hollowRenderer.porperty.SetPorperty("Bound", hollowBounds);

            BuildStyleDic();
        }

        /// <summary>
        /// 构建建筑风格字典
        /// </summary>
        public static void BuildStyleDic() {
            // Rebuilds from scratch each call; a style ID repeated across style groups makes Add
            // throw.
            styleDic = new Dictionary<int, BuildingStyleV2>();
            foreach (var styleGroup in BuildingStyleTable.globalConfig.styleGroups) {
                foreach (var style in styleGroup.styles) {
                    styleDic.Add(style.ID, style);
                }
            }
        }

        public static int GetBuildingStyleCount() {
            // Lazily builds the static table so style lookups work even before any OnStart has
            // run.
            if (styleDic == null)
                BuildStyleDic();
            return styleDic.Count;
        }

        public static BuildingStyleV2 GetBuildingStyleById(int id) {
            if (styleDic == null)
                BuildStyleDic();
            // An unknown id leaves s at its default, which is returned.
            styleDic.TryGetValue(id, out var s);
            return s;
        }

        protected override void OnCleanMap() {
            base.OnCleanMap();

            CleanData();
        }

        protected override void OnLoadFromMapPO(Map_PO mapPO) {
            base.OnLoadFromMapPO(mapPO);

            // The V2 branch runs only when it holds at least one building; an empty or missing
            // list falls through to the legacy data.
            if (mapPO.BuildingV2?.Buildings.Count > 0) {
                foreach (var building in mapPO.BuildingV2.Buildings) {
                    long instanceId = building.InstanceId;
                    // Records saved with id 0 but a Guid get an id derived from that Guid.
                    if (instanceId == 0 && !string.IsNullOrEmpty(building.Guid)) {
                        instanceId = Utilities.ConvertGuid2Int64(building.Guid);
                    }

                    // The building's style comes from its first point, or 0 when Points is null.
                    var b = CreateBuilding(instanceId, building.Points?.TryGet(0).StyleID ?? 0);
                    b.customName = building.customName;
                    b.overwrideGroundID = building.overwrideGroundID;
                    b.overwrideWallID = building.overwrideWallID;
                    b.InitAreaPoints(building.Points.ConvertArray<BuildingPoint_PO, (Vector3Int pos, int styleId)>(
                        p =>
                            (p.Point, p.StyleID)), false);
                    if (building.buildingSites != null) {
                        // Sites are rebuilt from the JSON written by OnSaveToMapPO and linked back
                        // to their new building before AfterDeserialize.
                        foreach (var o in Newtonsoft.Json.JsonConvert.DeserializeObject<BuildingSite[]>(building.buildingSites)) {
                            o.building = b;
                            o.AfterDeserialize();
                        }
                    }

                    if (building.holes != null) {
                        // Holes were saved shifted one cell down and are passed here as stored.
                        b.SetHoles(building.holes, null, true);
                    }
                }
            }
            else if (mapPO.Building != null) {
                // legacy
                // 经过以前的存档升级会有多个独立建筑在同一个Building中
                // 根据内容拆分出多个建筑，并保证筑造信息的正确性
                var building = mapPO.Building;
                // styleDict.Add throws if the legacy data lists the same point twice.
                HashSet<Vector3Int> totalSet = new();
                Dictionary<Vector3Int, int> styleDict = new();
                for (int i = 0; i < building.Items.Count; i++) {
                    var item = building.Items[i];
                    totalSet.Add(item.Point);
                    styleDict.Add(item.Point, item.StyleID);
                }

                Queue<Vector3Int> queue = new();
                // Flood fill: each pass takes any unvisited cell and gathers every cell reachable
                // through neighbours at distance 1 or less. Only face neighbours connect: (0,0,0)
                // and (1,1,0) are √2 apart and end up in separate buildings. Each dequeued cell
                // scans all remaining cells.
                while (totalSet.Count > 0) {
                    var first = totalSet.First();
                    queue.Enqueue(first);
                    totalSet.Remove(first);

                    // Each connected group gets a fresh id and takes the style of the cell that
                    // seeded it.
                    var building2 = CreateBuilding(Utilities.NewUniqueLongId(), styleDict[first]);
                    List<Vector3Int> list = new();

                    while (queue.Count > 0) {
                        var p = queue.Dequeue();
                        list.Add(p);

                        foreach (var item in totalSet.ToArray()) {
                            var dp = item - p;
                            if (dp.magnitude > 1) {
                                continue;
                            }

                            queue.Enqueue(item);
                            totalSet.Remove(item);
                        }
                    }

                    building2.InitAreaPoints(list.Convert(p =>
                        (p, styleDict[p])), false);
                }
            }
        }

        protected override void OnLoadMapCompleted() {
            base.OnLoadMapCompleted();

            RefreshDisplay();
        }

        protected override void OnSaveToMapPO(Map_PO mapPO) {
            base.OnSaveToMapPO(mapPO);

            // Replaces any previous V2 data on mapPO with a freshly built list.
            var buildingPO = new Building_POV2();
            mapPO.BuildingV2 = buildingPO;
            foreach (var building in buildingDic.Values) {
                if (building == null)
                    continue;

                var item = new BuildingItem_POV2();
                // Only InstanceId is written; the Guid fallback in loading applies only to older
                // records.
                item.Guid = null;
                item.InstanceId = building.InstanceId;
                item.customName = building.customName;
                item.overwrideGroundID = building.overwrideGroundID;
                item.overwrideWallID = building.overwrideWallID;
                item.Points = new BuildingPoint_PO[building.Occupy.Count];
                for (int i = 0; i < building.Occupy.Count; i++) {
                    var pos = building.Occupy[i];
                    var point = default(BuildingPoint_PO);
                    point.Point = pos;
                    // Cells with no style entry are saved with style 0.
                    point.StyleID = building.styleDict.TryGetValue(pos, out var style) ? style.ID : 0;
                    item.Points[i] = point;
                }

                try {
                    // A serialization failure is logged and the building is still saved, without
                    // its site data.
                    item.buildingSites = Newtonsoft.Json.JsonConvert.SerializeObject(building.buildingSites);
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }

                try {
                    // Holes are saved one cell down, e.g. (2,3,2) is stored as (2,2,2).
                    item.holes = building.manualHoles.Convert(p => p + Vector3Int.down).ToArray();
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }

                buildingPO.Buildings.Add(item);
            }
        }

#endregion

#region building site

        /// <summary>
        /// Last pause state, so audio is switched only when the state changes, not on every frame.
        /// </summary>
        private bool wasPaused;

        void IUpdatable.OnUpdate(float dt) {
            // State management
            if (buildingSitesToRemove.Count > 0) {
                if (buildingSiteList.Count > 0) {
                    buildingSiteList.RemoveRange(buildingSitesToRemove);
                }

                buildingSitesToRemove.Clear();
            }

            // Pauses during rest time, on a zero delta, or while the building-mode panel is
            // editing.
            bool shouldPause = Module<TimeModule>.Instance.IsRest || dt == 0 ||
                               UI_BuildMode_BuildingModePanel.instance.isEditing;
            if (shouldPause != wasPaused) {
                wasPaused = shouldPause;
                foreach (var item in buildingSiteList) {
                    item.RefreshAudioPause(shouldPause);
                }
            }

            // While paused, sites keep their state and are not advanced.
            if (shouldPause)
                return;

            if (buildingSiteList.Count > 0) {
                foreach (var buildingSite in buildingSiteList) {
                    buildingSite.Update();
                }
            }
        }

        public void RegisterBuildingSite(BuildingSite site) {
            buildingSiteList.Add(site);
        }

        public void UnregisterBuildingSite(BuildingSite site) {
            buildingSitesToRemove.Add(site);
        }

#endregion

#region 整理区块

        /// <summary>
        /// 整理建筑
        /// 需要发送 UI_WarningNotice.NoticeMessage(notice);
        /// </summary>
        public void MergeBuildings(Building mainBuilding, IEnumerable<Building> toMerge) {
            // Each merged building is folded into the main one and then removed, firing
            // OnBuildingRemove each time; the main building is refreshed once at the end.
            foreach (var building in toMerge) {
                building.MergeInto(mainBuilding);
                RemoveBuilding(building);
            }

            mainBuilding.RefreshDisplay();
        }

        public void SplitBuilding(Building old) {
            using var scope = CollectionPool.GetCollectionScope<List<Vector3Int>>(out var totalList);
            old.GetTotalOccupy(totalList);
            // Cells with a style entry become building points; any other cell is looked up as a
            // construction-site cell.
            HashSet<Vector3Int> totalSet = new(totalList);

            var styleDict = new Dictionary<Vector3Int, int>();
            foreach (var (k, v) in old.styleDict) {
                styleDict[k] = v.ID;
            }

            Dictionary<Vector3Int, BuildingSite> buildingSiteDict = new();
            Dictionary<Vector3Int, Building> occupy2Building = new();

            List<Building> newBuildingList = new();
            List<BuildingSite> siteList = new();

            // Site cells that are already building cells are dropped. An empty site is destroyed.
            // A site now in several pieces is destroyed and replaced by one new site per island,
            // keeping its style. A connected site is detached and kept.
            foreach (var old_buildingSite in old.buildingSites.ToArray()) {
                var hashSet = old_buildingSite.Occupy.ToHashSet();
                hashSet.RemoveWhere(p => styleDict.ContainsKey(p));

                if (hashSet.Count == 0) {
                    old_buildingSite.Destroy();
                    continue;
                }

                if (!hashSet.CheckConnectedness()) {
                    old_buildingSite.Destroy();

                    foreach (var list in hashSet.SplitToIslands()) {
                        var newSite = new BuildingSite() { style = old_buildingSite.style };
                        newSite.AddAreaPoints(list);
                        siteList.Add(newSite);
                    }
                }
                else {
                    old_buildingSite.building = null;
                    siteList.Add(old_buildingSite);
                }
            }

            foreach (var buildingSite in siteList) {
                foreach (var v in buildingSite.Occupy) {
                    buildingSiteDict[v] = buildingSite;
                }
            }

            // Flag and hole copy are taken before RemoveBuilding, which releases the old building
            // and passes its holes to SetHolesFromAbove.
            old.noRemoveFurnitureInRelease = true;
            var oldHoles = old.manualHoles.ToArray();
            RemoveBuilding(old);

            // 连线

            Queue<Vector3Int> queue = new();
            // Same face-neighbour flood fill as the legacy load; each group becomes a new
            // building, named e.g. "Hall-1", "Hall-2" when the old name is not blank.
            while (totalSet.Count > 0) {
                var first = totalSet.First();
                queue.Enqueue(first);
                totalSet.Remove(first);

                var building2 = CreateBuilding(Utilities.NewUniqueLongId(), 0);
                newBuildingList.Add(building2);

                if (!string.IsNullOrWhiteSpace(old.customName)) {
                    building2.SetBuidingName($"{old.customName}-{newBuildingList.Count}");
                }

                List<(Vector3Int pos, int id)> list = new();


                while (queue.Count > 0) {
                    var p = queue.Dequeue();

                    // Every visited cell, building or site, is mapped to its new building for the
                    // room and hole passes below.
                    occupy2Building[p] = building2;
                    if (styleDict.TryGetValue(p, out var styleId)) {
                        list.Add((p, styleId));
                    }
                    else {
                        if (buildingSiteDict.TryGetValue(p, out var site)) {
                            site.building = building2;
                        }
                    }

                    foreach (var item in totalSet.ToArray()) {
                        var dp = item - p;
                        if (dp.magnitude > 1) {
                            continue;
                        }

                        queue.Enqueue(item);
                        totalSet.Remove(item);
                    }
                }

                // Only styled cells become area points; site cells are linked through the site's
                // building instead.
                building2.InitAreaPoints(list, true);
                building2.RefreshDisplay();
            }

            foreach (var room in Module<MapModule>.Instance.RoomSubModule.roomDict.Values) {
                if (room.ParientBuilding == old) {
                    // A room takes the new building owning its first cell; an empty room looks up
                    // (0,0,0), and a cell owned by no new building gives null.
                    room.ParientBuilding = occupy2Building.GetValueOrDefault(room.Occupy.FirstOrDefault());
                }
            }

            foreach (var newBuilding in newBuildingList) {
                // A hole goes to the building owning the cell below it, e.g. hole (4,2,1) follows
                // cell (4,1,1); holes over no new building are dropped.
                var holes = oldHoles.Where(h =>
                    occupy2Building.GetValueOrDefault(h + Vector3Int.down) == newBuilding).ToArray();
                if (holes.Length > 0) {
                    newBuilding.SetHolesFromAbove(holes, true);
                }
            }
        }

#endregion
    }
}
