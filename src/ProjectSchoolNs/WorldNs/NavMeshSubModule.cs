/*
 * Keeps Unity navigation meshes for the area outside the map and for each floor up to date, and
 * answers path queries against them. Floor rebuilds go through UpdateNavMesh. While the map is
 * hidden or a load is running, floors are parked in dirtyNavmeshFloor. Immediate requests, or
 * floors with no data yet, are baked synchronously. Other requests set a flag in floorTasks, which
 * OnUpdate turns into at most one asynchronous update per floor at a time. After loading,
 * UpdateNavMeshRepeatedly rebakes everything and schedules more passes while connection-dependent
 * facilities stay unmet. FindPath snaps both ends onto the mesh, then tries direct, reversed and
 * relay-point routes, sharing navMeshPath and the static cornersCache.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.Map;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;

namespace ProjectSchoolNs.WorldNs
{
    public class NavMeshSubModule : MapSubModule, IUpdatable
    {
        /// <summary>
        /// One slot per floor: the pending async operation and a flag that asks for a rebuild. It
        /// is created lazily with MapSize.y entries by OnUpdate or UpdateNavMesh. While the
        /// operation is non-null, OnUpdate skips the floor but leaves the flag set, so a request
        /// that arrives during a rebuild is served after the completion callback clears the
        /// operation.
        /// </summary>
        private (AsyncOperation, bool)[] floorTasks;

        // 电梯的根节点
        public Transform elevatorRoot;

        /// <summary>
        /// Floors requested while the map was hidden or loading. OnUpdate replays them every tick,
        /// and the set merges repeated requests for the same floor.
        /// </summary>
        private readonly HashSet<int> dirtyNavmeshFloor = new HashSet<int>();
        public readonly Dictionary<int3, Elevator> elevatorDict = new Dictionary<int3, Elevator>();
        /// <summary>
        /// Reused by every TryFindPathByStrategy1 call, so each result is read from it right after
        /// CalculatePath, before the next query overwrites it.
        /// </summary>
        private NavMeshPath navMeshPath = new NavMeshPath();
        /// <summary>
        /// Static corner buffer shared by all instances and by the static IsReacheable. Its
        /// contents are valid only until the next corner read, and a path with more than 1024
        /// corners is cut to what fits.
        /// </summary>
        private static Vector3[] cornersCache = new Vector3[1024];

        /// <summary>
        /// Raised after whole-map or single-floor rebuilds. OnNavMeshRebakeFloor also carries the
        /// floor index, both after a synchronous bake with notifyRebake and when an async update
        /// completes.
        /// </summary>
        public event Action OnNavMeshRebake;
        public event Action<int> OnNavMeshRebakeFloor;

        protected override void OnStart()
        {
            base.OnStart();
            // Parenting under MapRoot keeps the elevator container inside the map hierarchy, so it
            // is destroyed along with that hierarchy.
            GameObject elevarorRootGo = new GameObject("Elevator Root");
            elevatorRoot = elevarorRootGo.transform;
            elevatorRoot.parent = Module<MapModule>.Instance.MapRoot.transform;

        }


        protected override void OnLoad()
        {
            base.OnLoad();
            // Each subscription here is removed again in OnUnload, so handlers do not pile up
            // across reloads.
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded += OnArchiveLoaded;
            Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged += OnLoadingStateChanged;
        }

        protected override void OnUnload()
        {
            Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged -= OnLoadingStateChanged;
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded -= OnArchiveLoaded;
            base.OnUnload();
        }

        /// <summary>
        /// IsLoading turning false means loading has ended. The call with 0 bakes once with no
        /// retries. Five frames later a second sequence starts with 3, which bakes up to three
        /// times in total.
        /// </summary>
        private void OnLoadingStateChanged(object sender, GameLoadingEventArgs e)
        {
            //存档加载完毕, rebake
            if (!e.IsLoading)
            {
                UpdateNavMeshRepeatedly(0);
                Singleton<TimerManager>.Instance.AddDelayFrameCall(5, () =>
                {
                    UpdateNavMeshRepeatedly(3);
                });
            }
        }

        /// <summary>
        /// Bakes every floor synchronously with per-floor notifications off, then raises a single
        /// OnNavMeshRebake. An exception thrown by a subscriber is logged instead of being passed
        /// on.
        /// </summary>
        private void OnArchiveLoaded()
        {
            UpdateAllNavMesh(true, false);
            try
            {
                OnNavMeshRebake?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// 使用tick的方式最多尝试rebake maxRetry - 1次
        /// </summary>
        /// <param name="maxRetry"></param>
        private void UpdateNavMeshRepeatedly(int maxRetry)
        {
            // Decrementing first sets the number of passes. With 3, passes run at 2, 1 and 0, and
            // the one at 0 stops after baking. With 0 or 1, the method bakes once and stops.
            maxRetry--;
            try
            {
                UpdateAllNavMesh(true, false);
                OnNavMeshRebake?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            if (maxRetry <= 0)
            {
                return;
            }

            // Each facility has only its first ConnectedNeeded condition checked. Any true one
            // ends the retries. A retry happens only when at least one was false and none was
            // true. Facilities without such a condition never cause a retry.
            try
            {
                bool hasConnectUnsuccessed = false;
                foreach (var (id, facility) in Module<MapModule>.Instance.FacilitySubModule.MapFacilities)
                {
                    if (facility == null)
                    {
                        continue;
                    }

                    foreach (var condition in facility.OperatingConditionsInstance)
                    {
                        if (condition == null)
                        {
                            continue;
                        }

                        if (condition is ConnectedNeeded needUnderground)
                        {
                            if (needUnderground.IsTrue)
                            {
                                return;
                            }

                            hasConnectUnsuccessed = true;
                            break;
                        }
                    }
                }

                if (!hasConnectUnsuccessed)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return;
            }

            // The next pass runs five frames later with the already decremented count, which ends
            // the chain.
            Singleton<TimerManager>.Instance.AddDelayFrameCall(5, () => { UpdateNavMeshRepeatedly(maxRetry); });
        }

        public bool CalculatePath(Vector3 current, Vector3 destnation, NavMeshPath path, int areaMask = NavMesh.AllAreas)
        {
            // Infinite coordinates on either end return false without querying the mesh.
            if (float.IsInfinity(current.x) || float.IsInfinity(current.y) || float.IsInfinity(current.z))
            {
                return false;
            }

            if (float.IsInfinity(destnation.x) || float.IsInfinity(destnation.y) || float.IsInfinity(destnation.z))
            {
                return false;
            }

            return NavMesh.CalculatePath(current, destnation, areaMask, path);
        }

        /// <summary>
        /// 寻路时当前位置和目的地都在navmesh上
        /// </summary>
        /// <param name="current"></param>
        /// <param name="destnation"></param>
        /// <param name="sampleDistance"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool CalculatePathSafe(Vector3 current, Vector3 destnation, float sampleDistance, NavMeshPath path,
            int areaMask = NavMesh.AllAreas)
        {
            // Both ends are snapped to the nearest mesh point within sampleDistance. The method
            // fails if either end lies farther from the mesh than that.
            if (!NavMesh.SamplePosition(current, out var hitInfo, sampleDistance, areaMask))
            {
                return false;
            }

            {
                current = hitInfo.position;
                if (!NavMesh.SamplePosition(destnation, out hitInfo, sampleDistance, areaMask))
                {
                    return false;
                }

                destnation = hitInfo.position;
                return NavMesh.CalculatePath(current, destnation, areaMask, path);
            }
        }

        /// <summary>
        /// Checks how close the path's last corner is to dest. If the path is null or has no
        /// corners, lastPoint stays at positive infinity and the result is false. Example: a path
        /// ending at (0,0,0) with dest (1,0,1) is about 1.414 away, so it counts as reachable,
        /// while dest (2,0,0) is 2 away and fails. The call overwrites cornersCache.
        /// </summary>
        public static bool IsReacheable(Vector3 dest, NavMeshPath path, out Vector3 lastPoint)
        {
            lastPoint = float.PositiveInfinity * Vector3.one;
            if (path == null)
            {
                return false;
            }

            int count = path.GetCornersNonAlloc(cornersCache);
            if (count <= 0)
            {
                return false;
            }

            lastPoint = cornersCache[count - 1];
            if ((lastPoint - dest).magnitude > 1.767767f)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// On failure, ClosestPoint is the zero vector, so callers must check the return value.
        /// </summary>
        public bool SamplePosition(Vector3 point, out Vector3 ClosestPoint, float distance, int areaMask = NavMesh.AllAreas)
        {
            if (NavMesh.SamplePosition(point, out NavMeshHit hit, distance, areaMask))
            {
                ClosestPoint = hit.position;
                return true;
            }

            ClosestPoint = default;
            return false;
        }

        public void UpdateAllNavMeshImmediate()
        {
            UpdateAllNavMesh(true, true);
        }

        /// <summary>
        /// Bakes the outside-map surfaces synchronously, then floors 0 to MapSize.y-1 in order
        /// through UpdateNavMesh. An exception stops the remaining floors and is only logged. With
        /// immediate false, floors that already have data are merely flagged for OnUpdate.
        /// </summary>
        public void UpdateAllNavMesh(bool immediate, bool notifyRebake = true)
        {
            try
            {
                //地图外面
                UpdateMapNavMesh();
                //每一层
                int floor = 0;
                while (floor < Module<MapModule>.Instance.MapSize.y)
                {
                    UpdateNavMesh(floor, immediate, notifyRebake);
                    floor++;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Widens the search in three steps. First a small fixed radius, then a radius scaled by
        /// the floor count (4 floors give about 14.14), then the closest mesh edge. It returns zero
        /// and false if all three fail.
        /// </summary>
        public bool TryGetValidPosition(Vector3 position, out Vector3 validPosition, int areaMask = NavMesh.AllAreas)
        {
            if (NavMesh.SamplePosition(position, out var hitInfo, 2.4748738f, areaMask))
            {
                validPosition = hitInfo.position;
                return true;
            }

            if (NavMesh.SamplePosition(position, out hitInfo, 3.535534f * Module<MapModule>.Instance.MapSize.y,
                    areaMask))
            {
                validPosition = hitInfo.position;
                return true;
            }

            if (NavMesh.FindClosestEdge(position, out hitInfo, areaMask))
            {
                validPosition = hitInfo.position;
                return true;
            }

            validPosition = Vector3.zero;
            return false;
        }

        private void UpdateMapNavMesh()
        {
            var mapSurfaces = Owner.MapRoot.NavMeshSurfaces;
            if (mapSurfaces == null || mapSurfaces.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < mapSurfaces.Count; i++)
            {
                // Unity's bool conversion skips entries whose surface component has been
                // destroyed.
                if (mapSurfaces[i])
                {
                    mapSurfaces[i].BuildNavMesh();
                }
            }
        }


        /// <summary>
        /// Starts async updates for flagged floors that have no operation running, then replays
        /// floors parked in dirtyNavmeshFloor.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            if (floorTasks == null)
            {
                floorTasks = new (AsyncOperation, bool)[Module<MapModule>.Instance.MapSize.y];
            }

            for (int i = 0; i < floorTasks.Length; i++)
            {
                if (floorTasks[i].Item2 == false)
                {
                    continue;
                }

                if (floorTasks[i].Item1 != null)
                {
                    continue;
                }

                // The flag is cleared before the update starts, so a request made during the
                // rebuild sets it again and triggers another rebuild later.
                floorTasks[i].Item2 = false;
                var surface = Owner.FloorViewSubModule.GetFloorManager(i).Navmesh;
                //烘焙地面的nav mesh. 整层都可以操作. 前提是设施，墙之类的建造信息都得更新完. 原来nav mesh的计算是包含了设施，墙的
                //现在设施会动态障碍，墙做影响会导致pivot误差太大
                //烘焙前强制打开
                var floorManager = Owner.FloorViewSubModule.GetFloorManager(i);
                var originGroundActive = floorManager.GroundGroup.activeSelf;
                var originForntiureActive = floorManager.FurnitureGroup.activeSelf;
                // Ground and furniture are forced active only around the UpdateNavMesh call and
                // restored right after it returns. The ground renderer's enabled state is restored
                // from the ground group's former active flag.
                floorManager.GroundGroup.SetActive(true);
                floorManager.GroundMeshRenderer.enabled = true;
                floorManager.FurnitureGroup.SetActive(true);
                floorTasks[i].Item1 = surface.UpdateNavMesh(surface.navMeshData);

                floorManager.GroundGroup.SetActive(originGroundActive);
                floorManager.GroundMeshRenderer.enabled = originGroundActive;
                floorManager.FurnitureGroup.SetActive(originForntiureActive);
                // A per-iteration copy is needed because every lambda would otherwise capture the
                // same loop variable i and see its final value.
                var floor = i;
                // Completion frees the slot for the next request and raises both rebake events for
                // that floor.
                floorTasks[i].Item1.completed += _ =>
                {
                    floorTasks[floor].Item1 = null;
                    OnNavMeshRebake?.Invoke();
                    OnNavMeshRebakeFloor?.Invoke(floor);
                };
            }

            if (dirtyNavmeshFloor.Count > 0)
            {
                // The set is copied into a pooled list and cleared before iterating, because
                // UpdateNavMesh can add floors back while the map is still hidden. Changing a
                // HashSet during enumeration throws. The scope returns the list to the pool when
                // the method exits.
                using var poolScope = CollectionPool.GetCollectionScope<List<int>>(out var floors);
                floors.AddRange(dirtyNavmeshFloor);
                dirtyNavmeshFloor.Clear();
                foreach (var floor in floors)
                {
                    UpdateNavMesh(floor, false, true);
                }
            }
        }

        /// <summary>
        /// Checks run in order. Hidden or loading maps park the floor, and this happens before the
        /// range check. Out-of-range floors are ignored, and requests during an earthquake are
        /// dropped without being parked. A floor without baked data always gets a full synchronous
        /// bake, whatever buildImmediately says.
        /// </summary>
        public void UpdateNavMesh(int floor, bool buildImmediately = false, bool notifyRebake = true)
        {
            //不选中地图时不主动regeneratefurniture, 直接记录这一层, 切换时再Rebake
            //防止点划预览时crash
            //加载时都等到加载完毕后加载DynamicNavmeshFurniture的排除，再update所有的navmesh
            if (!Owner.IsShowMap || Singleton<GameLoadingManager>.Instance.IsLoadingOrProcessArchive)
            {
                dirtyNavmeshFloor.Add(floor);
                return;
            }

            if (floor < 0 || floor >= Owner.MapSize.y)
            {
                return;
            }

            if (Module<DisasterModule>.Instance.EarthquakeModule.isEarthquaking)
            {
                return;
            }

            FloorManager floorManager = Owner.FloorViewSubModule.GetFloorManager(floor);
            bool originGroundActive = floorManager.GroundGroup.activeSelf;
            bool originForntiureActive = floorManager.FurnitureGroup.activeSelf;
            NavMeshSurface surface = floorManager.Navmesh;
            if (buildImmediately || !surface.navMeshData)
            {
                //烘焙前强制打开
                floorManager.GroundGroup.SetActive(true);
                floorManager.GroundMeshRenderer.enabled = true;
                floorManager.FurnitureGroup.SetActive(true);
                surface.BuildNavMesh();
                // Subscribers run while the ground and furniture groups are still forced active,
                // because the original state is restored only afterwards.
                if (notifyRebake)
                {
                    OnNavMeshRebake?.Invoke();
                    OnNavMeshRebakeFloor?.Invoke(floor);
                }
                floorManager.GroundGroup.SetActive(originGroundActive);
                floorManager.GroundMeshRenderer.enabled = originGroundActive;
                floorManager.FurnitureGroup.SetActive(originForntiureActive);
                return;
            }

            if (floorTasks == null)
            {
                floorTasks = new (AsyncOperation, bool)[Module<MapModule>.Instance.MapSize.y];
            }

            // Only flags the floor, so several requests in one frame merge into a single async
            // rebuild that OnUpdate starts.
            floorTasks[floor].Item2 = true;
        }

        protected override void OnLoadMapCompleted()
        {
            base.OnLoadMapCompleted();
            // When a map finishes loading, the outside area and every floor are baked
            // synchronously with rebake notifications.
            UpdateAllNavMeshImmediate();
        }


        /// <summary>
        /// Returns false if either end lies farther than distance (2 by default) from the mesh.
        /// Enabled strategies run in order: forward, then reverse, then relay points. The first
        /// success wins. wayPoints is optional and is cleared before the reverse attempt, and a
        /// reversed result is flipped back into start-to-target order.
        /// </summary>
        public bool FindPath(Vector3 startPosition, Vector3 targetPosition, List<Vector3> wayPoints = null,
            float distance = 2f, int areaMask = NavMesh.AllAreas, FindPathStrategyMask findPathStrategyMask = FindPathStrategyMask.Normal)
        {
            if (!NavMesh.SamplePosition(startPosition, out var startHit, distance, areaMask))
            {
                return false;
            }

            startPosition = startHit.position;
            if (!NavMesh.SamplePosition(targetPosition, out var targetHit, distance, areaMask))
            {
                return false;
            }

            targetPosition = targetHit.position;

            wayPoints?.Clear();
            if ((findPathStrategyMask & FindPathStrategyMask.Forward) != 0)
            {
                if (TryFindPathByStrategy1(startPosition, targetPosition, areaMask, wayPoints, findPathStrategyMask))
                {
                    return true;
                }
            }

            if ((findPathStrategyMask & FindPathStrategyMask.Reverse) != 0)
            {
                wayPoints?.Clear();
                if (TryFindPathByStrategy1(targetPosition, startPosition, areaMask, wayPoints, findPathStrategyMask))
                {
                    wayPoints?.Reverse();
                    return true;
                }
            }

            if ((findPathStrategyMask & FindPathStrategyMask.All_RelayPoint) != 0)
            {
                if (TryFindPathByStrategy2(startPosition, targetPosition, areaMask, wayPoints, findPathStrategyMask))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Chains up to five legs. Each partial leg continues from its last corner, and that leg's
        /// corners are appended, so a joint point can appear twice in wayPoints. A partial leg that
        /// makes no progress fails: one corner, or two corners within 0.2 units, since 0.04 is the
        /// squared distance. Five partial legs in a row fail and leave their corners in wayPoints.
        /// </summary>
        private bool TryFindPathByStrategy1(Vector3 start, Vector3 target, int areaMask, List<Vector3> wayPoints, FindPathStrategyMask findPathStrategyMask)
        {
            for (int i = 0; i < 5; i++)
            {
                if (!NavMesh.CalculatePath(start, target, areaMask, navMeshPath))
                {
                    return false;
                }

                if (navMeshPath.status == NavMeshPathStatus.PathInvalid)
                {
                    return false;
                }

                int cornerCount = navMeshPath.GetCornersNonAlloc(cornersCache);
                if (cornerCount <= 0)
                {
                    return false;
                }

                if (navMeshPath.status != NavMeshPathStatus.PathComplete)
                {
                    if (cornerCount == 1 || (cornerCount == 2 && Vector3.SqrMagnitude(cornersCache[0] - cornersCache[1]) <= 0.04f))
                    {
                        return false;
                    }
                }

                start = cornersCache[cornerCount - 1];
                if (wayPoints != null)
                {
                    for (int j = 0; j < cornerCount; j++)
                    {
                        wayPoints.Add(cornersCache[j]);
                    }
                }

                if (navMeshPath.status == NavMeshPathStatus.PathComplete)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Tries relay points in order and stops at the first that yields a route. Elevators on the
        /// start floor come first, then duty rooms in the floor range from start-1 to start, then
        /// the doors of the start room. The floor is taken from the grid y of start.
        /// </summary>
        private bool TryFindPathByStrategy2(Vector3 start, Vector3 target, int areaMask, List<Vector3> wayPoints, FindPathStrategyMask findPathStrategyMask)
        {
            var floorInt = TiledMapTransfrom.WorldPosToGridPosToInt3(start);
            var area = Module<MapModule>.Instance.GetArea(floorInt);

            using var poolScope = CollectionPool.GetCollectionScope<List<FurnitureInstance>>(out var furnitures);
            FurnitureTypeSelectorV2 furnitureTypeSelector = default;
            //直接从这一层开始寻，往上往下也行
            furnitures.Clear();
            furnitureTypeSelector.FurnitureTypeID = 32; //电梯id
            Module<MapModule>.Instance.MapFurnitureSubModule.FindFurnitureByTypeAndFloor(furnitureTypeSelector,
                new Vector2Int(floorInt.y, floorInt.y),
                furnitures);
            for (int i = 0; i < furnitures.Count; i++)
            {
                if (TryFindPathByRelayPoint(start, target, areaMask, wayPoints, furnitures[i].worldPos, findPathStrategyMask))
                {
                    return true;
                }
            }

            furnitures.Clear();
            //对于值勤室，数据不可靠，结合时间，上下两层都寻找
            furnitureTypeSelector.FurnitureTypeID = 31; //值勤室id
            Module<MapModule>.Instance.MapFurnitureSubModule.FindFurnitureByTypeAndFloor(furnitureTypeSelector,
                new Vector2Int(floorInt.y - 1, floorInt.y),
                furnitures);
            for (int i = 0; i < furnitures.Count; i++)
            {
                if (TryFindPathByRelayPoint(start, target, areaMask, wayPoints, furnitures[i].worldPos, findPathStrategyMask))
                {
                    return true;
                }
            }

            // Door relays are tried only when start lies in a Room that has a facility. Any other
            // area ends the search with false.
            if (area is Room room)
            {
                if (room.facility == null)
                {
                    return false;
                }
                //门
                furnitures.Clear();
                furnitureTypeSelector.FurnitureTypeID = 12; //单门
                area.FindFurnitures(furnitureTypeSelector, furnitures);
                furnitureTypeSelector.FurnitureTypeID = 13; //对门
                area.FindFurnitures(furnitureTypeSelector, furnitures);
                furnitureTypeSelector.FurnitureTypeID = 18; //铁门
                area.FindFurnitures(furnitureTypeSelector, furnitures);

                for (int i = 0; i < furnitures.Count; i++)
                {
                    if (TryFindPathByRelayPoint(start, target, areaMask, wayPoints, furnitures[i].worldPos, findPathStrategyMask))
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// The first leg goes from start to relayPoint, and first marks where the second leg
        /// begins. The reverse option removes the forward attempt's leftovers, solves from target
        /// back to the relay, and reverses only that tail. Example: with first = 3 and 4 appended
        /// points, Reverse(3, 4) restores the start-relay-target order.
        /// </summary>
        private bool TryFindPathByRelayPoint(Vector3 start, Vector3 target, int areaMask, List<Vector3> wayPoints, Vector3 relayPoint, FindPathStrategyMask findPathStrategyMask)
        {
            wayPoints?.Clear();
            if (!TryFindPathByStrategy1(start, relayPoint, areaMask, wayPoints, findPathStrategyMask))
            {
                return false;
            }
            var first = wayPoints?.Count ?? 0;
            if ((findPathStrategyMask & FindPathStrategyMask.RelayPoint_Forward) != 0)
            {
                if (TryFindPathByStrategy1(relayPoint, target, areaMask, wayPoints, findPathStrategyMask))
                {
                    return true;
                }
            }

            if ((findPathStrategyMask & FindPathStrategyMask.RelayPoint_Reverse) != 0)
            {
                wayPoints?.RemoveRange(first, wayPoints.Count - first);
                if (TryFindPathByStrategy1(target, relayPoint, areaMask, wayPoints, findPathStrategyMask))
                {
                    wayPoints?.Reverse(first, wayPoints.Count - first);
                    return true;
                }
            }
            return false;
        }
    }
}
