/*
 * Defines selectable octree agents: an abstract base stores an I_Selecteable exposed through the
 * interface's Selectable property, and WallAgent pairs an Area with a FourDirAxis direction.
 */
using Cinemachine;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
     internal abstract class SelectableOctreeAgent : I_SelectableOctreeAgent
    {
        public readonly I_Selecteable selectable;

        protected SelectableOctreeAgent(I_Selecteable selectable)
        {
            this.selectable = selectable;
        }

        I_Selecteable I_SelectableOctreeAgent.Selectable => selectable;
    }
    internal class WallAgent : SelectableOctreeAgent
    {
        public readonly FourDirAxis dir;
        public WallAgent(Area area, FourDirAxis dir) : base(area) { 
            this.dir = dir;
        }
    }
}
