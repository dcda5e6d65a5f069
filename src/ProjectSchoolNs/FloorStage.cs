/*
 * Furniture that makes its own area walkable. It adds a rotated box source to its floor's navmesh
 * build and places one or two bidirectional navmesh links between its marker transforms. Links are
 * rebuilt after a move and removed on destroy, break and OnDestroy. The build hook is attached in
 * OnInit and detached on furniture destroy.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace ProjectSchoolNs
{
    public class FloorStage : FurnitureBehaviour
    {
        public BoxCollider bound;

        //P1-P2是主链接
        public Transform P1;
        public Transform P2;

        //P3-P4是辅助链接
        public Transform P3;
        public Transform P4;

        NavMeshLinkInstance Link1;
        NavMeshLinkInstance Link2;
        protected override void OnInit()
        {
            base.OnInit();
            // Subscribing here and unsubscribing on destroy both look up the floor by
            // CurrentFurniture.pos.y, so the two calls match only while that y is the same.
            Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(CurrentFurniture.pos.y).Navmesh.OnPostProcessingBuildSourse += AddFloorStage;
            RefreshLink();
        }


        //添加导航Link
        void RefreshLink()
        {
            // Old links are removed first, so a refresh never leaves duplicates behind.
            RemoveLink();

            NavMeshLinkData data = new NavMeshLinkData();

            data.startPosition = P1.position;
            data.endPosition = P2.position;
            data.bidirectional = true;
            // A negative costModifier means the link does not override the traversal cost; the
            // area cost is used instead.
            data.costModifier = -1;
            data.width = 1;
            Link1 = NavMesh.AddLink(data);

            // The second link is optional and is added only when both P3 and P4 are set.
            if (P3 != null && P4 != null)
            {
                data = new NavMeshLinkData();
                data.startPosition = P3.position;
                data.endPosition = P4.position;
                data.bidirectional = true;
                data.costModifier = -1;
                data.width = 1;
                Link2 = NavMesh.AddLink(data);
            }

        }

        void RemoveLink()
        {
            // A default NavMeshLinkInstance is not valid, so calling this before any link exists
            // removes nothing.
            if (Link1.valid)
            {
                NavMesh.RemoveLink(Link1);
            }

            if (Link2.valid)
            {
                NavMesh.RemoveLink(Link2);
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
            base.OnFurnitureDestory();
            RemoveLink();
        }

        public override void OnFurnitureBreak()
        {
            // Breaking removes only the links; the box source is still added to later navmesh
            // builds.
            RemoveLink();
        }

        void AddFloorStage(List<NavMeshBuildSource> obj)
        {
            if (bound == null)
            {
                return;
            }

            NavMeshBuildSource source = new NavMeshBuildSource();

            var center = bound.transform.TransformPoint(bound.center);
            // The box is turned 45° about Y and scaled by 1.414. For example, a bound 2 units wide
            // becomes a box about 2.83 wide along each turned axis.
            source.transform = Matrix4x4.TRS(center, Quaternion.Euler(0, 45, 0), Vector3.one * 1.414f);
            source.area = 0; //WalkableArea
            source.shape = NavMeshBuildSourceShape.Box;
            source.size = bound.size;
            obj.Add(source);
        }

        void OnDestroy()
        {
            RemoveLink();
        }

    }
}
