/*
 * Keeps a bounds octree of selectable map objects in tiled-map local space and answers ray picks
 * against it. Rooms, buildings, furniture, road structures and per-direction WallAgent objects
 * each register one or more boxes. Only agents added through AddSimple, AddFurniture and AddRoom
 * are also recorded in the two agent sets. The update methods remove an object's boxes and rebuild
 * them from its current cells. RaycastOctree sorts hits by distance, filters them by floor, air
 * points and wall display mode, and returns the nearest one whose layer matches.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Map;
using Octree;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;
using Unity.Mathematics;
using UnityEngine;
using ProjectSchoolNs;

public class MapCollider : MonoBehaviour
{
    /// <summary>
    /// Layer mask of the room, facility, building, organization and road layers. Passed as
    /// RaycastOctree's layer, it accepts any hit whose SelectedType shares one of these bits.
    /// </summary>
    public const MapLayer BRFO = MapLayer.Room | MapLayer.Facility | MapLayer.Building | MapLayer.Organization | MapLayer.Road;

    #region Octree相关数据
    /// <summary>
    /// Built in Awake. Only RemoveRoom checks it for null, so the other methods need Awake to have
    /// run first.
    /// </summary>
    private BoundsOctree<I_SelectableOctreeAgent> dataOctree;
    private readonly HashSet<I_Selecteable> simpleAgents = new HashSet<I_Selecteable>();
    private readonly HashSet<I_Selecteable> compoundAgents = new HashSet<I_Selecteable>();
    /// <summary>
    /// Reused buffer of (octree object, distance along the local ray) pairs, cleared at the start
    /// of each RaycastOctree call.
    /// </summary>
    private readonly List<(BoundsOctreeNode<I_SelectableOctreeAgent>.OctreeObject, float)> tempList = new List<(BoundsOctreeNode<I_SelectableOctreeAgent>.OctreeObject, float)>();

    //用于占位置地板的高度
    public float roomHeight = 0.02f;

    /// <summary>
    /// Road structures whose boxes are currently in the octree.
    /// </summary>
    private readonly List<ProcedureStructure> addedProcedureStructures = new List<ProcedureStructure>();

    /// <summary>
    /// Cached so each Sort call reuses one Comparison instead of converting the method group again.
    /// </summary>
    private static Comparison<(BoundsOctreeNode<I_SelectableOctreeAgent>.OctreeObject, float)> tempListSortComparison = TempListSortMethod;
    #endregion

    void Awake()
    {
        dataOctree = new BoundsOctree<I_SelectableOctreeAgent>(256, new Vector3(64, 0, 64), 1, 1.25f, new DefaultOctreeContext<I_SelectableOctreeAgent>(1024));
    }

    /// <summary>
    /// 获取所有选择物体
    /// </summary>
    /// <param name="selecteables">输出数组</param>
    public void GetAll(ICollection<I_Selecteable> selecteables)
    {
        // Appends simple agents, then compound agents, without clearing the target first. Walls,
        // buildings and road structures never enter these sets, so they are not returned.
        selecteables.AddRange(simpleAgents);
        selecteables.AddRange(compoundAgents);
    }
    private static int TempListSortMethod((BoundsOctreeNode<I_SelectableOctreeAgent>.OctreeObject, float) x, (BoundsOctreeNode<I_SelectableOctreeAgent>.OctreeObject, float) y)
    {
        // Orders hits by ascending distance, so the loop meets the nearest box first.
        return Comparer<float>.Default.Compare(x.Item2, y.Item2);
    }
    public I_Selecteable RaycastOctree(Ray ray, float maxDistance, MapLayer layer, bool checkAirPoint, out Vector3 collisionPos, out FourDirAxis wallDir)
    {
        tempList.Clear();
        // The octree holds local-space boxes, so the ray goes through worldTolocal. Hit distances
        // are measured along this local ray.
        var localRay = new Ray(TiledMapTransfrom.worldTolocal.MultiplyPoint(ray.origin), TiledMapTransfrom.worldTolocal.MultiplyVector(ray.direction));
        dataOctree.GetColliding(tempList, localRay, maxDistance);
        wallDir = FourDirAxis.None;
        // 有碰撞的物体
        if (tempList.Count > 0)
        {
            tempList.Sort(tempListSortComparison);
            //获取当前楼层
            int currentFloor = Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor;
            int upperFloor = currentFloor + 1;

            var list = tempList;
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var current = item.Item1;
                var distance = item.Item2;
                // A box is skipped only when both its bottom plus 0.5 and its center reach the
                // floor above. With currentFloor 2, upperFloor is 3: a box with its min and center
                // on grid y 3 gives 3.5 >= 3 and is skipped. A box rising from floor 2 into floor
                // 3 gives 2.5 < 3 and stays pickable.
                var height = current.Bounds.min;
                //忽略上面一层及上面的房间
                if (TiledMapTransfrom.LocalPosToGridPos(height).y + 0.5f >= upperFloor && TiledMapTransfrom.LocalPosToGridPos(current.Bounds.center).y >= upperFloor)
                {
                    continue;
                }

                // Furniture is also filtered by its own grid y, so any piece above the current
                // floor is skipped even if its box passed the test above.
                if (current.Obj is FurnitureInstance furniture)
                {
                    if (furniture.pos.y > currentFloor)
                    {
                        continue;
                    }
                }

                // Computed for each candidate examined, so on a miss it is reset to default below.
                var collisionPosLocal = localRay.origin + localRay.direction * distance;
                collisionPos = TiledMapTransfrom.localToWorld.MultiplyPoint(collisionPosLocal);

                // With checkAirPoint false, a room or building hit at a cell listed in that cell's
                // room airPoint set is passed over, and the next hit is tried.
                if (!checkAirPoint)
                {
                    //不判断空中点时，跳过包围在该点的房间
                    if (current.Obj is Room || current.Obj is Building)
                    {
                        var gridPos = TiledMapTransfrom.WorldPosToGridPosToVector3Int(collisionPos);
                        var room = Module<MapModule>.Instance.GetRoom(gridPos);
                        if (room != null && room.airPoint.Contains(gridPos))
                        {
                            continue;
                        }
                    }
                }

                // Wall hits depend on WallSubModule's mode. hide skips every wall. halfHide keeps
                // a wall only when the dot of its direction with CameraDir is above 0.5: a unit
                // direction equal to the camera direction gives 1 and is kept, a perpendicular one
                // gives 0 and is skipped. halfHide also skips a room wall whose neighbour cell in
                // its direction is in a building. Other modes keep the wall.
                if (current.Obj is WallAgent wallAgent)
                {
                    switch (Module<MapModule>.Instance.WallSubModule.CurrentType)
                    {
                        case WallShowType.hide:
                            continue;
                        case WallShowType.halfHide:
                            //不可交互
                            Vector3 cameraDir = Module<CameraModule>.Instance.CameraDir;
                            var wallDir0 = DirToolKit.DirVector(wallAgent.dir);
                            if (Vector3.Dot(wallDir0, cameraDir) <= 0.5f)
                            {
                                continue;
                            }

                            if (wallAgent.selectable is Room)
                            {
                                var gridPos = TiledMapTransfrom.WorldPosToGridPosToInt3(collisionPos);
                                var building = Module<MapModule>.Instance.GetBuilding(gridPos + new int3(wallDir0.x, wallDir0.y, wallDir0.z));
                                if (building != null)
                                {
                                    //临时代码
                                    //跳过房间靠近建筑物部分的墙壁
                                    continue;
                                }
                            }

                            break;
                    }

                    wallDir = wallAgent.dir;
                }

                // The first surviving hit whose SelectedType overlaps the mask is returned.
                // Non-matching hits do not block the ray, so the loop continues to farther ones.
                if ((current.Obj.Selectable.SelectedType & layer) != 0)
                {
                    return current.Obj.Selectable;
                }
            }
        }

        // Reached when nothing matched or there were no hits. wallDir stays None unless a wall
        // passed the filters.
        collisionPos = default;
        return null;
    }

    /// <summary>
    /// ChangeBounds is called even when the agent is already in the set, so a repeat call passes
    /// new bounds for the same agent.
    /// </summary>
    public void AddSimple(I_Selecteable selectable, Bounds bound)
    {
        simpleAgents.Add(selectable);
        dataOctree.ChangeBounds(selectable, bound);
    }

    public void RemoveSimple(I_Selecteable selectable)
    {
        // The octree is touched only if the agent was in the set. This call passes false, where
        // the multi-box removals pass true.
        if (simpleAgents.Remove(selectable))
        {
            dataOctree.Remove(selectable, false);
        }
    }

    /// <summary>
    /// Only the first add registers boxes, one per bounds from GetGridBounds, using a pooled list
    /// returned when the using block ends. A furniture already present is ignored, so it must go
    /// through RemoveCompoundAll before it is re-added with new bounds.
    /// </summary>
    public void AddFurniture(FurnitureInstance furniture)
    {
        if (compoundAgents.Add(furniture))
        {
            using (CollectionPool.GetCollectionScope<List<Bounds>>(out var result))
            {
                furniture.GetGridBounds(result);
                foreach (var bounds in result)
                {
                    dataOctree.Add(furniture, bounds);
                }
            }
        }
    }

    public void RemoveCompoundAll(I_Selecteable selectable)
    {
        if (compoundAgents.Contains(selectable))
        {
            compoundAgents.Remove(selectable);
            dataOctree.Remove(selectable, true);
        }
    }

    /// <summary>
    /// Rebuilds a room after a shape change by removing it and then adding it again. Building pads
    /// are ignored here, in AddRoom and in RemoveRoom.
    /// </summary>
    public void UpdateRoom(Room room)
    {
        if (room.isBuildingPad)
        {
            return;
        }

        RemoveRoom(room);
        AddRoom(room);
    }

    public void AddRoom(Room room)
    {
        if (room.isBuildingPad)
        {
            return;
        }

        compoundAgents.Add(room);
        // Wall agents are made once per room, slot i holding direction fourDirIndex[i], and later
        // rebuilds reuse them. GenRoomWall reads slot ToDirIndex(dir), so that mapping has to
        // match this order.
        if (room.wallAgents == null)
        {
            room.wallAgents = new WallAgent[4];
            for (int i = 0; i < 4; i++)
            {
                room.wallAgents[i] = new WallAgent(room, DirToolKit.fourDirIndex[i]);
            }
        }

        // Each occupied cell gets a thin floor box raised by roomHeight, except holes in the
        // parent building. Walls are generated only when RoomWallID is zero or more.
        foreach (var pos in room.Occupy)
        {
            //为有空中点的建筑占位置的地板不生成碰撞
            if (room.ParientBuilding == null || (!room.ParientBuilding.IsHole(pos) &&
                                                 (!room.isBuildingPad || (room.isBuildingPad && !room.airPoint.Contains(pos)))))
            {
                var bounds = new Bounds
                {
                    center = TiledMapTransfrom.GridPosToLocalPos(pos + Vector3.up * roomHeight),
                    size = new Vector3(1, 0.2f, 1)
                };
                dataOctree.Add(room, bounds);
            }

            if (room.RoomWallID >= 0)
            {
                GenRoomWall(pos, room);
            }
        }
    }

    /// <summary>
    /// Returns quietly for null rooms, building pads, rooms never added or a missing octree.
    /// Otherwise it drops the floor boxes and every wall agent's boxes.
    /// </summary>
    public void RemoveRoom(Room room)
    {
        if (room == null)
        {
            return;
        }

        if (room.isBuildingPad)
        {
            return;
        }

        if (!compoundAgents.Contains(room))
        {
            return;
        }

        compoundAgents.Remove(room);
        if (dataOctree == null)
        {
            return;
        }

        dataOctree.Remove(room, true);
        if (room.wallAgents != null)
        {
            foreach (var agent in room.wallAgents)
            {
                dataOctree.Remove(agent, true);
            }
        }
    }

    /// <summary>
    /// 更新改变了形状的建筑
    /// </summary>
    /// <param name="building"></param>
    public void UpdateBuilding(Building building)
    {
        // Clearing first ensures that cells the building no longer occupies lose their boxes.
        RemoveBuilding(building);
        if (building.wallAgents == null)
        {
            building.wallAgents = new WallAgent[4];
            for (int i = 0; i < 4; i++)
            {
                building.wallAgents[i] = new WallAgent(building, DirToolKit.fourDirIndex[i]);
            }
        }

        using (CollectionPool.GetCollectionScope<List<Vector3Int>>(out var result))
        {
            building.GetActualOccupy(result);
            foreach (var pos in result)
            {
                var area = Module<MapModule>.Instance.GetRoom(pos);
                // A ground box is added unless the cell is a hole, or lies in a building-pad room
                // whose airPoint set contains it.
                if (!building.IsHole(pos))
                {
                    //如果是建筑的待修建房间，添加地面
                    if (area == null || (!area.isBuildingPad ||
                                         (area.isBuildingPad && !area.airPoint.Contains(pos))))
                    {
                        var bounds = new Bounds
                        {
                            center = TiledMapTransfrom.GridPosToLocalPos(pos),
                            size = new Vector3(1f, 0.2f, 1f)
                        };
                        dataOctree.Add(building, bounds);
                    }
                }

                //生成建筑物上层地板
                var pos1 = pos + Vector3Int.up;
                // A thinner 0.15 box one cell up forms the top floor, unless that cell is a hole
                // or belongs to this same building. A two-storey column therefore gets a top box
                // only above its highest cell.
                if (!building.IsHole(pos1))
                {
                    //临时地方
                    if (Module<MapModule>.Instance.GetBuilding(pos1) != building)
                    {
                        var bounds = new Bounds
                        {
                            center = TiledMapTransfrom.GridPosToLocalPos(pos1),
                            size = new Vector3(1f, 0.15f, 1f)
                        };
                        dataOctree.Add(building, bounds);
                    }
                }

                // Walls are generated for every occupied cell, holes included.
                GenBuildingWall(pos, building);
            }

            // Building-site floors are owned by the building itself, so RemoveBuilding clears them
            // with the rest of its boxes.
            foreach (var buildingSite in building.buildingSites)
            {
                foreach (var pos in buildingSite.Occupy)
                {
                    var bounds = new Bounds
                    {
                        center = TiledMapTransfrom.GridPosToLocalPos(pos),
                        size = new Vector3(1f, 0.2f, 1f)
                    };
                    dataOctree.Add(building, bounds);
                }
            }
        }
    }

    public void RemoveBuilding(Building building)
    {
        dataOctree.Remove(building, true);
        if (building.wallAgents != null)
        {
            foreach (var agent in building.wallAgents)
            {
                dataOctree.Remove(agent, true);
            }
        }
    }

    /// <summary>
    /// 更新道路碰撞箱,注意，会影响到路线，所以在改变道路之后再调用
    /// </summary>
    public void UpdateProcedureStructure()
    {
        // Removes the boxes added by the previous call, then re-adds every structure in
        // structureList. Each occupied cell gets one box, offset and sized by the style's
        // coliderBound.
        RemoveProcedureStructure();
        foreach (var procedureStructure in Module<MapModule>.Instance.ProcedureStructureSubModule.structureList)
        {
            addedProcedureStructures.Add(procedureStructure);
            foreach (var pos in procedureStructure.Occupy)
            {
                var bounds = new Bounds
                {
                    center = TiledMapTransfrom.GridPosToLocalPos(pos) + procedureStructure.style.coliderBound.center,
                    size = procedureStructure.style.coliderBound.size
                };
                dataOctree.Add(procedureStructure, bounds);
            }
        }
    }

    public void RemoveProcedureStructure()
    {
        foreach (var procedureStructure in addedProcedureStructures)
        {
            dataOctree.Remove(procedureStructure, true);
        }
        // Clearing the list keeps a second call from removing the same structures again.
        addedProcedureStructures.Clear();
    }

    /// <summary>
    /// Scratch box shared by the wall generators. Bounds is a struct, so each Add receives a copy
    /// of its current values.
    /// </summary>
    private static Bounds tempBounds;

    /// <summary>
    /// 在指定位置生成房间墙壁
    /// </summary>
    private void GenRoomWall(Vector3Int Pos, Room currentRoom)
    {
        //尝试生成4个方向的墙壁
        foreach (var fourDir in DirToolKit.fourDirIndex)
        {
            var dirVector = DirToolKit.DirVector(fourDir);
            // A side gets a wall box only when its neighbour cell is not this room, and only if
            // the room's wall definition exists.
            if (Module<MapModule>.Instance.GetArea(Pos + dirVector) != currentRoom)
            {
                var wall = Module<MapModule>.Instance.WallSubModule.GetWall(currentRoom.RoomWallID);
                if (wall != null)
                {
                    //碰撞箱大小
                    var height = wall.overrideHeight > 0 ? wall.overrideHeight : 1.5f;
                    // The height is overrideHeight when positive, else 1.5. The box is raised by
                    // half its height, so at 1.5 it spans 0 to 1.5 above the cell center. It is
                    // offset 0.45 along the direction, with its 0.15-thick side on that axis.
                    tempBounds.center = TiledMapTransfrom.GridPosToLocalPos(Pos) + (Vector3)dirVector * 0.45f + 0.5f * height * Vector3.up;
                    switch (fourDir)
                    {
                        case FourDirAxis.PositiveZ:
                            tempBounds.size = new Vector3(1, height, 0.15f);
                            break;
                        case FourDirAxis.PositiveX:
                            tempBounds.size = new Vector3(0.15f, height, 1);
                            break;
                        case FourDirAxis.NegativeZ:
                            tempBounds.size = new Vector3(1, height, 0.15f);
                            break;
                        case FourDirAxis.NegativeX:
                            tempBounds.size = new Vector3(0.15f, height, 1);
                            break;
                    }
                    dataOctree.Add(currentRoom.wallAgents[(int)DirToolKit.ToDirIndex(fourDir)], tempBounds);
                }
            }
        }
    }

    /// <summary>
    /// Uses neighbour buildings instead of areas, a fixed 1.5 height centred 0.75 up, 0.2 thickness
    /// and a 0.55 offset, so these walls sit slightly farther out than the 0.45-offset room walls.
    /// </summary>
    private void GenBuildingWall(Vector3Int Pos, Building currentBuilding)
    {
        //尝试生成4个方向的墙壁
        foreach (var fourDir in DirToolKit.fourDirIndex)
        {
            var dirVector = DirToolKit.DirVector(fourDir);
            //变为建筑物检测
            if (Module<MapModule>.Instance.GetBuilding(Pos + dirVector) != currentBuilding)
            {
                tempBounds.center = TiledMapTransfrom.GridPosToLocalPos(Pos) + (Vector3)dirVector * 0.55f + 0.75f * Vector3.up;
                switch (fourDir)
                {
                    case FourDirAxis.PositiveZ:
                        tempBounds.size = new Vector3(1, 1.5f, 0.2f);
                        break;
                    case FourDirAxis.PositiveX:
                        tempBounds.size = new Vector3(0.2f, 1.5f, 1);
                        break;
                    case FourDirAxis.NegativeZ:
                        tempBounds.size = new Vector3(1, 1.5f, 0.2f);
                        break;
                    case FourDirAxis.NegativeX:
                        tempBounds.size = new Vector3(0.2f, 1.5f, 1);
                        break;
                }
                dataOctree.Add(currentBuilding.wallAgents[(int)DirToolKit.ToDirIndex(fourDir)], tempBounds);
            }
        }
    }

    /// <summary>
    /// Same box sizes as building walls, but it compares against GetArea, is centred 0.7 up, and
    /// uses the structure's own wall agents indexed by ToDirIndex.
    /// </summary>
    private void GenBridgeWall(Vector3Int Pos, ProcedureStructure currentBridge)
    {
        //尝试生成4个方向的墙壁
        foreach (var fourDir in DirToolKit.fourDirIndex)
        {
            var dirVector = DirToolKit.DirVector(fourDir);
            if (Module<MapModule>.Instance.GetArea(Pos + dirVector) != currentBridge)
            {
                tempBounds.center = TiledMapTransfrom.GridPosToLocalPos(Pos) + (Vector3)dirVector * 0.55f + Vector3.up * 0.7f;
                switch (fourDir)
                {
                    case FourDirAxis.PositiveZ:
                        tempBounds.size = new Vector3(1f, 1.5f, 0.2f);
                        break;
                    case FourDirAxis.PositiveX:
                        tempBounds.size = new Vector3(0.2f, 1.5f, 1f);
                        break;
                    case FourDirAxis.NegativeZ:
                        tempBounds.size = new Vector3(1f, 1.5f, 0.2f);
                        break;
                    case FourDirAxis.NegativeX:
                        tempBounds.size = new Vector3(0.2f, 1.5f, 1f);
                        break;
                }
                dataOctree.Add(currentBridge.wallAgents[(int)DirToolKit.ToDirIndex(fourDir)], tempBounds);
            }
        }
    }
}
