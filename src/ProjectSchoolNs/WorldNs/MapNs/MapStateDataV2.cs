/*
 * Describes multi-cell placement footprints and checks them against the map. MapStatePointDataV2
 * maps local cell positions to requirement blocks and also keeps an offset and the position of its
 * most complex block, which ProcessData must find before copies are made. MapStateTempleteV2
 * lazily builds four rotated copies of its footprint. For a chosen direction it translates each
 * local cell into a world grid cell and runs a list of checkers on it, testing the most complex
 * cell first. Reason flags left in the shared check data are then turned into translated messages.
 */
using System.Collections.Generic;
using Zennerix;
using UnityEngine;
using System;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.WorldNs.GroundNs;

namespace ProjectSchoolNs.WorldNs.MapNs
{
    /// <summary>
    /// A footprint of local cells. The world cell for a key is grid position minus offset plus key,
    /// as the template's checks compute it.
    /// </summary>
    [Serializable]
    public sealed class MapStatePointDataV2 : IMapStateDataV2
    {
        public MapStateBlockDict data;
        public Vector3Int offset;
        /// <summary>
        /// Key of the block with the highest GetComplexity, set by ProcessData; complicatedData
        /// gives default if that key is missing.
        /// </summary>
        public Vector3Int complicatedPos;

        public MapStateBlockV2 complicatedData
        {
            get
            {
                return data.TryGetValue(complicatedPos, out var result) ? result : default;
            }
        }

        public Vector3Int GetOffset => offset;

        /// <summary>
        /// Starts with a single default block at the origin.
        /// </summary>
        public MapStatePointDataV2()
        {
            data = new();
            offset = Vector3Int.zero;
            GenData();
        }

        /// <summary>
        /// GenData treats a zero size as one, so this still creates a block at (0,0,0). CopyData
        /// and RotateData swap in a new dictionary right after to drop it.
        /// </summary>
        public MapStatePointDataV2(Vector3Int size, Vector3Int offset)
        {
            data = new();
            this.offset = offset;
            GenData(size);
        }

        /// <summary>
        /// Adds a default block for every cell of the size box, starting at the origin. For
        /// example, (2,1,3) gives 6 blocks at x 0..1, y 0, z 0..2.
        /// </summary>
        public void GenData(Vector3Int size = default)
        {
            if (size == default)
            {
                size = Vector3Int.one;
            }

            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    for (int h = 0; h < size.z; h++)
                    {
                        data.Add(new Vector3Int(i, j, h), MapStateBlockV2.SetDefualt(default));
                    }
                }
            }
        }

        public int GetCount => data.Count;

        /// <summary>
        /// Takes the min and max over all keys shifted by offset. Max is the largest occupied cell
        /// itself, so a single cell yields zero size. Empty data returns a default bound.
        /// </summary>
        public BoundsInt GetBound()
        {
            bool fisrt = false;
            BoundsInt result = new();
            foreach (var i in data)
            {
                if (fisrt)
                {
                    result.max = Vector3Int.Max(result.max, i.Key + offset);
                    result.min = Vector3Int.Min(result.min, i.Key + offset);

                }
                else
                {
                    fisrt = true;
                    result.max = i.Key + offset;
                    result.min = i.Key + offset;
                }
            }

            return result;
        }

        /// <summary>
        /// Visits entries until func returns true; with a null func the loop runs through without
        /// stopping.
        /// </summary>
        public void ForeachData(Func<Vector3Int, MapStateBlockV2, bool> func)
        {
            foreach (var kv in data)
            {
                if (func?.Invoke(kv.Key, kv.Value) ?? false)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Skips entries whose y equals ignoreFloor, so -1 skips only cells at y -1. Stops at the
        /// first entry for which func returns true.
        /// </summary>
        public void ForeachData<T>(T userData, Func<T, Vector3Int, MapStateBlockV2, bool> func, int ignoreFloor)
        {
            if (func == null)
            {
                return;
            }

            foreach (var kv in data)
            {
                if (ignoreFloor != kv.Key.y)
                {
                    if (func?.Invoke(userData, kv.Key, kv.Value) ?? true)
                    {
                        break;
                    }
                }
            }
        }

        public List<(Vector3Int, MapStateBlockV2)> GetData()
        {
            List<(Vector3Int, MapStateBlockV2)> result = new List<(Vector3Int, MapStateBlockV2)>();
            foreach (var kv in data)
            {
                result.Add((kv.Key, kv.Value));
            }

            return result;
        }

        /// <summary>
        /// Null removes the cell and a value adds or replaces it; a null for an absent cell changes
        /// nothing.
        /// </summary>
        public void SetData(Vector3Int pos, MapStateBlockV2? setData)
        {
            if (!data.ContainsKey(pos))
            {
                if (setData != null)
                {
                    data.Add(pos, setData.Value);
                }

                return;
            }

            if (setData != null)
            {
                data[pos] = setData.Value;
            }
            else
            {
                data.Remove(pos);
            }
        }

        public void ClearData()
        {
            data.Clear();
        }

        public (Vector3Int, MapStateBlockV2) getCpmplicatedData()
        {
            return (complicatedPos, complicatedData);
        }

        public void GetCpmplicatedData(out Vector3Int pos, out MapStateBlockV2 mapStateBlockV2)
        {
            pos = complicatedPos;
            mapStateBlockV2 = complicatedData;
        }

        /// <summary>
        /// Needs at least one block, because First throws on an empty sequence. Only a strictly
        /// higher score moves the choice, so ties keep the first block in enumeration order.
        /// </summary>
        public void ProcessData()
        {
            complicatedPos = data.First().Key;
            int value = MapStateBlockV2.GetComplexity(data[complicatedPos]);
            foreach (var kv in data)
            {
                int thisValue = MapStateBlockV2.GetComplexity(kv.Value);
                if (thisValue > value)
                {
                    complicatedPos = kv.Key;
                    value = MapStateBlockV2.GetComplexity(kv.Value);
                }
            }
        }

        /// <summary>
        /// Entries go into a fresh dictionary, so later edits to either dictionary stay separate.
        /// complicatedPos is copied as it stands, so ProcessData must come first for the copy to
        /// carry it.
        /// </summary>
        public IMapStateDataV2 CopyData()
        {
            var result = new MapStatePointDataV2(Vector3Int.zero, offset);
            result.data = new MapStateBlockDict();
            foreach (var i in data)
            {
                result.data.Add(i.Key, i.Value);
            }

            result.offset = offset;
            result.complicatedPos = complicatedPos;
            return result;
        }

        /// <summary>
        /// Rotates every key and complicatedPos with RotateVector3Int, then shifts them by the old
        /// offset; the new offset is the rotated old offset plus the old offset. Each block's
        /// stateData goes through BlockUtility.RotateState, and its other fields are kept.
        /// </summary>
        public void RotateData(FourDirAxis dir)
        {
            var copyData = new MapStatePointDataV2(Vector3Int.zero, offset);
            Vector3Int currentPos = complicatedPos.RotateVector3Int(dir) + offset;
            copyData.offset = offset.RotateVector3Int(dir) + offset;
            copyData.complicatedPos = currentPos;
            copyData.data = new MapStateBlockDict();
            foreach (var kv in data)
            {
                currentPos = kv.Key.RotateVector3Int(dir) + offset;
                copyData.data.Add(currentPos, kv.Value);

                var cahche = copyData.data[currentPos];
                cahche.stateData = BlockUtility.RotateState(dir, kv.Value.stateData);
                cahche.facilityNeededData = kv.Value.facilityNeededData;
                cahche.furnitureNeededData = kv.Value.furnitureNeededData;
                copyData.data[currentPos] = cahche;
            }

            complicatedPos = copyData.complicatedPos;
            offset = copyData.offset;
            data = copyData.data;
        }
    }

    /// <summary>
    /// 地图状态格数据
    /// </summary>
    [Serializable]
    public struct MapStateBlockV2
    {
        /// <summary>
        /// Pair of bit masks; GetComplexity counts the bits set in both x and y.
        /// </summary>
        public Vector2Int stateData;
        public FacilityTypeSelectorV2 facilityNeededData;
        public FurnitureNeededBlockV2 furnitureNeededData;
        public Zennerix.Map.Object.BuildingStyleSelecterV2 buildingNeededData;

        /// <summary>
        /// Marks facility, furniture and building as absent with ID -1, the value GetComplexity
        /// treats as no requirement.
        /// </summary>
        public static MapStateBlockV2 SetDefualt(MapStateBlockV2 block)
        {
            block.facilityNeededData.FacilityTypeID = -1;
            block.furnitureNeededData.furnitureType.FurnitureTypeID = -1;
            block.buildingNeededData.buildingId = -1;
            return block;
        }

        /// <summary>
        /// Score is the number of bits set in both stateData.x and y, plus 1 with a facility and
        /// plus 2 with furniture; building data is not counted. Example: x 1011b and y 0011b share
        /// 2 bits, and with furniture the score is 4.
        /// </summary>
        public static int GetComplexity(MapStateBlockV2 value)
        {
            int count = value.stateData.x & value.stateData.y;
            int complicatedValue = 0;
            for (int i = 0; i < 32; i++)
            {
                if ((count & (1 << i)) != 0)
                {
                    complicatedValue++;
                }
            }

            if (value.facilityNeededData.FacilityTypeID != -1)
            {
                complicatedValue += 1;
            }

            if (value.furnitureNeededData.furnitureType.FurnitureTypeID != -1)
            {
                complicatedValue += 2;
            }

            return complicatedValue;
        }
    }

    [Serializable]
    public class MapStateBlockDict : FrameworkNs.Serializtion.SVCNs.SerializedDictionary<Vector3Int, MapStateBlockV2>
    {
    }






    /// <summary>
    /// 地图状态范式
    /// </summary>
    [Serializable]
    public class MapStateTempleteV2
    {
        /// <summary>
        /// SerializeReference lets this interface-typed field store whichever implementation is
        /// assigned.
        /// </summary>
        [SerializeReference]
        public IMapStateDataV2 StateBoundData;
        /// <summary>
        /// Default checkers used when the caller passes none, run in this order; a point fails at
        /// the first checker that rejects it.
        /// </summary>
        private static List<I_MapStateCheckable> staticCheckerList = new List<I_MapStateCheckable>
        {
            CheckPointInMap.Instance,
            new CheckFacilityData(),
            CheckFurnitureData.Instance,
            new CheckMapStateData(false),
        };

        /// <summary>
        /// Pooled check state and parameter objects, reused across checks; each is taken for one
        /// call and returned in a finally block.
        /// </summary>
        private static ObjectPool<MapStateCheckData> complicatedDataPool = new(
            delegate { return new MapStateCheckData { reason = new(), }; }, null, null,
            null);

        private static ObjectPool<MethodParam> methodParamPool = new(
            delegate { return new MethodParam(); }, null, null,
            null);

        /// <summary>
        /// Drops the cached rotations. Call it after StateBoundData or its ProcessData result
        /// changes, or DataList keeps serving the old copies.
        /// </summary>
        public void RebuildData()
        {
            dataList = null;
        }

        private IMapStateDataV2[] dataList;
        private Func<MethodParam, Vector3Int, MapStateBlockV2, bool> checkPointIsValid;
        /// <summary>
        /// Built once: up is a plain copy, right is rotated once with PositiveX, left twice and
        /// down three times, each rotated from the previous copy. The array order up, right, left,
        /// down is indexed by FourDirToIndex3. Logs an error and returns null when StateBoundData
        /// is missing.
        /// </summary>
        public IMapStateDataV2[] DataList
        {
            get
            {
                if (StateBoundData == null)
                {
                    Debug.LogError("没有StateBoundData");
                    return null;
                }

                if (dataList == null)
                {
                    var up = StateBoundData.CopyData();
                    var right = StateBoundData.CopyData();
                    right.RotateData(FourDirAxis.PositiveX);
                    var left = right.CopyData();
                    left.RotateData(FourDirAxis.PositiveX);
                    var down = left.CopyData();
                    down.RotateData(FourDirAxis.PositiveX);


                    dataList = new[] { up, right, left, down };
                }

                return dataList;
            }
        }

        /// <summary>
        /// True only if every checker accepts. It stops at the first rejection, so later checkers
        /// never run for that point.
        /// </summary>
        private bool CheckCurrentPoint(MapStateCheckData data, List<I_MapStateCheckable> checkerList)
        {
            foreach (var checker in checkerList)
            {
                if (!checker.Check(data))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 检查当前的suit是否符合某个既定的adapt（格式），
        ///     此序列化存放了一坨固定的朝向的配置，用该脚本能够直接筛查任意四个朝向是否符合suit的格式
        /// 如果脚本是（1，1，1） =》（1，1，0）的样子，（既朝上和朝右都有方格）当前suit是（1,0,1）
        /// 那么你可以造出一个suit，这个suit是被逆时针旋转过90度的suit，这样对比就能通过了
        /// </summary>
        /// <param name="gridPosition">屋内的照片位置</param>
        public bool CheckStateFromMapData(Vector3Int gridPosition, FourDirAxis dir, HashSet<string> log,
            List<I_MapStateCheckable> checkerList = null, HashSet<Vector3Int> wrongPoints = null, int ignoreFloor = -1)
        {
            // A null checker list falls back to the default list. The log, which may be null,
            // receives the messages.
            checkerList ??= staticCheckerList;
            var complicatedDataScope = complicatedDataPool.TakeScope(out var complicatedData);
            complicatedData.reason.stringReason = log;
            try
            {
                int dirIndex = dir.FourDirToIndex3();
                if (dirIndex == -1)
                {
                    complicatedData.reason.stringReason?.Add(Framework.I18nMgr.GetText("输入朝向有误-1"));
                    return false;
                }

                // A null DataList, an index past its end or a missing entry all give false with a
                // configuration-missing message.
                var selfData = DataList != null && dirIndex < DataList.Length ? DataList[dirIndex] : null;
                if (DataList == null || dirIndex > DataList.Length - 1 || selfData == null)
                {
                    complicatedData.reason.stringReason?.Add(Framework.I18nMgr.GetText("配置丢失"));
                    return false;
                }

                selfData.GetCpmplicatedData(out var complicatedPos, out var mapStateBlockV2);
                // Local to world: with gridPosition (5,0,5), offset (1,0,0) and local (1,0,2), the
                // world cell is (5,0,7).
                var complicatedGridPosition = gridPosition - selfData.GetOffset + complicatedPos;

                complicatedData.StateBoundData = mapStateBlockV2;
                complicatedData.dataLocalPosition = complicatedPos;
                complicatedData.worldGridPosition = complicatedGridPosition;
                bool result = false;
                // The most complex cell is checked first. If it fails, the per-cell pass is
                // skipped, the result stays false and wrongPoints gets nothing. An ignoreFloor of
                // 0 skips this pre-check.
                if (ignoreFloor == 0 || CheckCurrentPoint(complicatedData, checkerList))
                {
                    var paramScope = methodParamPool.TakeScope(out var param);
                    try
                    {
                        param.ComplicatedData = complicatedData;
                        param.GridPosition = gridPosition;
                        param.MapStateData = selfData;
                        param.CheckerList = checkerList;
                        param.WrongPoints = wrongPoints;
                        param.IsMatch = true;
                        // The delegate is created once per template and reused, with per-call
                        // values carried in the pooled MethodParam.
                        checkPointIsValid ??= CheckPointIsValid;
                        // Every cell whose y differs from ignoreFloor is checked, the complex one
                        // included, until the first failure.
                        selfData.ForeachData(param, checkPointIsValid, ignoreFloor);
                        result = param.IsMatch;
                    }
                    finally
                    {
                        paramScope.Dispose();
                    }
                }

                // Without a log the reason flags are not turned into text.
                if (complicatedData.reason.stringReason == null)
                {
                    return result;
                }

                // Each reason flag adds its own message. Several flags share the obstacle text,
                // which the HashSet stores only once.
                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.outside) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("需要放置在室外"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.inside) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("需要放置在室内"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.needWall) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("需要倚靠墙壁"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.CheckPointInMap) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域存在障碍物"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.needFurniture) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域需要家具"));
                }

                if ((complicatedData.reason.resonEnum & ReasonEnum.neednoFurniture) >
                    0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域存在障碍物"));
                }

                if ((complicatedData.reason.resonEnum & ReasonEnum.needWindow) >
                    0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域需要窗户"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.neednoWall) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域存在障碍物"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.CantPlaceInThisBlockOnMapState) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域存在障碍物"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.outofRange) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域超出范围"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.outOfFacility) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("需要放置在当前设施内"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.needGround) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("需要放置在地面上"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.invalidArea) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("该区域无法放置家具"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.needCarpet) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("需要放置在地毯上"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.CantPlaceFurnitureOnStair) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域存在障碍物"));
                }

                if ((complicatedData.reason.resonEnum &
                     ReasonEnum.CantPlaceFurnitureWithoutStair) > 0)
                {
                    complicatedData.reason.stringReason
                        ?.Add(Framework.I18nMgr.GetText("放置区域存在障碍物"));
                }

                return result;
            }
            finally
            {
                complicatedDataScope.Dispose();
            }
        }

        /// <summary>
        /// Carries one call's state through the generic ForeachData, so the single cached delegate
        /// can serve every call.
        /// </summary>
        private class MethodParam
        {
            public MapStateCheckData ComplicatedData;
            public Vector3Int GridPosition;
            public IMapStateDataV2 MapStateData;
            public List<I_MapStateCheckable> CheckerList;
            public HashSet<Vector3Int> WrongPoints;
            public bool IsMatch;
        }

        /// <summary>
        /// Returns false to let ForeachData continue. On a failing cell it clears IsMatch, records
        /// the cell's local, not world, position in WrongPoints and returns true, which stops the
        /// walk.
        /// </summary>
        private bool CheckPointIsValid(MethodParam methodParam, Vector3Int pos, MapStateBlockV2 data)
        {
            methodParam.ComplicatedData.counter += 1;
            var currentPos = methodParam.GridPosition - methodParam.MapStateData.GetOffset + pos;

            methodParam.ComplicatedData.StateBoundData = data;
            methodParam.ComplicatedData.dataLocalPosition = pos;
            methodParam.ComplicatedData.worldGridPosition = currentPos;

            if (CheckCurrentPoint(methodParam.ComplicatedData, methodParam.CheckerList))
            {
                return false;
            }

            methodParam.IsMatch = false;
            methodParam.WrongPoints?.Add(pos);

            return true;
        }

        /// <summary>
        /// Must run before DataList is first built so the rotated copies carry the most complex
        /// cell.
        /// </summary>
        public void ProcessData()
        {
            StateBoundData.ProcessData();
        }
    }
}
