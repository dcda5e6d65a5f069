/*
 * Finds where a grid of per-tile placement conditions fits on one floor of the map. PlaceFinder
 * turns MapModule blocks into a TileInfo grid and builds condition grids from templates. It tests
 * them at offsets either in a row-major scan or in square rings around a randomly jittered start,
 * passing each tile pair to an IPlaceFinderFilter. The PointSearch iterators and the struct
 * enumerables produce the same ring order, the structs without an iterator object. Place holds a
 * found location, and the FindPlaceConfig subclasses fill it from map-state templates or from an
 * existing facility.
 */
#define enablelog
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Mathematics;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using CydaLin;
using PlaceFinderTools;
using ProjectSchoolNs.UtilitiesNs;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs.MapNs;
namespace PlaceFinderTools
{
    public static class PlaceFinder
    {
        /// <summary>
        /// Returns the first offset at which every condition cell passes the filter on the map cell
        /// under it, or (-1,-1) if none does. Dimension 0 is the outer loop and dimension 1 the
        /// inner one.
        /// </summary>
        public static Vector2Int FindPlace(TileInfo[,] mapdata,TileCondition[,] conditiondata, IPlaceFinderFilter criterion = null)
        {
            // A null criterion is replaced by DefaultFloorConditionFilter; FindRandomPlace does
            // the same.
            if(criterion==null)
                criterion=new DefaultFloorConditionFilter();
            // These are the last offsets that keep the grid inside the map. A 10x8 map with a 3x2
            // condition tries h 0..7 and w 0..6. A condition larger than the map makes them
            // negative, so no offset is tried and (-1,-1) is returned.
            int maxHeight = mapdata.GetLength(0) - conditiondata.GetLength(0);
            int maxWidth = mapdata.GetLength(1) - conditiondata.GetLength(1);
            for (int h = 0; h <= maxHeight; h++)
            {
                for (int w = 0; w <= maxWidth; w++)
                {
                    if (isMeetCondition(mapdata, conditiondata, new Vector2Int(h,  w), criterion))
                    {
                        return new Vector2Int(h,  w);
                    }
                }
            }
            return new Vector2Int(-1, -1);
        }

        #region 搜索某个点附近满足条件的区域
        public static Vector2Int FindRandomPlace(TileInfo[,] mapdata, TileCondition[,] conditiondata, Vector2Int startPoint, float deltaSigma = 5f, int maxSearchRadius = 10, IPlaceFinderFilter criterion = null)
        {
            if (criterion == null)
                criterion = new DefaultFloorConditionFilter();
            // The start is shifted by a rounded 2D Gaussian sample with spread deltaSigma, so
            // repeated calls can return different places. Candidates are then tried ring by ring
            // out to maxSearchRadius. Those that push the grid off the map fail the bounds check
            // in isMeetCondition. The result is the grid's [0,0] corner, not its centre.
            foreach (var p in PointSearch(startPoint + Vector2Int.RoundToInt(Kit.GenGaussianDistribution2D(deltaSigma)), maxSearchRadius))
            {
                if (isMeetCondition(mapdata, conditiondata, p , criterion))
                {
                    return p;
                }
            }
            return new Vector2Int(-1,  -1);
        }
        /// <summary>
        /// 找角色附近随机位置，约束为符合层数
        /// </summary>
        public static Vector3 FindCharacterNearPlace(TileCondition[,] conditiondata, Vector3Int characterGridPosition, float deltaSigma = 5f, int maxSearchRadius = 10, IPlaceFinderFilter criterion = null )
        {
            // The character's grid y selects the floor, and its x and z become the 2D start,
            // matching GetFloorMapdata's [x, z] indexing.
            var length = conditiondata.GetLength(0);
            var width = conditiondata.GetLength(1);
            int floor = characterGridPosition.y;
            Vector2Int startPoint = new Vector2Int(characterGridPosition.x, characterGridPosition.z);
            Vector2Int result= FindRandomPlace(GetFloorMapdata(floor), conditiondata, startPoint, deltaSigma, maxSearchRadius, criterion);
            // A found corner is moved to the grid centre using integer halves. A 3x4 condition
            // found at (5,7) on floor 2 gives (6, 2, 9). Failure gives (-1,-1,-1).
            if(result.x>=0&&result.y>=0)
                return new Vector3(result.x + length / 2, floor, result.y + width / 2);
            else
                return new Vector3(-1, -1, -1);

        }
        #endregion

        #region 检查是否满足传入的放置条件
        /// <summary>
        /// offset is the map index under condition cell [0,0]. Any offset that puts a cell outside
        /// the map is rejected first; for example, length 3 at offset.x 8 on a 10-row map ends at
        /// 11 &gt; 10. Otherwise the method stops at the first cell the filter rejects. An empty
        /// condition grid passes at any in-range offset.
        /// </summary>
        static bool isMeetCondition(TileInfo[,] mapdata, TileCondition[,] conditiondata, Vector2Int offset, IPlaceFinderFilter criterion)
        {
            int length = conditiondata.GetLength(0);
            int width = conditiondata.GetLength(1);
            // 如果超出mapdata的范围，则失败
            if (length+offset.x > mapdata.GetLength(0) || width+offset.y > mapdata.GetLength(1) || offset.x<0 || offset.y<0) return false;
            for (int h = 0; h < length; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    if (!criterion.isMeetCondition(mapdata[h + offset.x, w + offset.y], conditiondata[h, w]))
                        return false;
                }
            }
            return true;
        }
        #endregion

        #region 一些简单条件模版
        /// <summary>
        /// Builds a length x width grid. Every cell needs the given floor type and allows any
        /// windows. Walls between cells of the grid are forbidden, while the grid's outer sides are
        /// left free. A zero size gives an empty grid, which FindPlace accepts at (0,0).
        /// </summary>
        public static TileCondition[,] ConditionRectangularIndoor(int length, int width, FloorType floorType= FloorType.indoor)
        {
            TileCondition[,] conditions = new TileCondition[length,  width];
            for (int h = 0; h < length; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    TileCondition tc = new TileCondition();
                    tc.floorType = floorType;
                    tc.windowCondition = new DirectionCondition(-1, -1, -1, -1);
                    // Argument order is north, east, south, west. North is free on the last
                    // column, east on the last row, south on the first column and west on the
                    // first row, so north faces higher w and east faces higher h. In a 2x3 grid,
                    // cell (0,0) forbids north and east walls and ignores south and west, while
                    // cell (0,1) forbids north, east and south.
                    tc.wallCondition = new DirectionCondition( (w == width - 1)?-1:0, ( h == length - 1)?-1:0, (w == 0)?-1:0, (h == 0)? -1:0);
                    conditions[h,  w] = tc;
                }
            }
            return conditions;
        }
        /// <summary>
        /// 凹角条件
        /// </summary>
        public static TileCondition[,] ConditionConcaveCorner(int corridorlength, int corridorwidth, FloorType floorType = FloorType.indoor)
        {
            // Builds a square of side corridorlength + corridorwidth describing an L-shaped
            // corridor. Cells with both indices at least corridorwidth are left unconstrained.
            // Every other cell needs the floor type and no walls, apart from the edge rules below.
            int p = corridorlength + corridorwidth;
            TileCondition[,] conditions=new TileCondition[p, p];
            for (int h = 0; h < p; h++)
            {
                for (int w = 0; w < p; w++)
                {
                    TileCondition tc = new TileCondition();
                    tc.floorType = floorType;
                    tc.windowCondition = new DirectionCondition(-1, -1, -1, -1);
                    tc.wallCondition = new DirectionCondition(0, 0, 0, 0);
                    // Row corridorwidth-1 must have east walls along columns >= corridorwidth, and
                    // column corridorwidth-1 must have north walls along rows >= corridorwidth;
                    // these are the two inner edges of the L. The first row frees west and the
                    // first column frees south. With length 3 and width 2 the grid is 5x5: row 1
                    // columns 2..4 need east walls, column 1 rows 2..4 need north walls, and the
                    // block from 2..4 by 2..4 is free.
                    if (h== corridorwidth-1&&w>=corridorwidth)
                        tc.wallCondition.eastCondition = 1;
                    if (w== corridorwidth-1&&h>=corridorwidth)
                        tc.wallCondition.northCondition = 1;
                    if (h == 0)
                        tc.wallCondition.westCondition = -1;
                    if (w == 0)
                        tc.wallCondition.southCondition = -1;
                    // This runs last and replaces the wall condition with a new all -1 one, so the
                    // free quadrant ignores the edits above. The wall-required row and column sit
                    // at index corridorwidth-1 and are never overwritten. With corridorwidth 0
                    // every cell lands here, so the grid accepts anything.
                    if (h >= corridorwidth && w >= corridorwidth)
                    {
                        tc.floorType = FloorType.none;
                        tc.wallCondition=new DirectionCondition(-1, -1, -1, -1);
                    }
                    conditions[h, w] = tc;
                }
            }
            return conditions;
        }
        #endregion

        #region 直接寻找地图#常用确保放置#
        /// <summary>
        /// 在地图里找矩形区域（indoor）
        /// </summary>
        public static Vector2Int FindRectangularIndoor(int length, int width, int floor)
        {
            // Scans the whole floor from the [0,0] corner for an indoor rectangle with no internal
            // walls. Returns its corner as (x, z), or (-1,-1).
            TileCondition[,] conditions = ConditionRectangularIndoor(length, width, FloorType.indoor);
            return FindPlace(GetFloorMapdata(floor), conditions);
        }
        /// <summary>
        /// Uses the same condition, searched near startPoint with the default radius of 10; the
        /// Gaussian jitter makes the result random.
        /// </summary>
        public static Vector2Int FindRandomRectangularIndoor(Vector2Int startPoint, int length, int width, int floor, float deltaSigma = 5f)
        {
            TileCondition[,] conditions = ConditionRectangularIndoor(length, width, FloorType.indoor);
            return FindRandomPlace(GetFloorMapdata(floor), conditions, startPoint, deltaSigma);
        }
        #endregion

        #region 地图获取
        /// <summary>
        /// 获取整个地块地图数据
        /// </summary>
        public static TileInfo[,] GetFloorMapdata(int floor)
        {
            // Builds a fresh TileInfo for every block of the floor, indexed [x, z]. Each search
            // therefore costs one GetBlock call and one allocation per map cell.
            int sizeX = Module<MapModule>.Instance.MapSize.x;
            int sizeZ = Module<MapModule>.Instance.MapSize.z;
            TileInfo[,] tileInfos = new TileInfo[sizeX, sizeZ];
            for (int p = 0; p < sizeX; p++)
            {
                for (int l = 0; l < sizeZ; l++)
                {
                    tileInfos[p, l] = GetMapState( p, floor, l);
                }
            }
            return tileInfos;
        }
        /// <summary>
        /// 从现有地图转换TileInfo
        /// </summary>
        public static TileInfo GetMapState(int x, int floor, int z)
        {
            //低0位为地板情况，从低到高2~5为墙体，6~9为窗户
            int mapState=Module<MapModule>.Instance.GetBlock(x, floor, z).State;
            // Bit 0 set means indoor and clear means outdoor, so map tiles are never
            // FloorType.none. The nested initializers assign directionValue on the DirectionSets
            // the TileInfo constructor created. A value outside 0~15 would be refused with a
            // warning, leaving that set at 0.
            return new TileInfo
            {
                floorType=mapState.GetBit(0)? FloorType.indoor:FloorType.outdoor,
                wall={directionValue=mapState.GetBitRange(2,6)},
                window={directionValue=mapState.GetBitRange(6,10) }
            };
        }
        #endregion

        #region 周围搜索
        /// <summary>
        /// Yields start, then for each r from 1 to searchRadius the 8r points of the square ring at
        /// Chebyshev distance r, so nearer rings always come first; the total is 1 + 4R(R+1)
        /// points. Each step i gives one point per side, and each side covers 2r points, so every
        /// corner appears once. With radius 1 the order is: start, (1,1), (1,-1), (-1,-1), (-1,1),
        /// (1,0), (0,-1), (-1,0), (0,1). A radius of 0 or less yields only start.
        /// </summary>
        public static IEnumerable<Vector2Int> PointSearch(Vector2Int start, int searchRadius)
        {

            yield return start;//先返回自己的位置
            for (int r = 1; r <= searchRadius; ++r)
                for (int i = 0; i <  2 * r; ++i)
                {
                    yield return start + new Vector2Int(r, r - i);
                    yield return start + new Vector2Int(r - i, -r);
                    yield return start + new Vector2Int(-r, -r + i);
                    yield return start + new Vector2Int(-r + i, r);
                }
        }
        /// <summary>
        /// Same ring order on the x-z plane. y stays at start.y, so the search never changes floor.
        /// </summary>
        public static IEnumerable<Vector3Int> PointSearch(Vector3Int start, int searchRadius)
        {

            yield return start;//先返回自己的位置
            for (int r = 1; r <= searchRadius; ++r)
                for (int i = 0; i <  2 * r; ++i)
                {
                    yield return start + new Vector3Int(r, 0, r - i);
                    yield return start + new Vector3Int(r - i, 0, -r);
                    yield return start + new Vector3Int(-r, 0, -r + i);
                    yield return start + new Vector3Int(-r + i, 0, r);
                }
        }
        /// <summary>
        /// These overloads return struct enumerables whose public GetEnumerator returns a struct,
        /// so foreach over them needs no iterator object. Used through the IEnumerable interface,
        /// the enumerator is boxed instead.
        /// </summary>
        public static PointSearchV3Enumerable PointSearchNoGC(Vector3Int start, int searchRadius)
        {
            return new PointSearchV3Enumerable(start, searchRadius);
        }
        public static PointSearchI3Enumerable PointSearchNoGC(int3 start, int searchRadius)
        {
            return new PointSearchI3Enumerable(start, searchRadius);
        }
        public static PointSearchV2Enumerable PointSearchNoGC(Vector2Int start, int searchRadius)
        {
            return new PointSearchV2Enumerable(start, searchRadius);
        }

        #endregion
    }
    [System.Serializable]
    public struct PointSearchV3Enumerable : System.Collections.Generic.IEnumerable<Vector3Int>
    {
        Vector3Int start;
        int searchRadius;
        public PointSearchV3Enumerable(Vector3Int start, int searchRadius)
        {
            this.start = start;
            this.searchRadius = searchRadius;
        }
        /// <summary>
        /// Walks the same sequence as PointSearch(Vector3Int) using counters. r is the ring: -1
        /// before the first MoveNext, 0 while Current is start. i is the step along each side, and
        /// n selects one of the four sides.
        /// </summary>
        [System.Serializable]
        public struct PointSearchV3Enumerator : System.Collections.Generic.IEnumerator<Vector3Int>
        {
            Vector3Int start;
            /// <summary>
            /// A default-constructed enumerator has IsValid false and yields nothing; only the
            /// constructor sets it true.
            /// </summary>
            public bool IsValid;
            public PointSearchV3Enumerator(Vector3Int start, int searchRadius)
            {
                IsValid = true;
                this.start = start;
                this.searchRadius = searchRadius;
                r = -1;
                i = 0;
                n = 0;
            }
            int r;
            int i;
            int n;
            int searchRadius;
            /// <summary>
            /// The first call moves r from -1 to 0 so Current is start. The second moves r to 1
            /// with i and n at 0. After that, n counts 0..3, then i advances, then r, ending once r
            /// passes searchRadius. Radius 0 yields only start. Unlike the iterator, a negative
            /// radius yields nothing, not even start.
            /// </summary>
            public bool MoveNext()
            {
                if (!IsValid) return false;
                if (r <= 0)
                {
                    r++;
                    if (r > searchRadius) return false;
                    else return true;
                }

                n++;
                if (n < 4) return true;
                n = 0;
                i++;
                if (i < 2 * r) return true;
                i = 0;
                r++;
                if (r > searchRadius) return false;
                return true;
            }
            /// <summary>
            /// Puts the counters back before the first point; IsValid is left unchanged.
            /// </summary>
            public void Reset()
            {
                r = -1;
                i = 0;
                n = 0;
            }

            public Vector3Int Current
            {
                get
                {
                    // r == 0 gives start. Otherwise n picks the side, using the same formulas as
                    // the iterator; for example, r=1, i=1, n=2 gives start + (-1,0,0).
                    if (r == 0) return start;
                    switch (n)
                    {
                        case 0:
                            return start + new Vector3Int(r, 0, r - i);
                        case 1:
                            return start + new Vector3Int(r - i, 0, -r);
                        case 2:
                            return start + new Vector3Int(-r, 0, -r + i);
                        case 3:
                            return start + new Vector3Int(-r + i, 0, r);
                        // Reached only if n is outside 0..3, which MoveNext never produces.
                        default:
                            return Vector3Int.zero;
                    }
                }
            }
            object System.Collections.IEnumerator.Current => Current;

            public void Dispose()
            {

            }
        }
        /// <summary>
        /// foreach binds to this struct-returning method. The two interface versions return the
        /// same enumerator boxed.
        /// </summary>
        public PointSearchV3Enumerator GetEnumerator()
        {
            return new PointSearchV3Enumerator(start, searchRadius);
        }
        System.Collections.Generic.IEnumerator<Vector3Int> System.Collections.Generic.IEnumerable<Vector3Int>.GetEnumerator()
        {
            return GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

    [System.Serializable]
    public struct PointSearchI3Enumerable : System.Collections.Generic.IEnumerable<int3>
    {
        int3 start;
        int searchRadius;
        public PointSearchI3Enumerable(int3 start, int searchRadius)
        {
            this.start = start;
            this.searchRadius = searchRadius;
        }
        /// <summary>
        /// Same state machine as PointSearchV3Enumerator, over int3. Each case builds the
        /// components directly instead of adding an offset vector.
        /// </summary>
        [System.Serializable]
        public struct PointSearchI3Enumerator : System.Collections.Generic.IEnumerator<int3>
        {
            int3 start;
            public bool IsValid;
            public PointSearchI3Enumerator(int3 start, int searchRadius)
            {
                IsValid = true;
                this.start = start;
                this.searchRadius = searchRadius;
                r = -1;
                i = 0;
                n = 0;
            }
            int r;
            int i;
            int n;
            int searchRadius;
            public bool MoveNext()
            {
                if (!IsValid) return false;
                if (r <= 0)
                {
                    r++;
                    if (r > searchRadius) return false;
                    else return true;
                }

                n++;
                if (n < 4) return true;
                n = 0;
                i++;
                if (i < 2 * r) return true;
                i = 0;
                r++;
                if (r > searchRadius) return false;
                return true;
            }
            public void Reset()
            {
                r = -1;
                i = 0;
                n = 0;
            }

            public int3 Current
            {
                get
                {
                    if (r == 0) return start;
                    switch (n)
                    {
                        case 0:
                            return new int3(start.x + r, start.y, start.z + (r - i));
                        case 1:
                            return new int3(start.x + (r - i), start.y, start.z + -r);
                        case 2:
                            return new int3(start.x + -r, start.y, start.z + (-r + i));
                        case 3:
                            return new int3(start.x + (-r + i), start.y, start.z + r);
                        default:
                            return int3.zero;
                    }
                }
            }
            object System.Collections.IEnumerator.Current => Current;

            public void Dispose()
            {

            }
        }
        public PointSearchI3Enumerator GetEnumerator()
        {
            return new PointSearchI3Enumerator(start, searchRadius);
        }
        System.Collections.Generic.IEnumerator<int3> System.Collections.Generic.IEnumerable<int3>.GetEnumerator()
        {
            return GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
    [System.Serializable]
    public struct PointSearchV2Enumerable : System.Collections.Generic.IEnumerable<Vector2Int>
    {
        Vector2Int start;
        int searchRadius;
        public PointSearchV2Enumerable(Vector2Int start, int searchRadius)
        {
            this.start = start;
            this.searchRadius = searchRadius;
        }
        /// <summary>
        /// Same state machine over Vector2Int, yielding the order of PointSearch(Vector2Int).
        /// </summary>
        [System.Serializable]
        public struct PointSearchV2Enumerator : System.Collections.Generic.IEnumerator<Vector2Int>
        {
            Vector2Int start;
            public bool IsValid;
            public PointSearchV2Enumerator(Vector2Int start, int searchRadius)
            {
                IsValid = true;
                this.start = start;
                this.searchRadius = searchRadius;
                r = -1;
                i = 0;
                n = 0;
            }
            int r;
            int i;
            int n;
            int searchRadius;
            public bool MoveNext()
            {
                if (!IsValid) return false;
                if (r <= 0)
                {
                    r++;
                    if (r > searchRadius) return false;
                    else return true;
                }

                n++;
                if (n < 4) return true;
                n = 0;
                i++;
                if (i < 2 * r) return true;
                i = 0;
                r++;
                if (r > searchRadius) return false;
                return true;
            }
            public void Reset()
            {
                r = -1;
                i = 0;
                n = 0;
            }

            public Vector2Int Current
            {
                get
                {
                    if (r == 0) return start;
                    switch (n)
                    {
                        case 0:
                            return start + new Vector2Int(r, r - i);
                        case 1:
                            return start + new Vector2Int(r - i, -r);
                        case 2:
                            return start + new Vector2Int(-r, -r + i);
                        case 3:
                            return start + new Vector2Int(-r + i, r);
                        default:
                            return Vector2Int.zero;
                    }
                }
            }
            object System.Collections.IEnumerator.Current => Current;

            public void Dispose()
            {

            }
        }
        public PointSearchV2Enumerator GetEnumerator()
        {
            return new PointSearchV2Enumerator(start, searchRadius);
        }
        System.Collections.Generic.IEnumerator<Vector2Int> System.Collections.Generic.IEnumerable<Vector2Int>.GetEnumerator()
        {
            return GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }

    /// <summary>
    /// Result of a place search: grid bounds and facing, plus furniture slots, occupied cells and
    /// the search point when a finder fills them.
    /// </summary>
    [NoSerializeFlag]
    public class Place
    {
        public FourDirAxis dir;
        /// <summary>
        /// 家具存放区域
        /// </summary>
        public BoundsInt bounds;

        /// <summary>
        /// Interactive slots grouped by slot type. CreatePlaceByFacility sets them;
        /// FindPlaceByMapData leaves them null.
        /// </summary>
        public Dictionary<InteractiveSlotSelectorV2, InteractiveSlot[]> furnitures;
        /// <summary>
        /// 占用区域
        /// </summary>
        public List<Vector3Int> occupys;
        /// <summary>
        /// The search point a FindPlaceByMapData result was found at; bounds is positioned relative
        /// to it.
        /// </summary>
        public Vector3Int povit;
        /// <summary>
        /// 世界行坐标的偏移量，若unspawn则不为Vector3.zero
        /// </summary>
        public Vector3 PlaceOffset;

        /// <summary>
        /// Uses the x/z centre of bounds at its lowest y, converted from grid to world space. The
        /// centre is position plus half the size, e.g. 1.5 for a size-3 bounds at 0.
        /// </summary>
        public Vector3 GetWorldGroundCenter()
        {
            return TiledMapTransfrom.GridPosToworldPos(new Vector3(bounds.center.x, bounds.yMin, bounds.center.z));
        }
        /// <summary>
        /// Turns dir into Euler angles and builds a rotation matrix. Applying the map's
        /// localToWorld to it means the returned yaw includes the map's own rotation.
        /// </summary>
        public float GetWorldRotateY()
        {
            var rotation = DirToolKit.FourDirAxis2Euler(dir);
            var mat = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(rotation), Vector3.one);
            return (TiledMapTransfrom.localToWorld * mat).rotation.eulerAngles.y;
        }
    }

    /// <summary>
    /// 寻找地方的配置
    /// </summary>
    [OdinSerializeFlag]
    public abstract class FindPlaceConfig
    {
        /// <summary>
        /// FindPlaceByMapData reads this to decide whether to pass requireGroundCheckerList to the
        /// map-state check.
        /// </summary>
        [Tooltip("需要子类自己实现功能")]
        public bool requireGround;

        /// <summary>
        /// FindPlaceByMapData and FindPlaceByFacility return null when nothing fits.
        /// </summary>
        public abstract Place Find(Vector3Int StartPos);
    }
    /// <summary>
    /// 依据地图地块数据寻找地方
    /// </summary>
    [OdinSerializeFlag]
    public class FindPlaceByMapData : FindPlaceConfig, ISerializationCallbackReceiver
    {

        //地块数据
        public ProjectSchoolNs.WorldNs.MapNs.MapStateTempleteV2 sliceV2;
        /// <summary>
        /// Largest ring radius searched around the start position.
        /// </summary>
        public int range;
        bool tempMatch;
        public bool avoidOverlap;
        public bool canHappenInWonder;

        /// <summary>
        /// Shared by all instances and passed only when requireGround is set. It holds four
        /// checkers, the last a CheckMapStateData with requireGround true.
        /// </summary>
        static List<I_MapStateCheckable> requireGroundCheckerList = new List<I_MapStateCheckable>() { CheckPointInMap.Instance, new CheckFacilityData(), CheckFurnitureData.Instance, new CheckMapStateData(false) { requireGround = true } };

        /// <summary>
        /// Tries each point in ring order out to range, and at each point the four sliceV2
        /// orientations in index order 0..3. The first orientation passing every check wins, so
        /// nearer points beat farther ones, and lower indices beat higher ones at the same point.
        /// </summary>
        public override Place Find(Vector3Int pos)
        {
            foreach (var p in PlaceFinder.PointSearchNoGC(pos, range))
            {
                for (int angele = 0; angele < 4; angele++)
                {
                    var dir = Zennerix.DirToolKit.fourDirIndex[angele];
                    var bounds = sliceV2.DataList[angele].GetBound();
                    // Places this orientation's bounds so its own offset point lands on p. For
                    // example, offset (1,0,2) at p (10,0,10) puts the bounds corner at (9,0,8).
                    bounds.position = p - sliceV2.DataList[angele].GetOffset;
                    if (avoidOverlap)
                    {

                        // An overlap with an event circle skips only this orientation; the other
                        // orientations and points are still tried.
                        if (Module<ProjectSchoolNs.EventCircleNs.EventCircleModule>.Instance.CheckECOverlap(bounds))
                        {
                            continue;
                        }
                    }
                    if (sliceV2.CheckStateFromMapData(p, dir, null,
                        requireGround ? requireGroundCheckerList : null, null))
                    {
                        // When wonders are excluded, a point is skipped if its area is a Room
                        // whose facility's organization isWonder. The area is looked up at p only,
                        // and only after the map-state check has passed.
                        if (!canHappenInWonder)
                        {
                            var state = Module<MapModule>.Instance.GetArea(p);
                            if (state is Zennerix.Map.Room room && room.facility?.organization?.isWonder == true)
                            {

                                continue;
                            }
                        }
                        // dir comes from FourDirFromIndex3 of the same index. occupys starts empty
                        // and furnitures stays null.
                        return new Place() { bounds = bounds, dir = DirToolKit.FourDirFromIndex3(angele),occupys=new List<Vector3Int>(),povit=p};
                    }
                }
            }
            return null;
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
    }
    public class FindPlaceByCharacter : FindPlaceConfig
    {
        Place TempletePlace;
        CharacterCondition condition;
        /// <summary>
        /// Ignores StartPos and the fields above, and returns a new Place with default bounds and
        /// direction and null collections.
        /// </summary>
        public override Place Find(Vector3Int StartPos)
        {
            return new Place();
        }
    }

    public class FindPlaceByFacility : FindPlaceConfig
    {
        public FacilityTypeSelector type;
        public override Place Find(Vector3Int StartPos)
        {
            // Takes the first map facility whose facilityType equals type, in the order the
            // dictionary's Values enumerate. If none matches, null is returned.
            var facility = Module<MapModule>.Instance.FacilitySubModule.MapFacilities.Values.FirstOrDefault(mf => mf.Facility.facilityType == type);
            if (facility == null) return null;
            return CreatePlaceByFacility(facility);
        }
        /// <summary>
        /// Copies the room's bound and its occupied cells into a new list. It gathers every
        /// interactive slot of every furniture instance in the room, grouped by Type cast to
        /// InteractiveSlotSelectorV2. dir is left at its default.
        /// </summary>
        public static Place CreatePlaceByFacility(ProjectSchoolNs.WorldNs.MapFacility facility)
        {
            var temp = new Place();
            temp.bounds = facility.Room.bound;
            temp.occupys = new List<Vector3Int>(facility.Room.Occupy);
            // Grouping happens in a pooled dictionary of lists inside this using scope. The arrays
            // are built before the scope ends, so the returned Place holds no reference to the
            // pooled dictionary or its lists.
            using (FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<Dictionary<InteractiveSlotSelectorV2, List<InteractiveSlot>>>(out var temp_fs))
            {
                foreach (var fi in facility.Room.FurnitureInstances)
                {
                    foreach (var temp_f in fi.interactiveSlot)
                    {
                        // The first slot of a type creates its list; later slots of that type
                        // append in furniture order.
                        if (!temp_fs.TryGetValue((InteractiveSlotSelectorV2)temp_f.Type, out var temp_slots))
                        {
                            temp_slots = new List<InteractiveSlot>();
                            temp_fs.Add((InteractiveSlotSelectorV2)temp_f.Type, temp_slots);
                        }
                        temp_slots.Add(temp_f);
                    }
                }
                temp.furnitures = new Dictionary<InteractiveSlotSelectorV2, InteractiveSlot[]>();
                foreach (var pair in temp_fs)
                {
                    temp.furnitures.Add(pair.Key, pair.Value.ToArray());
                }
            }

            return temp;
        }
    }
}
