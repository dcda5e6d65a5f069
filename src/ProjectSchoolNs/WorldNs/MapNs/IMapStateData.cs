/*
 * Pairs a furniture slot with a furniture type selector, and declares map state data keyed by
 * Vector3Int cells with MapStateBlockV2 values. The data can be walked with a bool-returning
 * callback, optionally with user data and a floor to ignore. It can also be listed as position and
 * block pairs, copied, set per cell, rotated, generated for a size, cleared and bounded.
 */
using System;
using System.Collections.Generic;
using Zennerix;
using Zennerix.Map;
using static Zennerix.Map.Block;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs.MapNs
{
    [Serializable]
    public struct FurnitureNeededBlockV2
    {
        public FurnitureSlot slot;
        public FurnitureTypeSelectorV2 furnitureType;
    }
    

    public interface IMapStateDataV2
    {
        Vector3Int GetOffset { get; }
        int GetCount { get; } //非空元素的个数, 用于判断是否是有效data

        void ForeachData(Func<Vector3Int, MapStateBlockV2, bool> func);
        /// <summary>
        /// The generic overload passes userData into each callback call, so a caller can supply
        /// state as an argument rather than capturing it.
        /// </summary>
        void ForeachData<T>(T userData, Func<T, Vector3Int, MapStateBlockV2, bool> func, int ignoreFloor);
        List<ValueTuple<Vector3Int, MapStateBlockV2>> GetData();
        ValueTuple<Vector3Int, MapStateBlockV2> getCpmplicatedData();
        void GetCpmplicatedData(out Vector3Int pos,out MapStateBlockV2 mapStateBlockV2);
        void ProcessData();//处理数据,相当于提供了一个计算接口
        IMapStateDataV2 CopyData();
        /// <summary>
        /// The nullable parameter lets a caller pass null for a cell instead of a block.
        /// </summary>
        void SetData(Vector3Int pos, MapStateBlockV2? data);
        void RotateData(FourDirAxis dir); //每一个格子的数据做旋转
        void GenData(Vector3Int size = default);
        void ClearData();
        BoundsInt GetBound();
    }
}
