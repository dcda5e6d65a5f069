/*
 * Holds a box of map state blocks, sized by size and placed at offset, as one flat array that is
 * read and written by 3D position through Kit.Get3DArrayPos and Kit.Get3DArrayIndex. GenData fills
 * the array with default blocks. SetData and the ForeachData walks read or change single cells.
 * ProcessData picks the block with the highest complexity so complicatedIndex can stand for the
 * whole box. RotateData rebuilds size, offset, array and complicatedIndex together for a four-way
 * turn, and CopyData returns an instance with its own array.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.WorldNs.MapNs;
using UnityEngine;
using UnityExtensions;
using CydaLin;

namespace ProjectSchoolNs.WorldNs.MapNs
{
    //状态机数据
    //优化储存数据
    [Serializable]
    public sealed class MapStateBoundDataV2 : IMapStateDataV2
    {
        public Vector3Int size; //尺寸
        public Vector3Int offset; //偏移量
        public MapStateBlockV2[] data;
        /// <summary>
        /// Index into data of the block chosen by ProcessData; RotateData remaps it so it still
        /// points at the same block after a turn.
        /// </summary>
        public int complicatedIndex; //最复杂的数据

        public Vector3Int GetOffset => offset;

        public MapStateBoundDataV2(Vector3Int size, Vector3Int offset)
        {
            this.size = size;
            this.offset = offset;
            GenData(size);
        }

        public Vector3Int complicatedPos => Kit.Get3DArrayPos(size, complicatedIndex);

        /// <summary>
        /// Clamps the index, so a non-empty array read with an index past its end gives the last
        /// block instead of throwing.
        /// </summary>
        public MapStateBlockV2 complicatedData =>
            data[Mathf.Clamp(complicatedIndex, 0, data.Length - 1)];

        /// <summary>
        /// Called with no size (all zero), it uses the stored size with each axis raised to at
        /// least 1, e.g. a stored (0,2,3) gives 1*2*3 = 6 blocks. A size passed in only sets the
        /// array length and is not stored in this.size.
        /// </summary>
        public void GenData(Vector3Int size = default)
        {
            if (size == default)
                size = Vector3Int.Max(this.size, Vector3Int.one);
            data = new MapStateBlockV2[size.x * size.y * size.z];
            for (int i = 0; i < data.Length; i++)
            {
                // Each slot gets what SetDefualt returns for it, replacing any earlier contents.
                data[i] = MapStateBlockV2.SetDefualt(data[i]);
            }
        }

        public void ClearData()
        {
            // ForeachData regenerates only on null, so after ClearData its walks visit nothing.
            data = Array.Empty<MapStateBlockV2>();
        }

        public BoundsInt GetBound()
        {
            BoundsInt bounds = new BoundsInt();
            bounds.size = size;
            bounds.position = offset;
            return bounds;
        }

        public int GetCount { get; }

        //遍历数据
        public void ForeachData(Func<Vector3Int, MapStateBlockV2, bool> func)
        {
            // A null array is generated from the stored size before walking, so the walk sees
            // default blocks.
            if (data == null)
            {
                GenData();
            }

            if (func == null)
                return;

            for (int i = 0; i < data.Length; i++)
            {
                var pos = Kit.Get3DArrayPos(size, i);
                // The callback returns true to stop the walk early; later cells are not visited.
                if (func.Invoke(pos, data[i]))
                    break;
            }
        }

        //遍历数据
        public void ForeachData<T>(T userData, Func<T, Vector3Int, MapStateBlockV2, bool> func, int ignoreFloor)
        {
            if (data == null)
            {
                GenData();
            }

            if (func == null)
                return;

            for (int i = 0; i < data.Length; i++)
            {
                var pos = Kit.Get3DArrayPos(size, i);
                // userData goes to each call unchanged, so the callback can use outside state
                // without capturing it.
                if (func.Invoke(userData, pos, data[i]))
                    break;
            }
        }

        public List<(Vector3Int, MapStateBlockV2)> GetData()
        {
            var res = new List<(Vector3Int pos, MapStateBlockV2 blockV2)>();
            for (int i = 0; i < data.Length; i++)
            {
                var pos = Kit.Get3DArrayPos(size, i);

                res.Add((pos, data[i]));
            }

            return res;
        }

        public void SetData(Vector3Int pos, MapStateBlockV2? setData)
        {
            // A position whose index falls outside the array is ignored silently; a null block
            // resets the cell to its default instead of writing a value.
            var index = Kit.Get3DArrayIndex(size, pos);
            if (0 <= index && index < data.Length)
            {
                if (setData != null)
                {
                    data[index] = setData.Value;
                }
                else
                {
                    data[index] = MapStateBlockV2.SetDefualt(data[index]);
                }
            }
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

        public void ProcessData()
        {//使用具有代表性的数据
            complicatedIndex = 0;
            // A null or empty array becomes one default block so data[0] can be read.
            if (data == null || data.Length == 0) data = new MapStateBlockV2[1];
            var max = MapStateBlockV2.GetComplexity(data[0]);
            // Only a strictly greater complexity moves the choice, so among ties the earliest
            // index wins, e.g. complexities [2,5,5] select index 1.
            for (int i = 0; i < data.Length; i++)
            {
                if (MapStateBlockV2.GetComplexity(data[i]) > max)
                {
                    //最复杂的数据
                    complicatedIndex = i;
                    max = MapStateBlockV2.GetComplexity(data[i]);
                }
            }
        }

        public void RotateData(Zennerix.FourDirAxis dir)
        {
            // The temporary instance starts with the old size; GenData rebuilds its array once the
            // rotated size is known, and its fields are copied back onto this instance at the end.
            var v0 = new MapStateBoundDataV2(size, offset);
            var moveOffset = Vector3Int.zero;
            // moveOffset is added after rotation to shift the turned positions into the new box,
            // e.g. NegativeZ on size (2,1,3) adds (1,0,2); PositiveZ adds nothing.
            switch (dir)
            {
                case Zennerix.FourDirAxis.PositiveZ:
                    moveOffset = new Vector3Int(0, 0, 0);
                    break;
                case Zennerix.FourDirAxis.PositiveX:
                    moveOffset = new Vector3Int(0, 0, size.x - 1);
                    break;
                case Zennerix.FourDirAxis.NegativeZ:
                    moveOffset = new Vector3Int(size.x - 1, 0, size.z - 1);
                    break;
                case Zennerix.FourDirAxis.NegativeX:
                    moveOffset = new Vector3Int(size.z - 1, 0, 0);
                    break;
            }

            // Rotation can give negative axes, so each component takes its absolute value before
            // GenData sizes the array from v0.size.
            v0.size = Helpers.Abs(Zennerix.DirToolKit.RotateVector3Int(size, dir));
            v0.GenData();
            // The chosen block's old position is turned and shifted the same way as every cell, so
            // complicatedIndex follows it into the new array.
            var v1 = Zennerix.DirToolKit.RotateVector3Int(Kit.Get3DArrayPos(size, complicatedIndex), dir) + moveOffset;
            v0.offset = Zennerix.DirToolKit.RotateVector3Int(offset, dir) + moveOffset;

            var index = Kit.Get3DArrayIndex(v0.size, v1);
            v0.complicatedIndex = index;
            for (int i = 0; i < data.Length; i++)
            {
                v1 = Zennerix.DirToolKit.RotateVector3Int(Kit.Get3DArrayPos(size, i), dir) + moveOffset;
                index = Kit.Get3DArrayIndex(v0.size, v1);
                // Each old cell's block goes to its turned position; its state bits are turned by
                // BlockUtility.RotateState, while the facility and furniture needs are copied
                // unchanged onto the default block there.
                v0.data[index].stateData = BlockUtility.RotateState(dir, data[i].stateData);
                v0.data[index].facilityNeededData =
                    data[i].facilityNeededData;
                v0.data[index].furnitureNeededData =
                    data[i].furnitureNeededData;
            }

            this.size = v0.size;
            this.offset = v0.offset;
            this.data = v0.data;
            this.complicatedIndex = v0.complicatedIndex;
        }

        public IMapStateDataV2 CopyData()
        {
            // The constructor's array is replaced by a new one of the same length holding copies
            // of each block, so setting slots on the copy leaves this instance's array untouched.
            var v0 = new MapStateBoundDataV2(size, offset);
            v0.data = new MapStateBlockV2[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                v0.data[i] = data[i];
            }

            v0.offset = offset;
            v0.size = size;
            v0.complicatedIndex = complicatedIndex;
            return v0;
        }
    }
}
