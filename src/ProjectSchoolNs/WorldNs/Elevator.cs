/*
 * Connects elevators stacked on consecutive floors with off-mesh links and shows whether each one
 * has a partner. Each elevator registers in the shared elevatorDict under one occupied grid cell,
 * then links to the entries one cell above and below. Connect keeps both sides of each pair
 * consistent, and RefreshState turns a lone elevator into the Disconnected state with a
 * prohibition icon. Registration is undone before a move and redone after it, and the base break
 * and repair hooks route through those same calls. During building, the other registered elevators
 * are highlighted, with arrows toward the floor in view.
 */
using System.Collections.Generic;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs.MapNs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.WorldNs
{
    public partial class Elevator : FurnitureBehaviour
    {
        public OffMeshLink link;
        public GameObject highlight;
        public GameObject upArrow;
        public GameObject downArrow;
        /// <summary>
        /// Local position of the link under the elevator. It is recorded before the link is
        /// reparented, so Register can place it again after moves.
        /// </summary>
        private Vector3 relativePos;
        private SceneIconElementGroup disabledIcon;
        private Elevator friendAbove;
        private Elevator friendBelow;
        /// <summary>
        /// True when the elevator has no neighbour on either side. It starts false, so the first
        /// RefreshState with no neighbours shows the icon.
        /// </summary>
        private bool disabled;

        protected override void OnInit()
        {
            base.OnInit();
            // The arrows sit at a fixed vertical offset above and below the elevator.
            var off = new Vector3(0, 3.535534f, 0);
            upArrow.transform.position = transform.position + off;
            downArrow.transform.position = transform.position - off;
            relativePos = link.transform.localPosition;
            // The link moves under a shared root and no longer follows the furniture; Register
            // repositions it, and destruction destroys it explicitly.
            link.transform.parent = Module<MapModule>.Instance.NavMeshSubModule.elevatorRoot;
            disabledIcon = SceneIconElementGroup.CreateSingleIcon("ProhibitionSymbol", CurrentFurniture);
            disabledIcon.Inlt();
            disabledIcon.keepOnHide = true;
            highlight.SetActive(false);
            Register();
        }

        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            UnRegister();
            link.gameObject.DestroySelf();
            disabledIcon.Close();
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

        /// <summary>
        /// Picks the occupied cell with the largest x + z as the dictionary key; for example, cells
        /// (2,0,3) and (3,0,3) give (3,0,3). Stacked elevators with the same footprint then differ
        /// only in y.
        /// </summary>
        private int3 GetPos()
        {
            return VectorInt3Tool
                .ToInt3(CurrentFurniture.GetOccupy().MaxOneWithGC(v => v.x + v.z));
        }

        private void Register()
        {
            var pos = GetPos();
            // Overwrites whatever elevator was stored at this cell.
            Module<MapModule>.Instance.NavMeshSubModule.elevatorDict[pos] = this;
            link.transform.position = CurrentFurniture.Furnitureinstance.transform.TransformPoint(relativePos);
            Module<MapModule>.Instance.NavMeshSubModule.elevatorDict
                .TryGetValue(pos + new int3(0, 1, 0), out var above);
            Connect(above, true, true);
            Module<MapModule>.Instance.NavMeshSubModule.elevatorDict
                .TryGetValue(pos + new int3(0, -1, 0), out var below);
            // For example, with A already at y = 0, B registering at y = 1 finds A below;
            // Connect(A, false, true) sets B.friendBelow and makes A link upward to B.
            Connect(below, false, true);
        }

        /// <summary>
        /// Removes the cell key and clears both neighbours mutually. This deactivates the link of
        /// the elevator below and lets either neighbour fall back to Disconnected.
        /// </summary>
        private void UnRegister()
        {
            var pos = GetPos();
            Module<MapModule>.Instance.NavMeshSubModule.elevatorDict.Remove(pos);
            Connect(null, true, true);
            Connect(null, false, true);
        }

        /// <summary>
        /// Sets the neighbour above or below (null clears it). With mutual, the old neighbour is
        /// released and the new one links back. The link of the lower elevator leads to the upper.
        /// </summary>
        private void Connect(Elevator other, bool above, bool mutual)
        {
            var old = above ? friendAbove : friendBelow;
            if (above)
            {
                friendAbove = other;
                // Only the above side drives the link. It starts at this elevator's link
                // transform, ends at the upper one's, and is active only while an upper neighbour
                // exists.
                link.startTransform = link.transform;
                link.endTransform = other ? other.link.transform : null;
                link.activated = other;
            }
            else
            {
                friendBelow = other;
            }

            if (mutual)
            {
                if (old && old != other)
                {
                    // The old neighbour drops its back-reference on the opposite side; passing
                    // mutual as false stops the calls from bouncing back.
                    old.Connect(null, !above, false);
                }

                if (other)
                {
                    // The new neighbour points back at this one, which also refreshes its own
                    // state.
                    other.Connect(this, !above, false);
                }
            }

            RefreshState();
        }

        /// <summary>
        /// Toggles the icon only when disabled actually changes. It then sets Disconnected or
        /// Normal, except on Broken furniture, which is left as is.
        /// </summary>
        private void RefreshState()
        {
            var last = disabled;
            disabled = !friendAbove && !friendBelow;
            if (last != disabled)
            {
                if (disabled)
                {
                    disabledIcon.Show();
                }
                else
                {
                    disabledIcon.Hide();
                }
            }

            if (CurrentFurniture.state != FurnitureState.Broken)
            {
                CurrentFurniture.state = disabled ? FurnitureState.Disconnected : FurnitureState.Normal;
            }
        }


        /// <summary>
        /// Ends build mode by hiding the highlight of every other registered elevator.
        /// </summary>
        public override void OnEndBuild()
        {
            foreach (var pair in Module<MapModule>.Instance.NavMeshSubModule.elevatorDict)
            {
                if (pair.Value == this)
                {
                    continue;
                }

                pair.Value.highlight.SetActive(false);
            }
        }

        /// <summary>
        /// Highlights every other registered elevator. The up arrow shows on one whose floor is one
        /// below the viewed floor, and the down arrow on one a floor above; viewing floor 2 shows
        /// up arrows on floor 1 and down arrows on floor 3.
        /// </summary>
        public override void OnUpdateBuild()
        {
            foreach (var pair in Module<MapModule>.Instance.NavMeshSubModule.elevatorDict)
            {
                if (pair.Value == this)
                {
                    continue;
                }

                pair.Value.highlight.SetActive(true);
                var elevatorFloor = pair.Value.CurrentFurniture.pos.y;
                var cameraFloor = Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor;
                pair.Value.upArrow.SetActive(elevatorFloor == cameraFloor - 1);
                pair.Value.downArrow.SetActive(elevatorFloor == cameraFloor + 1);

            }
        }
    }
}
