/*
 * Keeps the map's rooms in roomDict, keyed by instance id, and passes every create and remove on
 * to the area submodule. Wall generation goes to a RoomGenerator built when the map size is set,
 * so OnInitMapSize must run before GeneratorWallBound. Save and load go through Room_PO. Building
 * pads are skipped in both directions, and on removal they leave the dictionary but are not
 * released or unregistered.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs.PersistentNs;
using Sirenix.OdinInspector;
using UnityEngine;
using FourDir_Enum = Zennerix.FourDirAxis;
using CydaLin;

namespace ProjectSchoolNs.WorldNs
{
    public class RoomSubModule : MapSubModule
    {

        private RoomGenerator roomGenerator = null;
        
        public Dictionary<long, Room> roomDict = new Dictionary<long, Room>();

        protected override void OnUnload()
        {
            roomDict.Clear();
            base.OnUnload();
        }

        #region Room

        /// <summary>
        /// roomGenerator stays null until OnInitMapSize, so a call before that fails.
        /// </summary>
        public WallBound GeneratorWallBound(Area area)
        {
            return roomGenerator.GeneratorWallBound(area);
        }

        public Room GetRoom(long instanceId)
        {
            return roomDict.GetValueOrDefault(instanceId);
        }

        public Room CreateRoom(string roomName, long instanceId, int insideGroundId, int wallId)
        {
            Room room = new Room(roomName, instanceId);
            room.inSideGroundID = insideGroundId;
            room.RoomWallID = wallId;
            // Dictionary.Add throws on a duplicate id before the room is registered as an area.
            roomDict.Add(instanceId, room);
            Owner.AreaSubModule.RegisterArea(room);
            return room;
        }

        /// <summary>
        /// Only the name and id are set; the ground and wall ids keep Room's defaults, unlike
        /// CreateRoom.
        /// </summary>
        public Room CreateNewRoom(string name = null)
        {
            long instanceId = Utilities.NewUniqueLongId();
            if (string.IsNullOrEmpty(name))
            {
                // The default name embeds the id, for example newRoom_42.
                name = $"newRoom_{instanceId}";
            }

            Room room = new Room(name, instanceId);
            roomDict.Add(instanceId, room);
            Owner.AreaSubModule.RegisterArea(room);
            return room;
        }

        private void RemoveRoomFurniture(Room room, bool costMoney)
        {
            // Candidates are gathered into a pooled set first, so the room's furniture collection
            // is not being enumerated while items are bagged or deleted.
            using (CollectionPool.HashSetScope<FurnitureInstance> scope = CollectionPool.GetHashSetScope(out HashSet<FurnitureInstance> set))
            {
                foreach (FurnitureInstance fr in room.FurnitureInstances)
                {
                    // Only furniture that this room owns and that allows implicit removal is
                    // touched.
                    if (fr!=null&&fr.Owner==room&&fr.CanRemoveImplicitly)
                    {
                        set.Add(fr);
                    }
                }

                foreach (FurnitureInstance fr in set)
                {
                    //这里是判断如果家具可以收纳并且花钱摆放的进行收入背包操作，否则直接删除
                    if (fr.CanPushBag&&costMoney)
                    {
                        fr.AddToBag();
                    }
                    else
                    {
                        fr.DeleteFurniture(costMoney,false);
                    }
                }
            }
        }

        public void RemoveAllRoom()
        {
            if (roomDict.Count <= 0)
                return;

            // Pads are skipped here but still cleared from roomDict below, so afterwards they stay
            // registered as areas that GetRoom no longer finds.
            foreach (var (roomId, room) in roomDict)
            {
                //建筑垫特判（只删除多边形检测，保留实际建筑垫）
                if (!room.isBuildingPad)
                {
                    // Clearing all rooms never charges or refunds: furniture is deleted with
                    // costMoney false and never goes to the bag.
                    RemoveRoomFurniture(room, false);
                    room.Release();
                    Owner.AreaSubModule.UnregisterArea(room);
                }
            }

            roomDict.Clear();
        }

        public void RemoveRoom(Room room, bool costMoney)
        {
            // The id is removed before the pad check, so pads drop out of roomDict too.
            roomDict.Remove(room.InstanceId);
            if (room.isBuildingPad)
                return;
            RemoveRoomFurniture(room, costMoney);
            room.Release();
            Owner.AreaSubModule.UnregisterArea(room);
        }

        public void RefreshAllRoomDisplay()
        {
            foreach (KeyValuePair<long, Room> keyValue in this.roomDict)
            {
                keyValue.Value.RefreshRoomDisplay();
            }
        }

        #endregion

        #region Map

        protected override void OnInitMapSize(Vector3Int mapSize)
        {
            base.OnInitMapSize(mapSize);

            roomGenerator = new RoomGenerator(mapSize);
        }
        
        protected override void OnCleanMap()
        {
            base.OnCleanMap();
            RemoveAllRoom();
        }
        
        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);

            var roomData = mapPO.Room;

            if (roomData is null) return;

            for (int i = 0; i < roomData.RoomItems.Count; i++)
            {
                RoomItem_PO data = roomData.RoomItems[i];

                if (data.IsBuildingPad)
                    continue;
                
                long instanceId = data.InstanceId;
                // An entry with no instance id but with a Guid gets an id derived from that Guid.
                if (instanceId == 0 && !string.IsNullOrEmpty(data.Guid))
                    instanceId = Utilities.ConvertGuid2Int64(data.Guid);
               
                Room room = CreateRoom(data.Name, instanceId, data.GroundID, data.WallID);
                // Points are set before RefreshRoomDisplay so the display is built from the loaded
                // cells.
                room.InitAreaPoints(data.Points);
                room.RefreshRoomDisplay();
            }
            
            // Goes over every room in the map module's RoomSubModule dictionary, including any
            // that were there before this load, and adds each one to the map collider.
            foreach (Room value in Module<MapModule>.Instance.RoomSubModule.roomDict.Values)
            {
                Module<MapModule>.Instance.MapCollider.AddRoom(value);
            }
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);
            
            Room_PO roomData = CreateRoomPO(this.roomDict);

            mapPO.Room = roomData;
        }

        private static Room_PO CreateRoomPO(Dictionary<long, Room> roomDic)
        {
            Room_PO roomPO = new Room_PO();

            foreach (var (roomId, room) in roomDic)
            {
                if (room is null || room.isBuildingPad)
                    continue;

                RoomItem_PO roomItem = new RoomItem_PO();
                // Guid is left null; loading uses InstanceId and falls back to Guid only when the
                // id is 0.
                roomItem.Guid = null;
                roomItem.InstanceId = room.InstanceId;
                roomItem.Name = room.RoomName;
                roomItem.WallID = room.RoomWallID;
                roomItem.GroundID = room.inSideGroundID;
                // Capacity is set to the room's cell count before copying.
                roomItem.Points.Capacity = room.Occupy.Count;
                foreach (var point in room.Occupy)
                {
                    roomItem.Points.Add(point);
                }

                roomPO.RoomItems.Add(roomItem);
            }

            return roomPO;
        }

        #endregion
    }
}
