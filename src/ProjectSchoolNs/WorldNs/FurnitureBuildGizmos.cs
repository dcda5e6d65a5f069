/*
 * Shows a gizmo for other furniture of the same template while one is being built, placed at an
 * optional floor offset. OnInit records the gizmo's position relative to the furniture with the
 * height dropped, then detaches it under the elevator root and hides it. OnUpdateBuild repositions
 * the matching furniture's gizmos and shows those whose floor plus deltaFloor is the floor in
 * view, and OnEndBuild hides them all.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class FurnitureBuildGizmos : FurnitureBehaviour
    {
        public GameObject gizmos;
        public int deltaFloor = 0;

        private Vector3 relativePosition;

        protected override void OnInit()
        {
            base.OnInit();
            if (CurrentFurniture.Furnitureinstance)
            {
                // If the furniture has no instance object, relativePosition stays zero.
                relativePosition = CurrentFurniture.Furnitureinstance.transform
                    .InverseTransformPoint(gizmos.transform.position);
                relativePosition = relativePosition.SetY(0);
            }

            gizmos.gameObject.SetActive(false);
            gizmos.transform.parent = Module<MapModule>.Instance.NavMeshSubModule.elevatorRoot;
        }

        public override void OnEndBuild()
        {
            var list = new List<FurnitureInstance>();
            Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByTempleteAndPos(list,
                CurrentFurniture.furniture.Id, default, 10000);
            foreach (var furniture in list)
            {
                // Casting to object forces a reference comparison, which skips the current
                // furniture itself.
                if (furniture == (object)CurrentFurniture)
                {
                    continue;
                }

                var behaviour = furniture.behaviourList.FirstT<FurnitureBuildGizmos>();
                if (behaviour)
                {
                    behaviour.gizmos.SetActive(false);
                }
            }
        }

        public override void OnUpdateBuild()
        {
            var list = new List<FurnitureInstance>();
            Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByTempleteAndPos(list,
                CurrentFurniture.furniture.Id, default, 10000);
            foreach (var furniture in list)
            {
                if (furniture == (object)CurrentFurniture)
                {
                    continue;
                }

                var behaviour = furniture.behaviourList.FirstT<FurnitureBuildGizmos>();
                if (behaviour)
                {
                    behaviour.RefreshGizmosPosition();
                    behaviour.gizmos.SetActive(furniture.pos.y + deltaFloor ==
                                               Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor);
                }
            }
        }

        /// <summary>
        /// Places the gizmo at its recorded offset in the furniture's current transform, raised by
        /// the fixed vertical offset times deltaFloor, and copies the furniture's rotation;
        /// deltaFloor 1 lifts it by 3.535534.
        /// </summary>
        void RefreshGizmosPosition()
        {
            var off = new Vector3(0, 3.535534f, 0);
            gizmos.transform.position = CurrentFurniture.Furnitureinstance.transform.TransformPoint(relativePosition) +
                                        off * deltaFloor;
            gizmos.transform.rotation = CurrentFurniture.Furnitureinstance.transform.rotation;
        }


        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            // The gizmo was reparented away in OnInit, so it must be destroyed here or it would
            // outlive the furniture.
            gizmos.DestroySelf();
        }
    }
}
