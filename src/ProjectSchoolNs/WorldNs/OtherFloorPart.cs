/*
 * Moves a furniture part onto another floor's view group, offset from the furniture's own floor,
 * and opens holes in the building beneath it. It also links identical stackable furniture directly
 * above and below, so a lower piece can hide parts covered by the piece on top. OnInit and
 * OnFurnitureAfterMove place, open holes and stack in that order; OnFurnitureBeforeMove and
 * OnFurnitureDestory remove holes and unlink while the old position is still current.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class OtherFloorPart : FurnitureBehaviour
    {
        public int FloorOffset;

        /// <summary>
        /// Original local transform and parent, saved only when the starting parent is on layer 9,
        /// so a move can restore them before reparenting again.
        /// </summary>
        private Vector3 localPos;
        private Quaternion localRot;
        private Vector3 localScale;
        private Transform parent;
        public bool stackable;
        public GameObject[] hideIfStack;
        private OtherFloorPart above;
        private OtherFloorPart below;
        public bool digHole = true;

        protected override void OnInit()
        {
            base.OnInit();
            if (transform.parent && transform.parent.gameObject.layer == 9)
            {
                localPos = transform.localPosition;
                localRot = transform.localRotation;
                localScale = transform.localScale;
                parent = transform.parent;
            }
            PutToOtherFloor();
            SetHoles(true);
            CheckStack();
        }

        private void PutToOtherFloor()
        {
            var pos = CurrentFurniture.pos;
            // Target floor index, e.g. pos.y 2 with FloorOffset 1 gives floor 3; outside 0 to
            // MapSize.y - 1 the object is deactivated instead.
            var floor = pos.y + FloorOffset;
            if (floor < 0 || floor >= Module<MapModule>.Instance.MapSize.y)
            {
                base.gameObject.SetActive(false);
                return;
            }
            var manager = Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(floor);
            var parent = manager.FurnitureGroup.transform;
            // SetParent keeps the world position, so only the hierarchy, and with it the floor
            // view, changes.
            transform.SetParent(parent);
        }

        public override void OnFurnitureBeforeMove()
        {
            base.OnFurnitureBeforeMove();
            SetHoles(false);
            ClearStack();
        }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            // Restoring the saved parent and local transform first makes PutToOtherFloor start
            // from the moved furniture's frame.
            if (parent)
            {
                transform.SetParent(parent);
                transform.localPosition = localPos;
                transform.localRotation = localRot;
                transform.localScale = localScale;
            }
            PutToOtherFloor();
            SetHoles(true);
            CheckStack();
        }

        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            Helpers.DestroySelf(this.gameObject);
            SetHoles(false);
            ClearStack();
        }

        /// <summary>
        /// With add, neighbours in PlaneNineDir around each hole cell whose cell above is not
        /// already a hole go to building.SetHoles with no owner; in both modes the hole cells get
        /// canGoUp and the cells above get canGoDown set to add, and the holes are registered or
        /// removed with this as owner.
        /// </summary>
        private void SetHoles(bool add)
        {
            if (!digHole)
                return;
            Vector3Int pos = CurrentFurniture.pos;
            var building = Module<MapModule>.Instance.GetBuilding(pos);
            if (building == null)
                return;
            // The pooled list and set are returned when their using scopes end.
            using var holes = CollectionPool.GetCollectionScope<List<Vector3Int>>(out var holePoss);
            CurrentFurniture.GetPadHoleData(holePoss);
            if (add)
            {
                using var blockScope = CollectionPool.GetHashSetScope<Vector3Int>(out var blocks);
                foreach (var holePos in holePoss)
                {
                    foreach (var dir in Zennerix.DirToolKit.PlaneNineDir)
                    {
                        var nearBlock = holePos + dir;
                        if (!building.IsHole(nearBlock + Vector3Int.up))
                        {
                            blocks.Add(nearBlock);
                        }
                    }
                }
                building.SetHoles(blocks, null);
            }

            foreach (var holePos in holePoss)
            {
                Module<MapModule>.Instance.GetBlock(holePos).canGoUp = add;
                Module<MapModule>.Instance.GetBlock(holePos + Vector3Int.up).canGoDown = add;
            }

            building.SetHoles(holePoss, this, add);
        }

        public override void OnStartBuild()
        {
            this.gameObject.SetActive(false);
        }

        public override void OnEndBuild()
        {
            if (this)
                this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Unlinks both neighbours: the piece below loses its link and shows its hideIfStack
        /// objects again, the piece above loses its back-link, and this piece's own hide objects
        /// are shown.
        /// </summary>
        private void ClearStack()
        {
            if (below)
                SetStack(below, null);
            if (above)
            {
                SetStack(null, above);
                SetStack(this, null);
            }
            below = null;
        }

        /// <summary>
        /// Links to the ground-slot furniture one cell up and one cell down when it is the same
        /// furniture and carries an OtherFloorPart.
        /// </summary>
        private void CheckStack()
        {
            if (!stackable)
                return;
            var cell = CurrentFurniture.pos;
            var upper = Module<MapModule>.Instance.GetFurniture(cell + Vector3Int.up, Zennerix.Map.Block.FurnitureSlot.ground);
            if (upper != null && upper.furniture == CurrentFurniture.furniture)
            {
                var upperPart = upper.behaviourList.FirstT<OtherFloorPart>();
                if (upperPart)
                    SetStack(this, upperPart);
            }
            var lower = Module<MapModule>.Instance.GetFurniture(cell + Vector3Int.down, Zennerix.Map.Block.FurnitureSlot.ground);
            if (lower != null && lower.furniture == CurrentFurniture.furniture)
            {
                var lowerPart = lower.behaviourList.FirstT<OtherFloorPart>();
                if (lowerPart)
                    SetStack(lowerPart, this);
            }
        }

        /// <summary>
        /// Sets both directions of the link; either side may be null, and the lower piece's
        /// hideIfStack objects are active only while nothing sits above it.
        /// </summary>
        static private void SetStack(OtherFloorPart below, OtherFloorPart above)
        {
            if (above)
                above.below = below;
            if (below)
            {
                below.above = above;
                foreach (var hide in below.hideIfStack)
                {
                    hide.SetActive(!above);
                }
            }
        }
    }
}
