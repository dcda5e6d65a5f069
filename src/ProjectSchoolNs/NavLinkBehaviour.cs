/*
 * Keeps a two-way NavMesh link between p1 and p2 for a placed piece of furniture. The link is
 * rebuilt on init and after each move and removed on destroy.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using Zennerix;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    public class NavLinkBehaviour : FurnitureBehaviour
    {
        public Transform p1;
        public Transform p2;
        private NavMeshLinkInstance Link;
 

        protected override void OnInit()
        {
            base.OnInit();
            RefreshLink();
        }

        private void RefreshLink()
        {
            // The old link is removed first so that a move leaves no stale link. On the first call
            // the default Link is not valid, so nothing is removed.
            RemoveLink();
            NavMeshLinkData linkData = new NavMeshLinkData();
            linkData.startPosition = p1.position;
            linkData.endPosition = p2.position;
            linkData.bidirectional = true;
            // A negative cost modifier makes the link use its area type's cost.
            linkData.costModifier = -1;
            linkData.width = 1;
            Link = NavMesh.AddLink(linkData);
        }

        private void RemoveLink()
        {
            if (Link.valid)
                NavMesh.RemoveLink(Link);
        }


        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            RefreshLink();
        }

        private void OnDestroy()
        {
            RemoveLink();
        }
        
    }
}
