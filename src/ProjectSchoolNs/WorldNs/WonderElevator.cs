/*
 * Places an OffMeshLink for an elevator on a numbered floor and connects it to the elevator one
 * floor up in the same room. The link is moved under a shared elevator root, so Register
 * recomputes its world position from the furniture after every move, and destruction removes the
 * link separately.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityEngine.AI;

namespace ProjectSchoolNs.WorldNs
{
    public class WonderElevator : FurnitureBehaviour
    {
        public OffMeshLink link;
        public int floor;
        private Vector3 relativePos;

        protected override void OnInit()
        {
            base.OnInit();
            // Captured before reparenting so Register can rebuild the position from the
            // furniture's transform.
            relativePos = link.transform.localPosition;
            link.transform.parent = Module<MapModule>.Instance.NavMeshSubModule.elevatorRoot;
            link.startTransform = this.link.transform;
            // One frame later, the link's end is set to the link of a WonderElevator in the owning
            // room whose floor is one higher; with several matches the last one wins, and with
            // none the end is unchanged.
            TimerUtility.NextFrameCall(() =>
            {
                if (!this)
                    return;
                if (this.CurrentFurniture.Owner is Zennerix.Map.Room room)
                {
                    foreach (var f in room.FurnitureInstances)
                    {
                        foreach (var behaviour in f.behaviourList)
                        {
                            if (behaviour is WonderElevator elevator)
                            {
                                if (elevator.floor == floor + 1)
                                {
                                    link.endTransform = elevator.link.transform;
                                }
                            }
                        }
                    }
                }
            }, 1);
            Register();
        }

        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory(); 
            UnRegister();
            Helpers.DestroySelf(link.gameObject);
        }

        public override void OnFurnitureBeforeMove()
        {
            base.OnFurnitureBeforeMove();
            UnRegister();
        }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            Register();
        }

        void Register()
        {
            // Each floor adds 3.535534 units upward, e.g. floor 2 adds about 7.07.
            link.transform.position = this.CurrentFurniture.Furnitureinstance.transform.TransformPoint(relativePos) + Vector3.up * 3.535534f * floor;
        }

        void UnRegister()
        {
        }
    }
}
