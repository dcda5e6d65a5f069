/*
 * Defines the serializable archive record that DispatchModule fills when saving and reads back
 * when loading, together with the per-event runtime state and the id-based shop snapshot it
 * contains.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.ArchiveNs;
using FrameworkNs.Serializtion;

namespace ProjectSchoolNs.DispatchNs
{
    //玩家存档的数据
    [Serializable]
    [ArchiveDataIdentity("DispatchModuleData")]
    public class DispatchModuleArchiveData : ArchiveData
    {
        //解锁派遣系统
        public bool IsUnlockDispatch = false;

        /// <summary>
        /// Pairs a site id with that site's full JSON, which is later applied with PopulateObject.
        /// </summary>
        public List<SerializableTuple<long, string>> mapData = new();

        /// <summary>
        /// Shop items are stored by id; currentItemCount is kept as a parallel array.
        /// </summary>
        public List<SerializableTuple<long, MapShop_PO>> mapShops = new();

        /// <summary>
        /// A JSON array of DispatchTask objects, restored in two steps: read on load, re-added
        /// after load.
        /// </summary>
        public string taskData;

        public EventRuntimeData[] runtimeData;

        public int dispatchCount;

        public int matchCount;
    }

    [Serializable]
    public class EventRuntimeData
    {
        public long eventID;
        public bool triggered;
        public bool finished;
        public bool succeeded;
    }

    [Serializable]
    public class MapShop_PO
    {
        public long[] currentItem;
        public int[] currentItemCount;
        public long[] newItem;
    }
}
