/*
 * Repaints the map ground under a piece of furniture's footprint with setGroundId and restores the
 * ground under it when the furniture moves or is destroyed. Initialization waits frame by frame
 * until the map is loaded, then paints the ground and subscribes to the room's occupancy changes
 * and to the building-finished event. An occupancy change schedules a clean-then-repaint for the
 * next frame. A move cleans and unsubscribes first, then re-finds the room, subscribes and paints
 * again.
 */
using FrameworkNs;
using UnityEngine;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    public class GroundModifier : FurnitureBehaviour
    {
        public int setGroundId;
        public bool ignoreFirstFloor;
        Room currentRoom;


        protected override void OnInit()
        {
            if (!Module<MapModule>.Instance.MapIsLoaded)
            {
                // OnInit retries every frame until the map is loaded. The `!this` check stops the
                // retry if the object has been destroyed in the meantime.
                Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
                {
                    if (!this)
                    {
                        return;
                    }
                    OnInit();
                });
                return;
            }

            SetData();
            currentRoom = Module<MapModule>.Instance.GetRoom(CurrentFurniture.pos);
            if (currentRoom != null)
            {
                // Removing before adding keeps a repeated OnInit from subscribing twice.
                currentRoom.OnOccupyChanged -= RefreshData;
                currentRoom.OnOccupyChanged += RefreshData;
            }

            Module<MapModule>.Instance.BuildingSubModule.OnFinishBuild4Grids += SetData;
        }

        void RefreshData()
        {
            // The repaint is deferred one frame, and cleaning first restores cells that are no
            // longer in the footprint.
            Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
                {
                    if (!this)
                    {
                        return;
                    }
                    CleanData();
                    SetData();
                });
        }

        public override void OnFurnitureBeforeMove()
        {
            if (currentRoom != null)
            {
                currentRoom.OnOccupyChanged -= RefreshData;
            }
            base.OnFurnitureBeforeMove();
            CleanData();
        }

        public override void OnFurnitureAfterMove()
        {
            currentRoom = Module<MapModule>.Instance.GetRoom(CurrentFurniture.pos);
            if (currentRoom != null)
            {
                currentRoom.OnOccupyChanged += RefreshData;
            }
            base.OnFurnitureAfterMove();
            SetData();
        }

        
        


        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            CleanData();
            if (currentRoom != null)
            {
                currentRoom.OnOccupyChanged -= RefreshData;
            }
            Module<MapModule>.Instance.BuildingSubModule.OnFinishBuild4Grids -= SetData;
        }



        void SetData()
        {
            // Pad positions are footprint offsets. Rotating them by dir and adding pos gives each
            // map cell the furniture covers.
            var pads = CurrentFurniture.PlaceableBase.GetPadOccupy(CurrentFurniture.size, CurrentFurniture.dir);
            foreach (var pad in pads)
            {
                var pos = CurrentFurniture.pos + pad.Position.RotateVector3Int(CurrentFurniture.dir);

                // With ignoreFirstFloor set, cells at y == 0 keep their current ground.
                if (ignoreFirstFloor && pos.y == 0)
                {
                    continue;
                }

                Module<MapModule>.Instance.SetGround(pos, setGroundId);
            }
        }

        void CleanData()
        {
            var pads = CurrentFurniture.PlaceableBase.GetPadOccupy(CurrentFurniture.size, CurrentFurniture.dir);
            foreach (var pad in pads)
            {
                var pos = CurrentFurniture.pos + pad.Position.RotateVector3Int(CurrentFurniture.dir);
                // The result is not checked, so area can be null and the building branch below is
                // tried.
                Module<MapModule>.Instance.TryGetArea(pos, out var area);

                var downPos = pos + Vector3Int.down;

                var room = Module<MapModule>.Instance.GetArea(downPos) as Room;
                var downArea = area as Room;
                var building = Module<MapModule>.Instance.GetBuilding(downPos);
                var b = Module<MapModule>.Instance.GetBuilding(pos);

                // The ground to restore comes from the first rule that fits. If the cell's own
                // area is a Room (held in downArea), a building pad with a building at pos uses
                // that building's style groundID, and otherwise the room's inSideGroundID is used.
                // Failing that, a building directly below gives its CellingGroundID. If neither
                // applies, the ground is set to 1.
                int groundId;
                if (downArea != null)
                {
                    if (downArea.isBuildingPad && b != null)
                    {
                        groundId = b.styleDict[pos].groundID;
                    }
                    else
                    {
                        groundId = downArea.inSideGroundID;
                    }

                }
                else if (building != null)
                {
                    groundId = building.styleDict[downPos].CellingGroundID;
                }
                else
                {
                    groundId = 1;
                }
                Module<MapModule>.Instance.SetGround(pos, groundId);

                // GenGround is called only when the area one cell below is a Room.
                if (room == null)
                {
                    continue;
                }
                room.GenGround();
            }
            


        }


        
    }
}
