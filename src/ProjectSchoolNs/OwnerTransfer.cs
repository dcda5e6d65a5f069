/*
 * Makes a piece of furniture take its owner from whatever sits directly below it. On init the
 * lookup is put off one frame through the timer manager, and it runs again after each move. If the
 * furniture still has no owner, it checks the ground-slot furniture one cell down, asking that
 * piece's own OwnerTransfer to resolve first, or else the area at that cell. It then subscribes to
 * the room at its own position so an occupancy change on its floor retries the lookup, and it
 * unsubscribes when destroyed.
 */
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs
{
    public class OwnerTransfer : FurnitureBehaviour
    {
        private Room tempOwner = null;

        protected override void OnInit()
        {
            base.OnInit();
            // The lookup runs on the next frame rather than during init, and the call is
            // registered under the map timer scope.
            Singleton<TimerManager>.Instance.AddNextFrameCall(FindAndSetOwner, TimerScope.Map);
        }
        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            if (tempOwner != null)
            {
                // Drops the room subscription so a destroyed piece no longer reacts to occupancy
                // changes.
                tempOwner.OnOccupyChanged -= FindAndSetOwner;
            }
        }

        /// <summary>
        /// Handler for the room's OnOccupyChanged, which passes a floor number; only a change on
        /// this furniture's own floor triggers a lookup, so a change on floor 2 is ignored by a
        /// piece on floor 1.
        /// </summary>
        void FindAndSetOwner(int floor)
        {
            if (CurrentFurniture.floor == floor)
            {
                FindAndSetOwner();
            }
        }

        void FindAndSetOwner()
        {
            // The old subscription is removed first, so a piece that has since gained an owner or
            // moved stops listening to its previous room.
            if (tempOwner != null)
            {
                tempOwner.OnOccupyChanged -= FindAndSetOwner;
            }
            // An owner that is already set is never overwritten; everything below runs only for
            // unowned furniture.
            if (CurrentFurniture.Owner == null)
            {
                var downPos = CurrentFurniture.pos + Vector3Int.down;
                if (Module<MapModule>.Instance.CheckPointInMap(downPos))
                {
                    FurnitureInstance downInstance =
                        Module<MapModule>.Instance.GetFurniture(downPos, Block.FurnitureSlot.ground);
                    if (downInstance != null)
                    {
                        // Resolving the piece below first lets a stack settle from the bottom:
                        // with three stacked pieces, the top asks the middle, which asks the
                        // bottom, before each copies the owner upward.
                        if (downInstance.TryGetBehaviour(out OwnerTransfer ownerTransfer) && ownerTransfer != null)
                        {
                            ownerTransfer.FindAndSetOwner();
                        }
                        if (downInstance.Owner != null)
                        {
                            CurrentFurniture.Owner = downInstance.Owner;
                            // The piece is also registered in the owner's own furniture, so both
                            // sides refer to each other.
                            downInstance.Owner.AddFurniture(CurrentFurniture, false);
                        }
                    }
                    else
                    {
                        // With no ground furniture below, the area at that cell becomes the owner
                        // instead.
                        Area area=Module<MapModule>.Instance.GetArea(downPos);
                        if (area!=null)
                        {
                            CurrentFurniture.Owner = area;
                            area.AddFurniture(CurrentFurniture, false);
                        }
                    }
                }

                // The room subscription is made even when no owner was found, so a later occupancy
                // change can retry; the remove-then-add keeps a single subscription when this runs
                // repeatedly for the same room.
                var room = Module<MapModule>.Instance.GetRoom(CurrentFurniture.pos);
                if (room != null)
                {
                    this.tempOwner = room;
                    tempOwner.OnOccupyChanged -= FindAndSetOwner;
                    tempOwner.OnOccupyChanged += FindAndSetOwner;
                }
            }
        }

        public object OnOwnerChanged { get; set; }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            // A move changes which cell is below, so ownership is looked up again.
            this.FindAndSetOwner();
        }
    }
}
