/*
 * Represents a region of map cells that has its own occupancy list, bounding box and
 * hover/selection outline, and leaves furniture, interaction slots and naming to subclasses.
 * InitAreaPoints and ClearAreaPoints keep the occupancy list in step with MapModule's per-cell
 * area lookup. AddAreaPoints and RemoveAreaPoints change only the local list, and RemoveAreaPoints
 * also raises OnRemoveOccupy. CalculationBoundAndCenter turns the occupancy into bound, which
 * GetCenter then reads. GenSelectionFrame builds the outline from wallbound, and the select and
 * hover methods recolor or hide it through the shared isSelect and isOver flags, so those calls
 * show nothing until a frame has been generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.AssetNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// 区域
    /// </summary>
    public abstract class Area : I_Selecteable, I_SelectableOctreeAgent
    {
        /// <summary>
        /// Receives the same list that was passed to RemoveAreaPoints, including any points that
        /// were not in the area.
        /// </summary>
        public delegate void OnModifiArea(IList<Vector3Int> points);

        /// <summary>
        /// Zero is never kept here: the constructor replaces it with a fresh id, and
        /// AreaSubModule.GetArea treats zero as no area.
        /// </summary>
        protected long instanceId;

        public long InstanceId => instanceId;

        /// <summary> 当前房间占地 </summary>
        public List<Vector3Int> Occupy => occupy;

        /// <summary> 从占地里取楼层 </summary>
        public int floor => occupy?.Count > 0 ? occupy[0].y : -1;

        /// <summary> 是否已经作废：不能再访问了</summary>
        protected bool isRelease;

        /// <summary>
        /// When true, the selection and hover methods still update their flags but leave the frame
        /// object untouched.
        /// </summary>
        public bool IsRelease => isRelease;

        /// <summary> 外接包围盒：左下后角 & Size </summary>
        public BoundsInt bound;

        /// <summary> 内外面墙的三维包围盒</summary>
        public WallBound wallbound;

        internal WallAgent[] wallAgents;

        public GPUInstancingObject[] wallRenderData;

        public (Vector3 min, Vector3 max)[] wallBounds;

        /// <summary>
        /// Raised by RemoveAreaPoints only when at least one point was actually removed.
        /// </summary>
        public OnModifiArea OnRemoveOccupy;

        public virtual bool haveWall => true;

        /// <summary>
        /// A zero instanceId, which is the default, makes the constructor draw a new unique id; any
        /// other value is kept as given.
        /// </summary>
        protected Area(long instanceId = 0)
        {
            this.instanceId = instanceId;
            if (instanceId == 0)
                this.instanceId = FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId();
        }

        public List<Area> linkArea = new();

        protected List<Vector3Int> occupy = new();

        /// <summary>
        /// Replaces the local occupancy with points and marks each point as belonging to this area
        /// in MapModule. Cells from the previous list are dropped only from the local list and are
        /// not reset in MapModule; ClearAreaPoints is what resets them. A point that appears twice
        /// in points is added twice.
        /// </summary>
        public virtual void InitAreaPoints(IList<Vector3Int> points)
        {
            occupy.Clear();
            // Max never shrinks the capacity; it only reserves room for all the incoming points up
            // front.
            occupy.Capacity = Mathf.Max(points.Count, occupy.Capacity);
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                occupy.Add(point);
                Module<MapModule>.Instance.SetArea(point, this);
            }
        }

        /// <summary>
        /// 累积数据
        /// </summary>
        /// <param name="points"></param>
        public virtual void GetTotalOccupy(ICollection<Vector3Int> points)
        {
            // Appends without clearing points, so callers can gather the cells of several areas
            // into one collection.
            points.AddRange(occupy);
        }

        /// <summary>
        /// Adds only the points not yet present and returns how many were added; MapModule is not
        /// updated here. Each point costs a linear search, and a duplicate inside points is added
        /// once: occupy {A} with points {A, B, B} adds B once and returns 1.
        /// </summary>
        public virtual int AddAreaPoints(IList<Vector3Int> points)
        {
            int changedCount = 0;
            foreach (var point in points)
            {
                if (!occupy.Contains(point))
                {
                    occupy.Add(point);
                    changedCount++;
                }
            }

            return changedCount;
        }

        /// <summary>
        /// Removes the first matching copy of each point and returns how many removals succeeded;
        /// MapModule is left as it is.
        /// </summary>
        public virtual int RemoveAreaPoints(IList<Vector3Int> points)
        {
            int changedCount = 0;
            foreach (var point in points)
            {
                if (occupy.Remove(point))
                {
                    changedCount++;
                }
            }

            if (changedCount > 0)
                OnRemoveOccupy?.Invoke(points);
            return changedCount;
        }
        /// <summary>
        /// Resets the area of every occupied cell to null in MapModule, passing invokeAction
        /// through, and then empties the local list.
        /// </summary>
        public virtual void ClearAreaPoints(bool invokeAction = true)
        {
            for (int i = 0; i < occupy.Count; i++)
            {
                var point = occupy[i];
                Module<MapModule>.Instance.SetArea(point, null, invokeAction);
            }
            
            occupy.Clear();
        }

        /// <summary>
        /// Sets bound from the component-wise min and max of the occupied cells. Size is max minus
        /// min, so the far cell is not covered: cells (0,0,0) and (2,0,3) give position (0,0,0) and
        /// size (2,0,3), and a single cell gives size zero. With no cells, bound keeps its previous
        /// value.
        /// </summary>
        public virtual void CalculationBoundAndCenter()
        {
            if (occupy.Count == 0)
            {
                return;
            }

            // up collects the minimum and down collects the maximum.
            Vector3Int up = occupy[0];
            Vector3Int down = occupy[0];

            foreach (Vector3Int t in occupy)
            {
                up = Vector3Int.Min(t, up);
                down = Vector3Int.Max(t, down);
            }

            bound = new BoundsInt(up, down - up);
        }

        /// <summary>
        /// Takes x and z from the middle of bound and y from its bottom; the bound from the example
        /// above gives (1, 0, 1.5). CalculationBoundAndCenter must run first, or the default bound
        /// is read.
        /// </summary>
        public Vector3 GetCenter()
        {
            return new Vector3(bound.center.x, bound.yMin, bound.center.z);
        }


        /// <summary>
        /// Both overloads search the occupancy list linearly.
        /// </summary>
        public bool ContainsPoint(Vector3Int point)
        {
            return occupy.Contains(point);
        }

        public bool ContainsPoint(int x, int y, int z)
        {
            for (int i = 0; i < occupy.Count; i++)
            {
                var point = occupy[i];
                if (point.x == x && point.y == y && point.z == z)
                {
                    return true;
                }
            }

            return false;
        }

        
        /// <summary>
        /// Converts the V2 selector explicitly and forwards it to the abstract overload.
        /// </summary>
        public InteractiveSlot FindInteractiveSlot(InteractiveSlotSelectorV2 slotType, bool needNoFull)
            => FindInteractiveSlot((InteractiveSlotSelector)slotType, needNoFull);
        /// <summary>
        /// 寻找交互方块
        /// </summary>
        /// <param name="SlotType"> 目标交互方块类型</param>
        /// <param name="NeedNoFull"> 找空方块?</param>
        /// <returns></returns>
        public abstract InteractiveSlot FindInteractiveSlot(InteractiveSlotSelector SlotType, bool NeedNoFull);
        public abstract string GetName();

        public abstract void AddFurniture(FurnitureInstance furniture, bool invokeAction = true);
        public abstract void RemoveFurniture(FurnitureInstance furniture, bool invokeAction);
        public abstract void FindFurnitures(FurnitureTypeSelectorV2 type, List<FurnitureInstance> furnitureInstances);

        /// <summary>
        /// The edge tables are indexed in the order PositiveZ, PositiveX, NegativeZ, NegativeX,
        /// which matches the case order GenSelectionFrame uses to read them. This table shifts a
        /// wall piece by half a cell in x and z, from the start point to a corner of its cell.
        /// </summary>
        public static List<Vector3> edgerPovitOffset = new List<Vector3>() {
            // PositiveZ
            new Vector3(0.5f, 0f, -0.5f),
            // PositiveX
            new Vector3(-0.5f, 0f, -0.5f),
            // NegativeZ
            new Vector3(-0.5f, 0f, 0.5f),
            // NegativeX
            new Vector3(0.5f, 0f, 0.5f),
            };

        /// <summary>
        /// Multiplied by scale minus one, so at scale 1 it adds nothing and larger scales push the
        /// piece sideways.
        /// </summary>
        public static List<Vector3> edgeExtureDir = new List<Vector3>() {
            // PositiveZ
            new Vector3(0.5f, 0f, 0f),
            // PositiveX
            new Vector3(0f, 0f, -0.5f),
            // NegativeZ
            new Vector3(-0.5f, 0f, 0f),
            // NegativeX
            new Vector3(0f, 0f, 0.5f), };

        /// <summary>
        /// Unit direction along each wall; multiplied by half the wall length, it moves the piece
        /// to the wall's midpoint.
        /// </summary>
        public static List<Vector3> edgerCenterDir = new List<Vector3>() {
            // PositiveZ
            new Vector3(0, 0f, 1),
            // PositiveX
            new Vector3(1, 0f, 0),
            // NegativeZ
            new Vector3(0, 0f, -1),
            // NegativeX
            new Vector3(-1, 0f, 0)
        };

        //内角累加偏移
        public static List<Vector3> edgeInteriorCornerAddedList = new List<Vector3>() {
            // PositiveZ
            new Vector3(1, 0f, 0),
            // PositiveX
            new Vector3(0, 0f, -1),
            // NegativeZ
            new Vector3(-1, 0f, 0),
            // NegativeX
            new Vector3(0, 0f, 1) };

        //内角偏移
        public static List<Vector3> edgeInteriorCornerList = new List<Vector3>() {
            // PositiveZ
            new Vector3(-0.5f, 0f, 0.5f),
            // PositiveX
            new Vector3(0.5f, 0f, 0.5f),
            // NegativeZ
            new Vector3(0.5f, 0f, -0.5f),
            // NegativeX
            new Vector3(-0.5f, 0f, -0.5f),
            };

        public abstract MapLayer SelectedType { get; }

        public virtual bool canSelect => true;

        /// <summary> 是否已经选中 </summary>
        bool isSelect;

        /// <summary> 是否已经准备选中 </summary>
        bool isOver;

        /// <summary>
        /// Null until GenSelectionFrame finds wall parts; every selection method checks it, so an
        /// area without walls shows no frame.
        /// </summary>
        AreaSelectionFrame selectionFrame;

        /// <summary>
        /// Selection takes precedence over hover: the frame turns green, inactive child renderers
        /// included, and is shown.
        /// </summary>
        public virtual void Select()
        {
            isSelect = true;
            if (!isRelease && selectionFrame)
            {
                foreach (var r in selectionFrame.GetComponentsInChildren<MeshRenderer>(true))
                {
                    r.sharedMaterial = Singleton<GameAssetManager>.Instance.ObjectTable.GetMaterialData("Common_TransparientGreen");
                }
                selectionFrame.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// If the pointer is still over the area, the frame falls back to white; otherwise it is
        /// hidden.
        /// </summary>
        public virtual void DeSelect()
        {
            isSelect = false;
            if (!isRelease && selectionFrame)
            {
                if (isOver)
                {
                    foreach (var r in selectionFrame.GetComponentsInChildren<MeshRenderer>())
                    {
                        r.sharedMaterial = Singleton<GameAssetManager>.Instance.ObjectTable.GetMaterialData("Common_TransparientWhite");
                    }
                    ;
                    selectionFrame.gameObject.SetActive(true);
                }
                else if (selectionFrame != null)
                {
                    selectionFrame.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hover recolors to white only when the area is not selected, so a selected frame stays
        /// green.
        /// </summary>
        public virtual void OnOverTarget()
        {
            isOver = true;
            if (!isRelease && selectionFrame != null && !isSelect)
            {
                foreach (var r in selectionFrame.GetComponentsInChildren<MeshRenderer>(true))
                {
                    r.sharedMaterial = Singleton<GameAssetManager>.Instance.ObjectTable.GetMaterialData("Common_TransparientWhite");
                }
                selectionFrame.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Leaving hover restores green when the area is selected and hides the frame otherwise.
        /// </summary>
        public virtual void OnLeaveOverTarget()
        {
            isOver = false;
            if (!isRelease && selectionFrame != null)
            {
                if (isSelect)
                {
                    if (selectionFrame != null)
                    {
                        foreach (var r in selectionFrame.GetComponentsInChildren<MeshRenderer>())
                        {
                            r.sharedMaterial = Singleton<GameAssetManager>.Instance.ObjectTable.GetMaterialData("Common_TransparientGreen");
                        }
                        selectionFrame.gameObject.SetActive(true);
                    }
                }
                else if (selectionFrame != null)
                {
                    selectionFrame.gameObject.SetActive(false);
                }
            }
        }

        public virtual void Focus(float speed = 0.1f)
        {
        }

        /// <summary>
        /// Shows the frame without changing its material, so it keeps whichever color was set last.
        /// </summary>
        public void ShowSelectionFrame()
        {
            if (selectionFrame)
                selectionFrame.gameObject.SetActive(true);
        }

        /// <summary>
        /// Destroys the frame object and drops the reference, so a later GenSelectionFrame starts
        /// from nothing.
        /// </summary>
        protected void ClearSelectionFrame()
        {
            if (selectionFrame)
                Helpers.DestroySelf(selectionFrame.gameObject);
            selectionFrame = null;
        }

        /// <summary>
        /// Rebuilds the outline from wallbound. It places one pooled piece per wall part, chosen by
        /// the part's state, in local space under a new frame object that copies the map root's
        /// world pose. scale widens the pieces, YScale stretches their height and Yoffset lifts
        /// them. With no wallbound or no parts, the method returns right after clearing and leaves
        /// no frame.
        /// </summary>
        protected void GenSelectionFrame(float scale = 1f, float YScale = 1, float Yoffset = 0)
        {
            ClearSelectionFrame();
            if (wallbound == null || wallbound.Parts.Count == 0)
                return;
            selectionFrame = new GameObject("SelectionFrame").AddComponent<AreaSelectionFrame>();
            selectionFrame.transform.SetParent(Module<MapModule>.Instance.MapRoot.SelectBoundRoot);
            selectionFrame.transform.localScale = new Vector3(1f, 1f, 1f);
            selectionFrame.transform.position = Module<MapModule>.Instance.MapRootTrans.position;
            selectionFrame.transform.rotation = Module<MapModule>.Instance.MapRootTrans.rotation;

            foreach (var wallline in wallbound.Parts)
            {
                Zennerix.FourDirAxis dir = Zennerix.FourDirAxis.None;
                GameObject gameObject = null;

                var start = (Vector3)wallline.StartPoint;
                // The floor index is read before y is scaled by 2.5 into a height, so floorDict
                // stores the index and not the height.
                var floor = (int)start.y;
                start.y *= 2.5f;

                // A part whose state matches none of the cases leaves gameObject null and is
                // skipped when floorDict is filled.
                var cachedWallState = wallline.state;
                switch (cachedWallState)
                {
                    case WallState.wall:
                        gameObject = Module<MapModule>.Instance.BuildingSubModule.WallPool.Spawn("WallFrame");
                        dir = wallline.dir;

                        // The position is start plus the corner offset, plus sideways growth for
                        // scale, plus half the length along the wall. For PositiveZ, start
                        // (0,0,0), length 4 and scale 1 this gives (0.5,0,-0.5) + (0,0,2) =
                        // (0.5,0,1.5).
                        switch (wallline.dir)
                        {
                            case Zennerix.FourDirAxis.PositiveZ:
                                gameObject.transform.localPosition = start;
                                gameObject.transform.localPosition += edgerPovitOffset[0];
                                gameObject.transform.localPosition += edgeExtureDir[0] * (scale - 1f);
                                gameObject.transform.localPosition += edgerCenterDir[0] * (wallline.length / 2f);

                                break;
                            case Zennerix.FourDirAxis.PositiveX:
                                gameObject.transform.localPosition = start;
                                gameObject.transform.localPosition += edgerPovitOffset[1];
                                gameObject.transform.localPosition += edgeExtureDir[1] * (scale - 1f);
                                gameObject.transform.localPosition += edgerCenterDir[1] * (wallline.length / 2f);
                                break;
                            case Zennerix.FourDirAxis.NegativeZ:
                                gameObject.transform.localPosition = start;
                                gameObject.transform.localPosition += edgerPovitOffset[2];
                                gameObject.transform.localPosition += edgeExtureDir[2] * (scale - 1f);
                                gameObject.transform.localPosition += edgerCenterDir[2] * (wallline.length / 2f);
                                break;
                            case Zennerix.FourDirAxis.NegativeX:
                                gameObject.transform.localPosition = start;
                                gameObject.transform.localPosition += edgerPovitOffset[3];
                                gameObject.transform.localPosition += edgeExtureDir[3] * (scale - 1f);
                                gameObject.transform.localPosition += edgerCenterDir[3] * (wallline.length / 2f);
                                break;
                        }

                        gameObject.transform.position += new Vector3(0, Yoffset, 0);
                        // SetParent with worldPositionStays false keeps the local values just set,
                        // so they end up relative to selectionFrame.
                        gameObject.transform.SetParent(selectionFrame.transform, false);
                        gameObject.transform.localRotation = Quaternion.Euler(0, Zennerix.DirToolKit.FourDirAxistoEulerY(dir), 0);
                        // Depth is the wall length plus the extra scale beyond 1; for length 4 and
                        // scale 1.2 it is 4.2.
                        gameObject.transform.localScale = new Vector3(scale, YScale, wallline.length + (scale - 1f));
                        gameObject.transform.SetParent(selectionFrame.transform, false);
                        break;

                    // An exterior corner sits half a scaled cell diagonally from start and faces
                    // the direction that FourDirOffect(dir, false) returns.
                    case WallState.exteriorCorner:
                        gameObject = Module<MapModule>.Instance.BuildingSubModule.WallPool.Spawn("WallFrameOutCorner");
                        dir = Zennerix.DirToolKit.FourDirOffect(wallline.dir, false);

                        switch (wallline.dir)
                        {
                            case Zennerix.FourDirAxis.PositiveZ:
                                gameObject.transform.localPosition = start + new Vector3(0.5f, 0f, 0.5f) * scale;
                                break;
                            case Zennerix.FourDirAxis.PositiveX:
                                gameObject.transform.localPosition = start + new Vector3(0.5f, 0f, -0.5f) * scale;
                                break;
                            case Zennerix.FourDirAxis.NegativeZ:
                                gameObject.transform.localPosition = start + new Vector3(-0.5f, 0f, -0.5f) * scale;
                                break;
                            case Zennerix.FourDirAxis.NegativeX:
                                gameObject.transform.localPosition = start + new Vector3(-0.5f, 0f, 0.5f) * scale;
                                break;
                        }

                        gameObject.transform.position += new Vector3(0, Yoffset, 0);
                        gameObject.transform.SetParent(selectionFrame.transform, false);
                        gameObject.transform.localRotation = Quaternion.Euler(0, Zennerix.DirToolKit.FourDirAxistoEulerY(Zennerix.DirToolKit.FourDirOffect(wallline.dir, false)), 0);
                        gameObject.transform.localScale = new Vector3(scale, YScale, scale);

                        break;
                    // An interior corner first moves one whole cell along the wall, then half a
                    // scaled cell diagonally. For PositiveZ at scale 1 from (0,0,0) this gives
                    // (1,0,0) + (-0.5,0,0.5) = (0.5,0,0.5).
                    case WallState.interiorCorner:
                        gameObject = Module<MapModule>.Instance.BuildingSubModule.WallPool.Spawn("WallFrameInCorner");
                        dir = Zennerix.DirToolKit.FourDirOffect(wallline.dir, false);

                        switch (wallline.dir)
                        {
                            case Zennerix.FourDirAxis.PositiveZ:
                                gameObject.transform.localPosition = start + edgeInteriorCornerAddedList[0] + edgeInteriorCornerList[0] * scale;
                                break;
                            case Zennerix.FourDirAxis.PositiveX:
                                gameObject.transform.localPosition = start + edgeInteriorCornerAddedList[1] + edgeInteriorCornerList[1] * scale;
                                break;
                            case Zennerix.FourDirAxis.NegativeZ:
                                gameObject.transform.localPosition = start + edgeInteriorCornerAddedList[2] + edgeInteriorCornerList[2] * scale;
                                break;
                            case Zennerix.FourDirAxis.NegativeX:
                                gameObject.transform.localPosition = start + edgeInteriorCornerAddedList[3] + edgeInteriorCornerList[3] * scale;
                                break;
                        }
                        gameObject.transform.position += new Vector3(0, Yoffset, 0);

                        gameObject.transform.SetParent(selectionFrame.transform, false);
                        gameObject.transform.localRotation = Quaternion.Euler(0, Zennerix.DirToolKit.FourDirAxistoEulerY(Zennerix.DirToolKit.FourDirOffect(wallline.dir, false)), 0);
                        gameObject.transform.localScale = new Vector3(scale, YScale, scale);

                        break;
                }

                if (gameObject)
                {
                    // Each piece's floor index lets AreaSelectionFrame hide pieces above the floor
                    // being viewed; Dictionary.Add throws if the same object is already a key.
                    selectionFrame.floorDict.Add(gameObject, floor);
                }
            }

            // The new frame starts visible only if this area is the map's current selection
            // target.
            selectionFrame.gameObject.SetActive(Module<MapModule>.Instance.MapSelecterSubModule.selectTarget == this);
        }

        public override string ToString()
        {
            return GetName();
        }
    }
}
