/*
 * Keeps a building's footprint on the voxel map in step with its own bookkeeping. Each occupied
 * cell has a style in styleDict. A pad room created in the constructor is given the cells that no
 * other area holds. The map's area, occupancy, buildable flag and ground are written for each cell
 * and the cell above it whenever cells are added, removed, merged or cleared. After a footprint
 * change, nearby furniture is lifted off the map, rechecked, and then either put back or deleted.
 * Floor holes, keyed by the cell above, drive ground, collider and NavMesh refreshes, while
 * RefreshDisplay rebuilds walls, the pad room, bounds and ceiling in a fixed order.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.Map;
using Zennerix.Map.Object;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.EnvironmentNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class Building : Area
    {
        /// <summary>
        /// Number put into the default building name; the constructor explains how it is chosen.
        /// </summary>
        int index;
        public string customName;
        /// <summary>
        /// Room that stands for the building's interior on cells no inner room covers; it is null
        /// after Release.
        /// </summary>
        Room padInsideArea;
        List<GameObject> GroundList;
        List<FurnitureInstance> furnitureList;
        List<FurnitureInstance> windowList;
        List<InteractiveSlot> InteractiveSlotList;
        Action OnFurnitureListChanged;

        public int BuiltIn;
        public GPUInstancingObject[] balconyWallRenderData;

        public bool noRemoveFurnitureInRelease;
        /// <summary>
        /// A blank or whitespace customName falls back to the configured ordinary name with its
        /// "[index]" token replaced, so a building with index 3 shows that text with 3 in place of
        /// the token.
        /// </summary>
        public virtual string BuildingName => string.IsNullOrWhiteSpace(customName) ? BuildingStyleTable.globalConfig.ordinaryBuildingName.GetText().Replace("[index]", index.ToString())
            : customName;
        public Room PadInsideArea => padInsideArea;
        public int overwrideWallID = -1;
        /// <summary>
        /// A value above zero replaces each cell's style ground in RefreshPadInsideArea; the
        /// default -1, and also 0, leave style grounds in place.
        /// </summary>
        public int overwrideGroundID = -1;
        public int occupyCount => Occupy.Count;

        /// <summary>
        /// Re-filters the sub-module's whole site list on each enumeration, so results reflect any
        /// site reassignment made since the last read.
        /// </summary>
        public IEnumerable<BuildingSite> buildingSites =>
            MapModule.Instance.BuildingSubModule.buildingSites.Where(bs => bs.building == this);

        /// <summary>
        /// Adds the building's own cells first, then the cells of each attached site not yet
        /// destroyed; no de-duplication is done here.
        /// </summary>
        public override void GetTotalOccupy(ICollection<Vector3Int> points)
        {
            GetActualOccupy(points);
            foreach (var buildingSite in buildingSites)
            {
                if (!buildingSite.IsDestroy)
                {
                    points.AddRange(buildingSite.Occupy);
                }
            }
        }

        public void GetActualOccupy(ICollection<Vector3Int> points)
        {
            points.AddRange(occupy);
        }

        public override string GetName()
        {
            return BuildingName;
        }

        /// <summary>
        /// Style per occupied cell: every cell in occupy has an entry, and the style decides indoor
        /// occupancy, ceiling ground and the ground left behind on removal.
        /// </summary>
        public readonly Dictionary<Vector3Int, BuildingStyleV2> styleDict = new Dictionary<Vector3Int, BuildingStyleV2>();
        /// <summary>
        /// Cells listed here are skipped by RemoveAreaPoints whatever flags are passed.
        /// </summary>
        public readonly Dictionary<Vector3Int, BuildingSite> replaceDict = new Dictionary<Vector3Int, BuildingSite>();

        private readonly List<Vector3Int> wallOccupy = new List<Vector3Int>();

        /// <summary>
        /// Holes keyed by the cell above the opened floor; the value is the part that made the
        /// hole, and a value that tests true marks a stair hole.
        /// </summary>
        private readonly Dictionary<Vector3Int, OtherFloorPart> holeDict = new Dictionary<Vector3Int, OtherFloorPart>();
        public readonly HashSet<Vector3Int> bridge = new HashSet<Vector3Int>();
        /// <summary>
        /// Holes whose source tests false, that is, those not counted as stair holes.
        /// </summary>
        public IEnumerable<Vector3Int> manualHoles => holeDict.Keys.Where(p => !IsStairHole(p));

        /// <summary>
        /// Creates the pad room at once, so padInsideArea is set from construction until Release;
        /// the room is flagged as a pad and points back to this building.
        /// </summary>
        public Building(long instanceId) : base(instanceId)
        {
            if (MapModule.Instance.BuildingSubModule.buildingDic.Count > 0)
            {
                // Takes the highest index among existing buildings plus one: with indexes 1, 2 and
                // 5 present, the new building gets 6, and gaps are not reused.
                index = MapModule.Instance.BuildingSubModule.buildingDic.Values.Max(b => b.index) + 1;
            }
            else
            {
                index = 1;
            }

            GroundList = new List<GameObject>();
            furnitureList = new List<FurnitureInstance>();
            windowList = new List<FurnitureInstance>();
            InteractiveSlotList = new List<InteractiveSlot>();

            padInsideArea = MapModule.Instance.RoomSubModule.CreateNewRoom(customName + " Room");
            padInsideArea.isBuildingPad = true;
            padInsideArea.ParientBuilding = this;
        }

        /// <summary>
        /// Map cells are cleared while padInsideArea still exists, because ClearAreaPoints compares
        /// cells against it; only then is the room removed and the field nulled, so later code
        /// touching padInsideArea must handle null.
        /// </summary>
        public void Release()
        {
            ClearAreaPoints();
            ClearRoomGround(GroundList);
            MapModule.Instance.RoomSubModule.RemoveRoom(padInsideArea, false);
            padInsideArea = null;
            isRelease = true;
            MapModule.Instance.MapSelecterSubModule.DeSelect(this);
            ClearSelectionFrame();
        }

        public void SetBuidingName(string name)
        {
            this.customName = name;
        }

        /// <summary>
        /// Restores cells with their style ids. Unlike AddAreaPoints, it does not hand cells to the
        /// pad room, set cleanliness or recheck furniture. Each point must be new to styleDict,
        /// because Dictionary.Add throws on a repeated key.
        /// </summary>
        public void InitAreaPoints(IEnumerable<(Vector3Int p, int style)> points, bool checkArea = false)
        {
            foreach (var (p, styleId) in points)
            {
                occupy.Add(p);
                var style = BuildingSubModule.GetBuildingStyleById(styleId);
                // The last argument marks the cell indoor unless the style is outdoor.
                MapModule.Instance.SetBuildingOccupy(p, this, !style.isOutdoor);
                MapModule.Instance.SetBuildableBase(p, true);
                Vector3Int above = p + Vector3Int.up;
                // The cell above gets the style's ceiling ground only when no area owns it yet, or
                // 0 when IsHole reports a hole.
                if (MapModule.Instance.GetArea(above) == null)
                {
                    MapModule.Instance.SetGround(above, (short)(IsHole(p) ? 0 : style.CellingGroundID));
                }
                styleDict.Add(p, style);

                if (checkArea)
                {
                    //确保有个区块记录内存
                    if (MapModule.Instance.GetAreaUnsafe(p) == null)
                        MapModule.Instance.SetAreaUnsafeFast(p.x, p.y, p.z, instanceId);
                }
            }
        }

        /// <summary>
        /// A plain point list carries no style, so this override refuses it; callers must use the
        /// style-aware overload.
        /// </summary>
        public override void InitAreaPoints(IList<Vector3Int> points)
        {
            throw new Exception("Use InitAreaPoints(Dictionary<Vector3Int,int> points)");
        }
        /// <summary>
        /// A point already owned only has its style replaced and skips all other work. A new point
        /// joins occupy and styleDict, goes to the pad room if no area holds it yet, and optionally
        /// gets cleanliness 1. It then gets occupancy, buildable and ceiling ground as in
        /// InitAreaPoints.
        /// </summary>
        public void AddAreaPoints(ICollection<Vector3Int> points, BuildingStyleV2 style, bool cleanlinessModify)
        {
            // Pooled set, so a piece touching several changed cells is rechecked once; it goes
            // back to the pool at the end.
            HashSet<FurnitureInstance> furnitureInstances = CollectionPool.GetHashSet<FurnitureInstance>();
            foreach (var point in points)
            {
                if (occupy.IndexOf(point) >= 0)
                {
                    styleDict[point] = style;
                    continue;
                }

                occupy.Add(point);
                styleDict.Add(point, style);
                if (MapModule.Instance.GetArea(point) == null)
                {
                    padInsideArea.Occupy.Add(point);
                    MapModule.Instance.SetArea(point, padInsideArea);
                }

                if (cleanlinessModify)
                {
                    MapModule.Instance.CleanlinessSubModule.SetCleanliness(point, 1f);
                }
                MapModule.Instance.SetBuildingOccupy(point, this, !style.isOutdoor);
                MapModule.Instance.SetBuildableBase(point, true);
                Vector3Int above = point + Vector3Int.up;
                if (MapModule.Instance.GetArea(above) == null)
                {
                    MapModule.Instance.SetGround(above, (short)(IsHole(point) ? 0 : style.CellingGroundID));
                }

                // Gathers furniture on the cells at each offset of GridTools.EightDirGridOffset
                // around the new cell, because the changed footprint can alter whether
                // neighbouring pieces still fit.
                foreach (Vector2Int offsetStep in GridTools.EightDirGridOffset)
                {
                    MapModule.Instance.AddAllFurniture(point + new Vector3Int(offsetStep.x, 0, offsetStep.y),
                        furnitureInstances);
                }
            }

            foreach (var furnitureInstance in furnitureInstances)
            {
                // Each piece is taken off the map and rechecked at its own position and direction.
                // A piece that fails and can be removed implicitly is deleted; every other piece,
                // including one that fails but cannot be removed, is put back.
                furnitureInstance.ClearMapData(true);
                if (!FurnitureBuilder.CheckFurnitureCanbuild(null, furnitureInstance.pos, furnitureInstance.dir,
                        furnitureInstance.TempleteId, false, false, furnitureInstance) && furnitureInstance.CanRemoveImplicitly)
                {
                    furnitureInstance.DeleteFurniture(true);
                    continue;
                }

                furnitureInstance.SetMapData(true);
            }

            CollectionPool.Recycle(furnitureInstances);
        }

        /// <summary>
        /// Same refusal as the plain InitAreaPoints: a point list without a style is rejected.
        /// </summary>
        public override int AddAreaPoints(IList<Vector3Int> points)
        {
            throw new Exception("Use AddAreaPoints(IList<Vector3Int> points, int styleId, bool cleanlinessModify)");
        }

        /// <summary>
        /// Defaults: no list of removed points, no forced removal, and any furniture that must go
        /// is deleted with the sell flag set.
        /// </summary>
        public override int RemoveAreaPoints(IList<Vector3Int> points)
        {
            return RemoveAreaPoints(points, null, false, true);
        }

        /// <summary>
        /// A point is removed only when it is not in replaceDict, is in occupy, and, unless
        /// forceRemove is set, is still held by the pad room rather than an inner room. Returns how
        /// many points were removed; removedPoints, when given, receives them.
        /// </summary>
        public int RemoveAreaPoints(IList<Vector3Int> points, IList<Vector3Int> removedPoints, bool forceRemove, bool sellFurniture)
        {
            HashSet<FurnitureInstance> furnitureInstances = CollectionPool.GetHashSet<FurnitureInstance>();

            int removedCount = 0;

            for (int i = 0; i < points.Count; i++)
            {
                Vector3Int point = points[i];
                if (replaceDict.ContainsKey(point))
                    continue;

                // This local index hides the naming field of the same name for the rest of the
                // method.
                int index = occupy.IndexOf(point);

                if (index < 0)
                {
                    continue;
                }

                if (!forceRemove && MapModule.Instance.GetArea(point) != padInsideArea)
                {
                    continue;
                }

                removedPoints?.Add(point);

                removedCount++;

                // The style is read before its entry is removed, because the ground-floor restore
                // below needs its remainsGroundID.
                BuildingStyleV2 style = styleDict[point];
                occupy.RemoveAt(index);
                styleDict.Remove(point);

                MapModule.Instance.SetArea(point, null);
                MapModule.Instance.ClearBuildingOccupy(point);
                MapModule.Instance.SetBuildableBase(point, false);
                Vector3Int above = point + Vector3Int.up;
                if (MapModule.Instance.GetArea(above) == null)
                {
                    MapModule.Instance.SetGround(above, 0);
                }
                // Only ground-level cells (y == 0) get the style's remains ground; on upper floors
                // the cell's own ground is not written here.
                if (point.y == 0)
                {
                    MapModule.Instance.SetGround(point, (short)style.remainsGroundID);
                }
                foreach (Vector2Int offsetStep in GridTools.EightDirGridOffset)
                {
                    MapModule.Instance.AddAllFurniture(point + new Vector3Int(offsetStep.x, 0, offsetStep.y),
                        furnitureInstances);
                }
            }

            foreach (var furnitureInstance in furnitureInstances)
            {
                furnitureInstance.ClearMapData(true);
                if (FurnitureBuilder.CheckFurnitureCanbuild(null, furnitureInstance.pos, furnitureInstance.dir,
                        furnitureInstance.TempleteId, false, false, furnitureInstance))
                {
                    furnitureInstance.SetMapData(true);
                    continue;
                }

                // A piece that no longer fits is deleted only if it can be removed implicitly, but
                // the build-mode panel is told about it either way.
                if (furnitureInstance.CanRemoveImplicitly)
                {
                    furnitureInstance.DeleteFurniture(sellFurniture);
                }

                UI_BuildMode_BuildingModePanel.instance?.DeleteFurniture(furnitureInstance);
            }

            CollectionPool.Recycle(furnitureInstances);

            // Listeners get the full input list, including skipped points, and only when at least
            // one point was removed.
            if (removedCount > 0)
                OnRemoveOccupy?.Invoke(points);

            return removedCount;
        }

        /// <summary>
        /// Walls and colliders of this building and its pad are cleared, and occupy is emptied.
        /// Non-pad rooms and sites are repointed to target, and holes and bridge cells are copied
        /// to it. Map cells are not reset here; target's InitAreaPoints overwrites their occupancy.
        /// styleDict stays filled so that its keys can drive that last call.
        /// </summary>
        public void MergeInto(Building target)
        {
            MapModule.Instance.WallSubModule.ClearRoom(padInsideArea);
            MapModule.Instance.MapCollider.RemoveRoom(padInsideArea);

            MapModule.Instance.WallSubModule.ClearBuilding(this);
            MapModule.Instance.MapCollider.RemoveBuilding(this);
            padInsideArea.ClearAreaPoints();
            occupy.Clear();
            foreach (var room in MapModule.Instance.RoomSubModule.roomDict.Values)
            {
                if (room.ParientBuilding == this && !room.isBuildingPad)
                {
                    room.ParientBuilding = target;
                }
            }

            foreach (var buildingSite in this.buildingSites)
            {
                buildingSite.building = target;
            }

            target.holeDict.AddRange(holeDict);
            target.bridge.AddRange(bridge);
            
            // checkArea is true, so each cell gets an area entry; target's InitAreaPoints throws
            // from Dictionary.Add if target already styles one of these cells.
            target.InitAreaPoints(styleDict.Keys.Convert((p) => (p, styleDict[p].ID)), true);
        }
        /// <summary>
        /// Only cells still held by the pad room are reset, so cells under an inner room keep their
        /// map data. The ceiling ground above is zeroed only when no building owns that cell.
        /// occupy is emptied at the end, but styleDict is kept.
        /// </summary>
        public override void ClearAreaPoints(bool invokeAction = true)
        {
            MapModule.Instance.WallSubModule.ClearRoom(padInsideArea);
            MapModule.Instance.MapCollider.RemoveRoom(padInsideArea);
            MapModule.Instance.WallSubModule.ClearBuilding(this);
            MapModule.Instance.MapCollider.RemoveBuilding(this);

            HashSet<FurnitureInstance> furnitureInstances = CollectionPool.GetHashSet<FurnitureInstance>();
            for (int i = 0; i < occupy.Count; i++)
            {
                Vector3Int point = occupy[i];

                if (MapModule.Instance.GetArea(point) == padInsideArea)
                {
                    MapModule.Instance.SetArea(point, null);
                    MapModule.Instance.ClearBuildingOccupy(point);
                    MapModule.Instance.SetBuildableBase(point, false);
                    if (MapModule.Instance.GetBuilding(point + new Vector3Int(0, 1, 0)) == null)
                    {
                        MapModule.Instance.SetGround(point + new Vector3Int(0, 1, 0), 0);
                    }

                    if (point.y == 0)
                    {
                        MapModule.Instance.SetGround(point, (short)styleDict[point].remainsGroundID);
                    }

                    foreach (Vector2Int offsetStep in GridTools.EightDirGridOffset)
                    {
                        MapModule.Instance.AddAllFurniture(point + new Vector3Int(offsetStep.x, 0, offsetStep.y),
                            furnitureInstances);
                    }
                }
            }

            foreach (var furnitureInstance in furnitureInstances)
            {
                // With noRemoveFurnitureInRelease set, the loop exits on its first pass, so no
                // furniture is rechecked, put back or deleted.
                if (noRemoveFurnitureInRelease)
                    break;

                // A failure to lift one piece off the map is logged, and that piece still goes
                // through the recheck, so the remaining pieces are still handled.
                try
                {
                    furnitureInstance.ClearMapData(true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (FurnitureBuilder.CheckFurnitureCanbuild(null, furnitureInstance.pos, furnitureInstance.dir,
                        furnitureInstance.TempleteId, false, false, furnitureInstance))
                {
                    furnitureInstance.SetMapData(true);
                    continue;
                }

                if (furnitureInstance.CanRemoveImplicitly)
                {
                    furnitureInstance.DeleteFurniture(true);
                }
            }

            CollectionPool.Recycle(furnitureInstances);
            occupy.Clear();
        }

        /// <summary>
        /// A repeated add of the same piece is ignored. Its interactive slots join
        /// InteractiveSlotList, and the change callback runs only when invokeAction is set.
        /// </summary>
        public override void AddFurniture(FurnitureInstance furniture, bool invokeAction)
        {
            if (furnitureList.Contains(furniture)) return;
            furnitureList.Add(furniture);
            if (furniture.interactiveSlot != null)
                foreach (var slot in furniture.interactiveSlot)
                {
                    InteractiveSlotList.Add(slot);
                }
            if (invokeAction && OnFurnitureListChanged != null)
            {
                OnFurnitureListChanged();
            }
        }

        /// <summary>
        /// There is no membership check; slots and the piece are removed by value, and List.Remove
        /// does nothing for absent items.
        /// </summary>
        public override void RemoveFurniture(FurnitureInstance furniture, bool invokeAction)
        {
            if (furniture.interactiveSlot != null)
                foreach (var slot in furniture.interactiveSlot)
                {
                    InteractiveSlotList.Remove(slot);
                }
            furnitureList.Remove(furniture);
            if (invokeAction && OnFurnitureListChanged != null)
            {
                OnFurnitureListChanged();
            }
        }

        /// <summary>
        /// Skips null entries and entries without furniture data; matches are appended to the
        /// caller's list, which is not cleared first.
        /// </summary>
        public override void FindFurnitures(FurnitureTypeSelectorV2 type, List<FurnitureInstance> furnitureInstances)
        {
            if (this.furnitureList == null) return;
            foreach (var furnitureInstance in this.furnitureList)
            {
                if (furnitureInstance == null || furnitureInstance.furniture == null)
                    continue;

                if (furnitureInstance.furniture.FurnitureType == type)
                {
                    furnitureInstances.Add(furnitureInstance);
                }
            }
        }

        /// <summary>
        /// Returns the first slot of the requested type in the order slots were added, skipping
        /// full slots when NeedNoFull is set; returns null when none qualify.
        /// </summary>
        public override InteractiveSlot FindInteractiveSlot(InteractiveSlotSelector SlotType, bool NeedNoFull)
        {
            InteractiveSlot Value = null;
            foreach (var slot in InteractiveSlotList)
            {
                if (slot.Type != SlotType) continue;
                if (NeedNoFull && slot.isFull) continue;
                Value = slot;
                break;
            }

            return Value;
        }

        /// <summary>
        /// Rebuilds the pad room from scratch. It first releases every cell the room holds, then
        /// takes back each occupied cell whose area is empty or is this building, leaving cells of
        /// other rooms or buildings alone.
        /// </summary>
        public void RefreshPadInsideArea()
        {
            if (padInsideArea == null) return;
            foreach (var point in padInsideArea.Occupy)
            {
                if (MapModule.Instance.GetArea(point) == padInsideArea)
                {
                    MapModule.Instance.SetArea(point, null);
                }
            }

            padInsideArea.Occupy.Clear();
            
            for (int i = 0; i < occupy.Count; i++)
            {
                Vector3Int point = occupy[i];
                {
                    Area area = MapModule.Instance.GetArea(point);
                    if (area is Building building)
                    {
                        if (building != this) continue;
                    }
                    else if (area is not null)
                    {
                        continue;
                    }
                }

                padInsideArea.Occupy.Add(point);
                // Ground is the cell's style ground unless overwrideGroundID is above zero, and a
                // hole cell gets 0 either way: with style ground 5 and an override of 8 the cell
                // gets 8, and with an override of -1 it gets 5.
                short v_groundID = (short)styleDict[point].groundID;
                if (overwrideGroundID > 0)
                    v_groundID = (short)overwrideGroundID;
                MapModule.Instance.SetArea(point, padInsideArea);
                // Furniture on the cell is added to the pad room's list, which this method does
                // not empty first.
                MapModule.Instance.AddAllFurniture(point, padInsideArea.FurnitureInstances);
                MapModule.Instance.SetGround(point, (short)(IsHole(point) ? 0 : v_groundID));
            }

            padInsideArea.OnOccupyChanged?.Invoke();
        }

        /// <summary>
        /// Also recomputes the pad room's bounds while that room exists.
        /// </summary>
        public override void CalculationBoundAndCenter()
        {
            base.CalculationBoundAndCenter();
            if (padInsideArea != null) padInsideArea.CalculationBoundAndCenter();

        }
        public void RefreshWallDisplay()
        {
            MapModule.Instance.WallSubModule.UpdateBuilding(this);
            RefreshSelectionFrame();
        }
        public void ShowMapFieldWall()
        {
            MapModule.Instance.WallSubModule.UpdateBuilding(this, 6);
        }
        public void HideMapFieldWall()
        {
            MapModule.Instance.WallSubModule.UpdateBuilding(this, 0);
        }

        /// <summary>
        /// The collider and the wall bound are refreshed before the selection frame is generated
        /// from them.
        /// </summary>
        public void RefreshSelectionFrame()
        {
            MapModule.Instance.MapCollider.UpdateBuilding(this);
            wallbound = MapModule.Instance.RoomSubModule.GeneratorWallBound(this);
            GenSelectionFrame(1f, 1f, 0);
        }

        public void RefrenshPadWallDisplay()
        {
            if (padInsideArea != null)
            {
                padInsideArea.RefreshRoomDisplay();
            }

            CalculationBoundAndCenter();
        }

        /// <summary>
        /// The pad room is rebuilt before its walls and bounds are refreshed from it, and the
        /// ceiling ground is written last.
        /// </summary>
        public void RefreshDisplay()
        {
            RefreshWallDisplay();
            RefreshPadInsideArea();
            RefrenshPadWallDisplay();
            RefreshCeiling();
        }
        /// <summary>
        /// For each occupied cell, the cell above with no area gets the style's ceiling ground, or
        /// 0 when that cell is a hole.
        /// </summary>
        public void RefreshCeiling()
        {
            foreach (var point in occupy)
            {
                Vector3Int above = point;
                above.y += 1;
                if (MapModule.Instance.GetArea(above) == null)
                {
                    var style = holeDict.ContainsKey(above) ? 0 : styleDict[point].CellingGroundID;
                    MapModule.Instance.SetGround(above, (short)style);
                }
            }
        }
        /// <summary>
        /// Destroys every non-null object and then empties the list, so no destroyed entries
        /// remain.
        /// </summary>
        static void ClearRoomGround(List<GameObject> ground)
        {
            int count = ground.Count;
            for (int i = 0; i < count; i++)
            {
                if (ground[i] != null)
                {
                    UnityEngine.Object.Destroy(ground[i]);
                }
            }

            ground.Clear();
        }

        public override MapLayer SelectedType => MapLayer.Building;

        /// <summary>
        /// Moves the camera to the average of all occupied cells, site cells included, with y set
        /// to 0. For example, cells (0,1,0) and (2,1,4) give (1,0,2) before conversion to world
        /// space. Nothing happens for an empty footprint.
        /// </summary>
        public override void Focus(float speed = 0.1F)
        {
            // The pooled list is returned when the scope ends.
            using var _1 = CollectionPool.GetCollectionScope(out List<Vector3Int> list);
            GetTotalOccupy(list);
            if (list.Count > 0)
            {
                Module<CameraModule>.Instance.MainControl
                    .MoveTo(list.Average().SetY(0).GridPosToworldPos(), lerpTime: speed);
            }
        }

        public float Cleanliness => cleanliness;
        public float Brightness => brightness;
        public float Noisiness => noisiness;
        public float Temperature => temperature;
        public float Beautiful => beautiful;
        private float cleanliness;
        private float brightness;
        private float noisiness;
        private float temperature;
        private float beautiful;

        /// <summary>
        /// Brightness and noise are clamped after each piece, so order counts: pieces giving 2, 2
        /// and -1 brightness end at 2, although the plain sum is 3, because the running total is
        /// capped at 3 after the second piece. Temperature starts from TennkiModule's value and,
        /// like beauty, is summed unclamped.
        /// </summary>
        public void RefreshEnvironment()
        {
            brightness = 0;
            noisiness = 0;
            beautiful = 0;
            temperature = Module<TennkiModule>.Instance.Temperature;
            if (padInsideArea != null)
            {
                foreach (var instance in padInsideArea.FurnitureInstances)
                {
                    brightness += (float)instance.GetBrightness();
                    brightness = Math.Clamp(brightness, 0, 3);
                    noisiness += instance.GetNoise();
                    noisiness = Mathf.Clamp01(noisiness);
                    beautiful += instance.PlaceableBase.organizationProperty.Beautiful;
                    temperature += instance.GetTemperature();
                }
            }

            // Cleanliness is the mean over pad cells that have a block: values 0.5, 1 and 0 give
            // 0.5, and with no such cells it is 1.
            float accCleanliness = 0;
            int cleanlinessCount = 0;
            if (padInsideArea != null)
            {
                foreach (var point in padInsideArea.Occupy)
                {
                    if (MapModule.Instance.TryGetBlock(point, out var block))
                    {
                        cleanlinessCount++;
                        accCleanliness += block.Cleanliness;
                    }
                }
            }

            cleanliness = cleanlinessCount == 0 ? 1 : accCleanliness / cleanlinessCount;
        }

        /// <summary>
        /// Scratch collections filled by SetHoles: rooms whose ground is regenerated, rooms above a
        /// changed cell whose collider is updated, and floor levels whose NavMesh is rebuilt.
        /// </summary>
        private static readonly HashSet<Room> roomsToGenGround = new HashSet<Room>();
        private static readonly HashSet<Room> roomsToGenMapCollider = new HashSet<Room>();
        private static readonly HashSet<int> floorsToRebakeNavmesh = new HashSet<int>();

        /// <summary>
        /// Holes are keyed by the cell above the floor opening, so these take that cell, not the
        /// floor cell.
        /// </summary>
        public bool IsHole(Vector3Int pointAbove) => holeDict.ContainsKey(pointAbove);
        public bool IsStairHole(Vector3Int pointAbove) => holeDict.GetValueOrDefault(pointAbove);
        public bool IsManualHole(Vector3Int pointAbove) => IsHole(pointAbove) && !IsStairHole(pointAbove);
        /// <summary>
        /// Converts cells above into the floor cells below them and opens or closes holes there
        /// with a null source.
        /// </summary>
        public void SetHolesFromAbove(IEnumerable<Vector3Int> pointsAbove, bool add)
        {
            var pointsBelow = pointsAbove.Convert(p => p.Below()).ToArray();
            SetHoles(pointsBelow, null, add);
        }
        /// <summary>
        /// Each floor cell must belong to this building, or it is logged and skipped. For a floor
        /// cell (4,0,7), the hole is recorded at (4,1,7) and floor level 1 is queued for a NavMesh
        /// rebuild. Adding a hole that already exists throws from Dictionary.Add.
        /// </summary>
        public void SetHoles(ICollection<Vector3Int> pointsBelow, OtherFloorPart source, bool add = true)
        {
            // The static sets below are shared by every building and cleared on each call. Calls
            // must not overlap, and the delayed NavMesh task reads its own copy of
            // floorsToRebakeNavmesh taken when the task is scheduled.
            if (pointsBelow.Count == 0) return;
            roomsToGenGround.Clear();
            roomsToGenMapCollider.Clear();
            floorsToRebakeNavmesh.Clear();
            foreach (var pointBelow in pointsBelow)
            {
                if (MapModule.Instance.GetBuilding(pointBelow) != this)
                {
                    Debug.LogError($"无效镂空: {pointBelow}");
                    continue;
                }

                // The room at the floor cell has its ground regenerated after the loop.
                var room = MapModule.Instance.GetArea(pointBelow) as Room;
                if (room != null)
                {
                    roomsToGenGround.Add(room);
                }

                MapModule.Instance.GetBlock(pointBelow).isUnderHollow = add;    //对应刷新楼板和Ceiling的碰撞体
                Vector3Int pointAbove = pointBelow.Above();
                floorsToRebakeNavmesh.Add(pointAbove.y);
                // From here on, room is the room above, and the ground restore further down uses
                // it.
                room = MapModule.Instance.GetArea(pointAbove) as Room;
                if (room != null)
                {
                    roomsToGenMapCollider.Add(room);
                }

                var blockAbove = MapModule.Instance.GetBlock(pointAbove);
                if (blockAbove != null)
                {
                    blockAbove.isAboveHollow = add;
                    // While the map is not yet loaded, clearing haveGround is deferred by one
                    // frame; otherwise it is set at once to the opposite of add.
                    if (add && !MapModule.Instance.MapIsLoaded)
                    {
                        Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () => blockAbove.haveGround = false);
                    }
                    else
                    {
                        blockAbove.haveGround = !add;
                    }
                }

                // Opening a hole zeroes the ground above. Closing restores it with the pad room's
                // style ground for that cell, an inner room's inside ground, or, with no room, the
                // ceiling ground of the floor cell's style.
                if (add)
                {
                    holeDict.Add(pointAbove, source);
                    MapModule.Instance.SetGround(pointAbove, 0);
                }
                else
                {
                    holeDict.Remove(pointAbove);

                    int ground;
                    if (room != null)
                    {
                        if (room.isBuildingPad)
                        {
                            // styleDict must hold pointAbove here, so the cell above has to belong
                            // to this building, or the lookup throws.
                            ground = styleDict[pointAbove].groundID;
                        }
                        else
                        {
                            ground = room.inSideGroundID;
                        }
                    }
                    else
                    {
                        ground = styleDict[pointBelow].CellingGroundID;
                    }
                    MapModule.Instance.SetGround(pointAbove, (short)ground);
                }
            }

            foreach (var room in roomsToGenGround)
            {
                room.GenGround();
            }
            var floorsToRebake = floorsToRebakeNavmesh.ToArray();
            // After a 0.1 second delay, one NavMesh update runs per queued floor.
            TaskRunner.Instance.RunDelayTask(0.1f, true, () =>
            {
                foreach (int floor in floorsToRebake)
                {
                    MapModule.Instance.NavMeshSubModule.UpdateNavMesh(floor, false);
                }
            });
            // Colliders are updated for this building and for every room above a changed cell.
            MapModule.Instance.MapCollider.UpdateBuilding(this);
            foreach (var room in roomsToGenMapCollider)
            {
                MapModule.Instance.MapCollider.UpdateRoom(room);
            }

            // Only holes whose source tests false are reported to BuildingSubModule.UpdateHollow;
            // holes made by a floor part that tests true skip it.
            if (!source)
            {
                MapModule.Instance.BuildingSubModule.UpdateHollow(pointsBelow, add);
            }
        }

        /// <summary>
        /// Each override setter stores the id and then runs a full RefreshDisplay.
        /// </summary>
        public void SetOverrideGround(int vID)
        {
            overwrideGroundID = vID;
            RefreshDisplay();
        }
        public void SetOverrideWall(int vID)
        {
            overwrideWallID = vID;
            RefreshDisplay();
        }
    }
}
