/*
 * Connects an underground entrance to the navmesh. A bidirectional link from P1 to P2 lets agents
 * cross, and a box source added to the floor's navmesh build covers the entrance area. On init it
 * hooks AddFloorStage on the floor manager for its floor, snaps P4 to the underground ground
 * height and creates the link. Moves recreate the link, and both furniture destroy and Unity's
 * OnDestroy drop the handler and the link. floorStageAdded records whether the handler is
 * attached.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.WorldNs.MapNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
namespace ProjectSchoolNs.WorldNs
{
    public class UndergroundEntrance : FurnitureBehaviour
    {
        public BoxCollider bound;
        public Transform P1;
        public Transform P2;
        public Transform P3;
        public Transform P4;
        private NavMeshLinkInstance link = new();
        private bool floorStageAdded;

        protected override void OnInit()
        {
            base.OnInit();
            Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(CurrentFurniture.pos.y).Navmesh.OnPostProcessingBuildSourse += AddFloorStage;
            floorStageAdded = true;
            Vector3 pos = P4.transform.position;
            // P4 keeps its x and z and takes the underground ground height.
            pos.y = Module<MapModule>.Instance.FloorViewSubModule.undergroundGroundHeight;
            P4.transform.position = pos;
            RefreshLink();
        }

        void RefreshLink()
        {
            // The old link is removed first, so each entrance has at most one link.
            RemoveLink();
            // The link is one unit wide, usable in both directions, and has a cost modifier of
            // 0.1.
            NavMeshLinkData data = new NavMeshLinkData
            {
                startPosition = P1.position,
                endPosition = P2.position,
                bidirectional = true,
                costModifier = 0.1f,
                width = 1
            };

            link = NavMesh.AddLink(data);
        }
        void RemoveLink()
        {
            if (link.valid)
            {
                NavMesh.RemoveLink(link);
            }
        }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            RefreshLink();
        }

        public override void OnFurnitureDestory()
        {
            Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(CurrentFurniture.pos.y).Navmesh.OnPostProcessingBuildSourse -= AddFloorStage;
            floorStageAdded = false;
            base.OnFurnitureDestory();
            RemoveLink();
        }

        private void AddFloorStage(List<NavMeshBuildSource> obj)
        {
            NavMeshBuildSource modifier = new NavMeshBuildSource();
            Vector3 loacalPoint = bound.transform.TransformPoint(bound.center);
            // The box uses a fixed world yaw of 45 degrees and a scale of about √2. For a square
            // bound of side s, the edges of the resulting diamond pass through the square's
            // corners, so it covers the whole bound.
            modifier.transform = Matrix4x4.TRS(loacalPoint, Quaternion.Euler(0, 45, 0), Vector3.one * 1.414f);
            modifier.area = 0;
            modifier.shape = NavMeshBuildSourceShape.Box;
            modifier.size = bound.size;
            obj.Add(modifier);
        }

        private void OnDestroy()
        {
            // Also runs when the object dies without going through furniture destroy; RemoveLink
            // checks valid, so a second call does nothing. The floor stage handler is also dropped
            // if it is still attached.
            if (floorStageAdded)
            {
                Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(CurrentFurniture.pos.y).Navmesh.OnPostProcessingBuildSourse -= AddFloorStage;
                floorStageAdded = false;
            }
            RemoveLink();
        }
    }
}
