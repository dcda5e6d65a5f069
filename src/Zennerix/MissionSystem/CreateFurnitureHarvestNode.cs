/*
 * A mission node configured with furniture ids, a creation effect object and a quality value.
 */
using UnityEngine;
using XNode;
using ProjectSchoolNs.WorldNs;
using UnityEngine.TextCore;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    internal class CreateFurnitureHarvestNode : MissionActionNode
    {

        public PFurnitureId[] FurnitureIds;
        public GameObject CreatEffect;
        public float quality;

        protected override void OnAction(string portName, ref NodeStateType state)
        {

        }
    }
}
