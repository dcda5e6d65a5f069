/*
 * Drives a door piece of furniture in two ways. It builds a two-way navmesh link through the
 * doorway from a disabled NavMeshLink's endpoints, and it opens or closes a tween when characters
 * stand inside the door's box collider. Enabling registers the door with the map's furniture
 * submodule and disabling unregisters it, so breaking the door, which disables it, also takes it
 * off that list. The link is rebuilt after each move and removed on break, destroy and furniture
 * destruction. RefreshLink is also what sets worldCenter and LinkArea, which UpdateDoor and
 * callers read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.MapNs;
using UnityEngine.AI;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;
using UnityExtensions.Tween;
using Unity.Mathematics;

namespace ProjectSchoolNs.WorldNs
{
    public class DoorBehaviour : FurnitureBehaviour
    {
        [EventRef]
        public string Audio = "event:/Objects/DoorClassroom";
        /// <summary>
        /// Cached in OnEnable from whether tween is assigned, so the setter and UpdateDoor don't
        /// re-test the Unity object each time.
        /// </summary>
        private bool hasTween;
        private bool isOpen;
        public int checkRange = 1;
        public BoxCollider Collider;
        public TweenPlayer tween;
        /// <summary>
        /// Raised from UpdateDoor with at most one character per call: the first nearby one found
        /// inside the collider.
        /// </summary>
        public Action<CharacterEntity> onCharacterThrough;

        /// <summary>
        /// Rebuilt by RefreshLink with exactly two entries, the start-side area first and then the
        /// end-side area; it is null until OnInit runs.
        /// </summary>
        [NonSerialized] public List<Area> LinkArea; // 门在连两个area

        public NavMeshLink linker;
        
        NavMeshLinkInstance Link;

        /// <summary>
        /// Midpoint of the link's world start and end, set only in RefreshLink; it is the centre of
        /// the nearby-character search.
        /// </summary>
        public Vector3 worldCenter { get; private set; }

        /// <summary>
        /// Write-only. It stores the state and, when a tween exists, plays it forward to open or
        /// backward to close; without a tween only the flag changes.
        /// </summary>
        public bool IsOpen
        {
            set
            {
                isOpen = value;
                if (!hasTween)
                {
                    return;
                }

                if (value)
                {
                    tween.SetForwardDirectionAndEnabled();
                }
                else
                {
                    tween.SetBackDirectionAndEnabled();
                }
            }
        }

        private void OnEnable()
        {
            hasTween = tween;
            Module<MapModule>.Instance.MapFurnitureSubModule.RegisterDoor(this);
        }

        private void OnDisable()
        {
            Module<MapModule>.Instance.MapFurnitureSubModule.UnregisterDoor(this);
        }

        /// <summary>
        /// Tests whether a world point lies inside the collider's oriented box. The point is moved
        /// into the box's local space and offset by its center, then compared with half the size on
        /// each axis. Comparisons are strict, so a point exactly on a face counts as outside; for
        /// example, size (2,3,1) gives half (1,1.5,0.5), so local x 0.9 is inside and 1.0 is not.
        /// </summary>
        private bool PointInOABB(Vector3 point, BoxCollider box)
        {
            point = box.transform.InverseTransformPoint(point) - box.center;

            var halfSize = box.size * 0.5f;
            if (point.x < halfSize.x && point.x > -halfSize.x &&
                point.y < halfSize.y && point.y > -halfSize.y &&
                point.z < halfSize.z && point.z > -halfSize.z)
            {
                return true;
            }

            return false;
        }

        protected override void OnInit()
        {
            base.OnInit();
            if (!linker)
            {
                linker = GetComponent<NavMeshLink>();
            }

            if (linker)
            {
                // Kept disabled so the component itself adds no link; RefreshLink builds the one
                // the door uses from this component's endpoints and width.
                linker.enabled = false;
            }

            // Must exist before RefreshLink, which clears and refills it.
            LinkArea = new List<Area>();
            RefreshLink();
        }

        /// <summary>
        /// Sets the open state from the characters near the door. It closes when nobody is found
        /// around worldCenter; otherwise the door is open exactly when some nearby character stands
        /// inside Collider.
        /// </summary>
        public void UpdateDoor()
        {
            if (!Collider)
            {
                return;
            }

            // While the door is open and the tween is still active, the check is skipped so the
            // opening animation is not reversed midway.
            if (isOpen && hasTween && tween.isActiveAndEnabled)
            {
                return;
            }

            // The pooled list goes back to the pool when the method exits, through the using
            // declaration.
            using var _ = CollectionPool.GetCollectionScope<List<CharacterEntity>>(out var result);
            // The search size is checkRange on x and z and zero on y.
            Module<CharacterModule>.Instance.GetNearbyCharacter(worldCenter,
                new Vector3(checkRange, 0, checkRange),
                result);
            
            if (result.Count == 0)
            {
                if (isOpen)
                {
                    IsOpen = false;
                }

                return;
            }

            var characterInDoorway = false;
            foreach (var character in result)
            {
                if (PointInOABB(character.Position, Collider))
                {
                    characterInDoorway = true;
                    onCharacterThrough?.Invoke(character);
                    // Stops at the first hit, so only one character gets onCharacterThrough per
                    // update.
                    break;
                }
            }

            // Assigning only on change keeps the tween from being restarted on every call.
            if (characterInDoorway != isOpen)
            {
                IsOpen = characterInDoorway;
            }
        }

        /// <summary>
        /// Rebuilds the navmesh link. Any previous link is removed first, so a moved door never
        /// leaves its old link behind.
        /// </summary>
        private void RefreshLink()
        {
            RemoveLink();
            if (!linker)
            {
                return;
            }

            NavMeshLinkData data = new NavMeshLinkData();
            data.startPosition = transform.TransformPoint(linker.startPoint);
            var endPos = linker.endPoint;

            // Small door types get their local end point forced to z = 1, overriding the
            // component's own end point.
            if (CurrentFurniture?.furniture.FurnitureType.isSmallDoor ?? false)
            {
                endPos.z = 1;
            }

            data.endPosition = transform.TransformPoint(endPos);
            worldCenter = (data.startPosition + data.endPosition) / 2;
            data.bidirectional = true;
            data.costModifier = -1;
            data.width = linker.width;
            Link = NavMesh.AddLink(data);
            LinkArea.Clear();
            LinkArea.Add(Module<MapModule>.Instance.GetArea(TiledMapTransfrom.WorldPosToGridPosToInt3(data.startPosition)));
            LinkArea.Add(Module<MapModule>.Instance.GetArea(TiledMapTransfrom.WorldPosToGridPosToInt3(data.endPosition)));
        }

        /// <summary>
        /// Link starts as a default, invalid handle, so calling this before any link exists does
        /// nothing; break, destroy and OnDestroy can all reach it in sequence.
        /// </summary>
        private void RemoveLink()
        {
            if (Link.valid)
            {
                NavMesh.RemoveLink(Link);
            }
        }

        /// <summary>
        /// Overrides the base break handling: instead of calling OnFurnitureBeforeMove it removes
        /// the link directly, and disabling unregisters the door via OnDisable. Repair goes through
        /// the base, whose OnFurnitureAfterMove call rebuilds the link before it re-enables the
        /// door.
        /// </summary>
        public override void OnFurnitureBreak()
        {
            RemoveLink();
            this.enabled = false;
        }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            RefreshLink();
        }

        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            RemoveLink();
        }

        /// <summary>
        /// Keeps the component disabled, so the door is not registered with the furniture
        /// submodule. It then disables the NavMeshLink component and schedules RefreshLink through
        /// TaskRunner with a 0.1 delay instead of building the link at once.
        /// </summary>
        public void InitBridgeDoor()
        {
            this.enabled = false;
            linker = GetComponent<NavMeshLink>();
            if (linker)
            {
                linker.enabled = false;
            }

            TaskRunner.Instance.RunDelayTask(0.1f, true, RefreshLink);
        }

        public void DestroyBridgeDoor()
        {
            RemoveLink();
        }

        private void OnDestroy()
        {
            RemoveLink();
        }
    }
}
