/*
 * Models a room as a set of occupied grid cells and keeps the map's per-cell data in step with it:
 * area ownership, ground IDs, cleanliness and the furniture and interactive slots on those cells.
 * AddAreaPoints, RemoveAreaPoints and Release change occupancy and write ground IDs back to
 * MapModule, treating a cell that stands on another cell of the room as an air point with ground
 * 0. RefreshRoomDisplay rebuilds walls, ground meshes and the selection frame, and CalcRoomCenter
 * derives per-floor and overall centers that Focus uses to move the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.Extension;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using UnityEngine;

namespace Zennerix.Map
{
    public class Room : Area
    {
        /// <summary>
        /// Per-floor summary filled by CalcRoomCenter: the integer bounds of the room's cells on
        /// one y level and a center that is moved onto an occupied cell when needed.
        /// </summary>
        public struct FloorInfo
        {
            public int Floor;
            public Vector3 RoomCenter;
            public BoundsInt Bounds;

            public Vector3 GetCenter()
            {
                // Takes the x and z midpoints of Bounds with yMin; because CalcRoomCenter builds
                // each bounds from one y level, that is the floor's own y.
                return new Vector3(Bounds.center.x, Bounds.yMin, Bounds.center.z);
            }
        }

        private string roomName;

        public string RoomName => roomName;

        public override bool canSelect => false;

        public int RoomWallID;

        public int inSideGroundID;

        public List<GameObject> GroundList;

        public Building ParientBuilding;

        private readonly HashSet<FurnitureInstance> furnitureInstances = new HashSet<FurnitureInstance>();

        private readonly Dictionary<int, FloorInfo> floorInfos = new Dictionary<int, FloorInfo>(6);

        private Vector3 roomCenter;

        public Vector3 RoomCenter => roomCenter;

        public Dictionary<int, FloorInfo> FloorInfos => floorInfos;

        public List<InteractiveSlot> InteractiveSlotList;

        public Action OnFurnitureListChanged;

        public Action OnOccupyChanged;

        private IDynamicAssetProvider groundDynamicAssetProvider;

        public bool isBuildingPad = false;

        public bool isOutBoundRoom = false;

        public roomType roomtype;

        public MapFacility facility;

        /// <summary>
        /// Cells whose cell directly below is also in this room; their ground ID is forced to 0 in
        /// InitAreaPoints, AddAreaPoints and GenGround.
        /// </summary>
        public HashSet<Vector3Int> airPoint = new HashSet<Vector3Int>();

        public event Action<FurnitureInstance> onAddFurniture;

        public event Action<FurnitureInstance> onRemoveFurniture;

        /// <summary>
        /// Uses the facility's override ground when it is positive and the facility either has no
        /// owner or its owner is not broken; otherwise the room's own ground. Example:
        /// inSideGroundID 3, override 7, owner broken gives 3.
        /// </summary>
        public int GetGroundID
        {
            get
            {
                var groundID = inSideGroundID;
                if (facility != null && facility.overwrideGroundID > 0)
                {
                    if (facility.Owner == null || !facility.Owner.isBroken)
                    {
                        groundID = facility.overwrideGroundID;
                    }
                }

                return groundID;
            }
        }

        public HashSet<FurnitureInstance> FurnitureInstances => furnitureInstances;

        /// <summary>
        /// Adds matches to the caller's list without clearing it, skipping null entries and
        /// instances with no furniture data.
        /// </summary>
        public override void FindFurnitures(FurnitureTypeSelectorV2 type,
            List<FurnitureInstance> furnitureInstances)
        {
            foreach (var instance in this.FurnitureInstances)
            {
                if (instance != null)
                {
                    if (instance.furniture != null && instance.furniture.FurnitureType == type)
                    {
                        furnitureInstances.Add(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Appends slots of the given type to the caller's list; with NeedNoFull true, slots
        /// reporting isFull are left out.
        /// </summary>
        public void FindInteractiveSlotList(InteractiveSlotSelector SlotType, bool NeedNoFull,
            List<InteractiveSlot> interactiveSlots)
        {
            foreach (InteractiveSlot slot in InteractiveSlotList)
            {
                if (slot.Type == SlotType)
                {
                    if (!NeedNoFull || !slot.isFull)
                    {
                        interactiveSlots.Add(slot);
                    }
                }
            }
        }

        public void FindInteractiveSlotList(InteractiveSlotSelectorV2 SlotType, bool NeedNoFull,
            List<InteractiveSlot> interactiveSlots)
        {
            foreach (InteractiveSlot slot in InteractiveSlotList)
            {
                // Unlike the other overload, slots on broken furniture are skipped; a slot with no
                // owner furniture yields null, which counts as not broken.
                if (slot.OwnerFurniture?.isBroken ?? false)
                {
                    continue;
                }

                if (slot.Type == SlotType)
                {
                    if (!NeedNoFull || !slot.isFull)
                    {
                        interactiveSlots.Add(slot);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first matching slot in list order, or null when none matches; list order
        /// follows the order furniture was added.
        /// </summary>
        public override InteractiveSlot FindInteractiveSlot(InteractiveSlotSelector SlotType, bool NeedNoFull)
        {
            InteractiveSlot outSlot = null;
            foreach (InteractiveSlot slot in InteractiveSlotList)
            {
                if (slot.Type == SlotType)
                {
                    if (!NeedNoFull || !slot.isFull)
                    {
                        outSlot = slot;
                        break;
                    }
                }
            }

            return outSlot;
        }

        /// <summary>
        /// Creates an empty room; the slot and ground lists are created here so later methods such
        /// as ClearRoomGround can read them without null checks.
        /// </summary>
        public Room(string roomName, long instanceId) : base(instanceId)
        {
            this.roomName = roomName;
            isRelease = false;
            InteractiveSlotList = new List<InteractiveSlot>();
            GroundList = new List<GameObject>();
        }

        public override void InitAreaPoints(IList<Vector3Int> points)
        {
            base.InitAreaPoints(points);
            // airPoint is rebuilt from scratch here, so air cells from an earlier point set do not
            // survive.
            airPoint.Clear();
            for (var i = 0; i < points.Count; i++)
            {
                Vector3Int point = points[i];

                // The parent building is taken from the first point that MapModule reports a
                // building for and is kept afterwards.
                if (ParientBuilding == null)
                {
                    ParientBuilding = Module<MapModule>.Instance.GetBuilding(point);
                }

                int groundID;
                // Holes in the parent building get ground 0; a missing parent building counts as
                // no hole.
                if (ParientBuilding?.IsHole(point) ?? false)
                {
                    groundID = 0;
                }
                else
                {
                    groundID = GetGroundID;
                }

                // A cell standing on another cell of this room is an air point: its ground is
                // cleared and it is recorded so GenGround clears it too.
                if (occupy.Contains(point + Vector3Int.down))
                {
                    groundID = 0;
                    airPoint.Add(point);
                }

                Module<MapModule>.Instance.SetGround(point, groundID);
            }
        }

        public void SetWallID(int wallID)
        {
            // Returns early on an unchanged ID so walls, ground and selection frame are not
            // rebuilt needlessly.
            if (RoomWallID == wallID) return;
            RoomWallID = wallID;
            RefreshRoomDisplay();
        }

        public void SetInsideGroundID(int groundID)
        {
            if (inSideGroundID == groundID) return;
            inSideGroundID = groundID;
            RefreshRoomDisplay();
        }

        public override string GetName()
        {
            // Prefers the facility's name; falls back to the room name when there is no facility
            // or its name is null.
            return facility?.FacilityName ?? roomName;
        }

        public Vector3 GetRoomCenter()
        {
            // Recomputes the centers on every call, so the result reflects the current occupy
            // list.
            CalcRoomCenter();
            return roomCenter;
        }

        public void CalcRoomCenter()
        {
            floorInfos.Clear();
            using CollectionPool.Scope<Dictionary<int, (Vector3Int min, Vector3Int max)>> scope =
                CollectionPool.GetCollectionScope(out Dictionary<int, (Vector3Int min, Vector3Int max)> boundsInts);
            {
                // First pass: per y level, grows a min/max pair over all occupied cells; the
                // pooled dictionary goes back to the pool when the scope is disposed.
                foreach (Vector3Int Pos in occupy)
                {
                    int floor = Pos.y;
                    if (!boundsInts.TryGetValue(floor, out var boundsInt))
                    {
                        boundsInt = (Pos, Pos);
                    }
                    else
                    {
                        boundsInt.min = Vector3Int.Min(Pos, boundsInt.min);
                        boundsInt.max = Vector3Int.Max(Pos, boundsInt.max);
                    }

                    boundsInts[floor] = boundsInt;
                }

                foreach (var (floor, (min, max)) in boundsInts)
                {
                    FloorInfo floorInfo = new FloorInfo
                    {
                        Floor = floor,
                        Bounds = new BoundsInt(min, max - min),
                    };
                    floorInfo.RoomCenter = floorInfo.GetCenter();
                    float minimum = float.MaxValue;
                    // If the computed center cell belongs to another area, as in an L-shaped room,
                    // the center snaps to the nearest occupied cell on the same floor.
                    if (Module<MapModule>.Instance.GetArea(Mathf.RoundToInt(floorInfo.RoomCenter.x),
                            Mathf.RoundToInt(floorInfo.RoomCenter.y), Mathf.RoundToInt(floorInfo.RoomCenter.z)) !=
                        this)
                    {
                        foreach (Vector3Int Pos in occupy)
                        {
                            if (Pos.y != floor) continue;
                            float distance = Vector3.Distance(floorInfo.RoomCenter, Pos);
                            if (distance < minimum)
                            {
                                floorInfo.RoomCenter = Pos;
                                minimum = distance;
                            }
                        }
                    }

                    floorInfos[floor] = floorInfo;
                }

                {
                    // Whole-room center from the base class, snapped the same way to the nearest
                    // occupied cell, on any floor, when the rounded position is not in this room.
                    Vector3 center = GetCenter();
                    {
                        float minimum = float.MaxValue;
                        this.roomCenter = center;
                        if (Module<MapModule>.Instance.GetArea(Mathf.RoundToInt(center.x), Mathf.RoundToInt(center.y),
                                Mathf.RoundToInt(center.z)) !=
                            this)
                        {
                            foreach (Vector3Int Pos in occupy)
                            {
                                float distance = Vector3.Distance(center, Pos);
                                if (distance < minimum)
                                {
                                    this.roomCenter = Pos;
                                    minimum = distance;
                                }
                            }
                        }
                        else
                        {
                            this.roomCenter = center;
                        }
                    }
                }
            }
        }

        public override void AddFurniture(FurnitureInstance furniture, bool InvokeAction)
        {
            if (furniture == null) return;
            // Already-known furniture returns here, so its slots are never added twice and no
            // events fire.
            if (!furnitureInstances.Add(furniture)) return;

            if (furniture.interactiveSlot != null)
            {
                if (this.InteractiveSlotList == null)
                {
                    this.InteractiveSlotList = new List<InteractiveSlot>();
                }

                for (int i = 0; i < furniture.interactiveSlot.Length; i++)
                {
                    this.InteractiveSlotList.Add(furniture.interactiveSlot[i]);
                }
            }

            // Callers that add in bulk can pass false to suppress the change and add events.
            if (InvokeAction)
            {
                OnFurnitureListChanged?.Invoke();
                onAddFurniture?.Invoke(furniture);
            }
        }

        public void AddFurniture(FurnitureInstance furniture)
        {
            AddFurniture(furniture, true);
        }

        public override void RemoveFurniture(FurnitureInstance furniture, bool invokeAction = true)
        {
            if (furniture.interactiveSlot != null)
            {
                for (int i = 0; i < furniture.interactiveSlot.Length; i++)
                {
                    InteractiveSlotList.Remove(furniture.interactiveSlot[i]);
                }
            }

            furnitureInstances.Remove(furniture);
            // Events fire whenever invokeAction is true, even when the furniture was not in this
            // room.
            if (invokeAction)
            {
                OnFurnitureListChanged?.Invoke();
                onRemoveFurniture?.Invoke(furniture);
            }
        }

        /// <summary>
        /// Appends the points without a duplicate check and registers them as this room's area, but
        /// writes no ground, cleanliness, furniture or center data.
        /// </summary>
        public void AddAreaPointsTemp(IList<Vector3Int> points)
        {
            occupy.AddRange(points);
            foreach (Vector3Int point in points)
            {
                Module<MapModule>.Instance.SetArea(point, this, false, true);
                if (ParientBuilding == null)
                {
                    ParientBuilding = Module<MapModule>.Instance.GetBuilding(point);
                }
            }
        }

        public override int AddAreaPoints(IList<Vector3Int> points)
        {
            int addedCount = 0;
            foreach (Vector3Int point in points)
            {
                // Points already in occupy are skipped, including repeats within the same call,
                // because each point is added before the next is checked.
                if (occupy.IndexOf(point) >= 0)
                {
                    continue;
                }

                occupy.Add(point);

                if (ParientBuilding == null)
                {
                    ParientBuilding = Module<MapModule>.Instance.GetBuilding(point);
                }

                addedCount++;
                // Every newly added cell starts at full cleanliness 1.
                Module<MapModule>.Instance.CleanlinessSubModule.SetCleanliness(point, 1f);

                int groundID;
                if (ParientBuilding?.IsHole(point) ?? false)
                {
                    groundID = 0;
                }
                else
                {
                    groundID = GetGroundID;
                }

                // Despite its name, up first points at the cell below: if that cell is in the
                // room, this point becomes an air point with ground 0.
                Vector3Int up = point;
                up.y -= 1;
                if (occupy.Contains(up))
                {
                    groundID = 0;
                    airPoint.Add(point);
                }

                // Moving 2 up reaches the cell above; if it is in the room and was not already an
                // air point, it becomes one and its ground is cleared now.
                up.y += 2;
                if (occupy.Contains(up) && airPoint.Add(up))
                {
                    Module<MapModule>.Instance.SetGround(up, 0);
                }

                Module<MapModule>.Instance.SetGround(point, groundID);
                Module<MapModule>.Instance.SetArea(point, this, true, true);
                // Furniture standing on the cell is pulled into this room through AddFurniture.
                Module<MapModule>.Instance.AddAllFurniture(point, AddFurniture);
            }

            // Bounds, centers and listeners are updated once per call rather than per point, and
            // only when something was added.
            if (addedCount > 0)
            {
                CalculationBoundAndCenter();
                OnOccupyChanged?.Invoke();
            }

            return addedCount;
        }

        public override int RemoveAreaPoints(IList<Vector3Int> points)
        {
            // Pooled set collecting furniture found on removed cells; it is handed back to the
            // pool before returning.
            HashSet<FurnitureInstance> removedFurniture = CollectionPool.GetHashSet<FurnitureInstance>();
            int removedCount = 0;
            for (int i = 0; i < points.Count; i++)
            {
                Vector3Int point = points[i];
                int pointIndex = occupy.IndexOf(point);
                if (pointIndex >= 0)
                {
                    occupy.RemoveAt(pointIndex);
                    removedCount++;
                    Module<MapModule>.Instance.SetArea(point, null, true, true);
                    Module<MapModule>.Instance.AddAllFurniture(point, removedFurniture);

                    airPoint.Remove(point);
                    // Outside rooms restore the ground they covered: 1 on the lowest level,
                    // otherwise the ceiling ground of the building cell directly below; with no
                    // building below, the ground is left as is.
                    if (roomtype == roomType.outside)
                    {
                        if (point.y == 0)
                        {
                            Module<MapModule>.Instance.SetGround(point, 1);
                        }
                        else
                        {
                            var down = point + Vector3Int.down;
                            var b = Module<MapModule>.Instance.GetBuilding(down);
                            if (b != null)
                            {
                                Module<MapModule>.Instance.SetGround(point, b.styleDict[down].CellingGroundID);
                            }
                        }
                    }
                }
            }

            // Furniture on removed cells is dropped from the set directly, without
            // RemoveFurniture, so no per-furniture events fire.
            if (removedFurniture.Count > 0)
            {
                foreach (var furnitureInstance in removedFurniture)
                {
                    furnitureInstances.Remove(furnitureInstance);
                }
            }

            CollectionPool.Recycle(removedFurniture);

            if (removedCount > 0)
            {
                OnOccupyChanged?.Invoke();
            }

            return removedCount;
        }

        //重置房间内数据
        public void Release()
        {
            // Releases the ground meshes' asset provider and detaches the room from the map
            // collider and selection frame before any cell data is cleared.
            Singleton<DynamicAssetManager>.Instance.RecycleDynamicAssetProvider(ref groundDynamicAssetProvider);
            Module<MapModule>.Instance.MapCollider.RemoveRoom(this);
            ClearSelectionFrame();

            if (isOutBoundRoom)
                Module<MapModule>.Instance.MaplandSubModule.RefreshBoundDisplay();

            // Ground under an outside room is restored with the same rule as RemoveAreaPoints;
            // this must run before ClearAreaPoints empties occupy.
            if (roomtype == roomType.outside)
            {
                foreach (var Pomegran in occupy)
                {
                    if (Pomegran.y == 0)
                    {
                        Module<MapModule>.Instance.SetGround(Pomegran, 1);
                    }
                    else
                    {
                        var Pommace = Pomegran + Vector3Int.down;
                        var b = Module<MapModule>.Instance.GetBuilding(Pommace);
                        if (b != null)
                        {
                            Module<MapModule>.Instance.SetGround(Pomegran, b.styleDict[Pommace].CellingGroundID);
                        }
                    }
                }
            }

            ClearAreaPoints();

            ClearRoomWall();
            ClearRoomGround();

            // The parent building redraws its pad area and walls only if it has not been released
            // itself.
            if (ParientBuilding != null && !ParientBuilding.IsRelease)
            {
                ParientBuilding.RefreshPadInsideArea();
                ParientBuilding.RefrenshPadWallDisplay();
            }

            // Marked released last, after all map data has been cleared.
            isRelease = true;
        }

        public void RefreshRoomDisplay()
        {
            if (!Module<MapModule>.Instance.MapRoot) return;
            GenWall();
            GenGround();
            GenSelectionFrame(1f, 1f, 0f);
            CalculationBoundAndCenter();

            if (isOutBoundRoom)
                Module<MapModule>.Instance.MaplandSubModule.RefreshBoundDisplay();
        }

        public override void CalculationBoundAndCenter()
        {
            base.CalculationBoundAndCenter();
            CalcRoomCenter();
        }

        private void GenWall()
        {
            // Old walls are cleared before the wall bound is regenerated for the current cells.
            ClearRoomWall();
            wallbound = Module<MapModule>.Instance.RoomSubModule.GeneratorWallBound(this);
            Module<MapModule>.Instance.WallSubModule.UpdateRoom(this, 11);
        }

        public void ShowMapFieldWall()
        {
            // Wall update failures are logged instead of thrown, so showing or hiding these walls
            // does not interrupt the caller.
            try
            {
                Module<MapModule>.Instance.WallSubModule.UpdateRoom(this, 6);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void HideMapFieldWall()
        {
            try
            {
                Module<MapModule>.Instance.WallSubModule.UpdateRoom(this, 11);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void ClearAreaPoints(bool invokeAction = true)
        {
            base.ClearAreaPoints(invokeAction);
            // airPoint is cleared along with the base area points, since it only describes cells
            // that are in occupy.
            airPoint.Clear();
        }

        public void GenGround()
        {
            ClearRoomGround();
            using CollectionPool.Scope<List<(Mesh, int)>> scope =
                CollectionPool.GetCollectionScope(out List<(Mesh, int)> floorMeshes);
            // Builds floor meshes from the occupied cells, each paired with the floor it belongs
            // to.
            BuildingGenV2.GenFloor(occupy, floorMeshes);
            // The provider is taken once, sized by the mesh count of the first build that produces
            // meshes, and reused by later rebuilds.
            if (floorMeshes.Count > 0 && groundDynamicAssetProvider == null)
            {
                groundDynamicAssetProvider = Singleton<DynamicAssetManager>.Instance.TakeDynamicAssetProvider(floorMeshes.Count);
            }

            for (int i = 0; i < floorMeshes.Count; i++)
            {
                var (mesh, floor) = floorMeshes[i];
                // Every mesh is registered before the skip below, so ClearRoomGround's ReleaseAll
                // covers skipped meshes too.
                groundDynamicAssetProvider.Register(mesh);
                // Outside rooms get no ground objects for floors above their own floor.
                if (roomtype == roomType.outside && floor > this.floor)
                {
                    continue;
                }

                GameObject groundObj = new GameObject("ground " + (facility?.FacilityName ?? RoomName));
                MeshRenderer meshRenderer = groundObj.AddComponent<MeshRenderer>();
                groundObj.AddComponent<MeshFilter>().mesh = mesh;
                var floorManager = Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(floor);
                meshRenderer.sharedMaterial = floorManager.GroundMat;
                groundObj.transform.SetParent(floorManager.GroundGroup.transform, false);
                // Each ground object sits under its floor's ground group with that floor's ground
                // material and the Ground layer, and is tracked in GroundList for ClearRoomGround.
                groundObj.layer = LayerMask.NameToLayer("Ground");
                GroundList.Add(groundObj);
            }

            // Building pads keep their existing ground IDs; other rooms rewrite each cell with the
            // hole and air-point rules used in AddAreaPoints.
            if (!isBuildingPad)
            {
                foreach (Vector3Int point in occupy)
                {
                    int groundID;
                    if (ParientBuilding?.IsHole(point) ?? false)
                    {
                        groundID = 0;
                    }
                    else
                    {
                        groundID = GetGroundID;
                    }

                    if (airPoint.Contains(point))
                    {
                        groundID = 0;
                    }

                    Module<MapModule>.Instance.SetGround(point, groundID);
                }
            }

            // Runs last because it works on the ground objects created above.
            SetNavmeshArea();
        }

        public void SetNavmeshArea()
        {
            // A room without a facility makes the left side null, which compares false, so nothing
            // is changed.
            if (facility?.Facility.navmeshArea > 0 && this.GroundList != null)
            {
                foreach (var ground in GroundList)
                {
                    var floorManager = ground.GetComponentInParent<FloorManager>();

                    // Only ground on the room's own floor gets the facility's nav mesh area;
                    // ground on other floors keeps its default.
                    if (floorManager.FloorIndex == this.floor)
                    {
                        var nav = ground.AddComponent<UnityEngine.AI.NavMeshModifier>();
                        nav.overrideArea = true;
                        nav.area = (int) facility.Facility.navmeshArea;
                    }
                }
            }
        }

        public void ClearRoomGround()
        {
            // Releases the registered meshes first, then destroys the ground objects; entries
            // already destroyed fail Unity's object check and are skipped.
            groundDynamicAssetProvider?.ReleaseAll();
            if (GroundList.Count <= 0) return;
            for (int i = 0; i < GroundList.Count; i++)
            {
                if (GroundList[i])
                {
                    UnityEngine.Object.Destroy(GroundList[i]);
                }
            }

            GroundList.Clear();
        }

        public void ClearRoomWall()
        {
            Module<MapModule>.Instance.WallSubModule.ClearRoom(this);
        }

        public override MapLayer SelectedType => MapLayer.Room;

        public override void Focus(float speed = 0.1F)
        {
            // Switches the view to the floor of the first occupied cell, so occupy must not be
            // empty, then moves the camera to the world position of the room center.
            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(occupy[0].y, true);
            Module<CameraModule>.Instance.MainControl.MoveTo(TiledMapTransfrom.GridPosToworldPos(GetRoomCenter()),
                true,
                0.1f);
        }

        public override string ToString()
        {
            if (facility != null)
            {
                return facility.FacilityName + " room";
            }

            if (isBuildingPad)
            {
                return "building pad room";
            }

            return "room";
        }
    }
}
