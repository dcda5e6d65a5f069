/*
 * A mission branch node that follows the HaveFacility link when the map has a facility of the
 * selected type, and NotHaveFacility otherwise.
 */
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(600)] // based on value size
    //检查场所内是否有某种设施
    public class CheckFacilityNode : MissionActionNode
    {
        public FacilityTypeSelector facility;
        public MissionActionLink HaveFacility;
        public MissionActionLink NotHaveFacility;


        protected override void OnAction(string portName, ref NodeStateType state)
        {

            //如果检测到了设施
            if (FrameworkNs.Module<MapModule>.Instance.FacilitySubModule.HasMapFacilityType(facility))
            {
                // Port names are passed as strings and must match the names of the two link
                // fields.
                TryActionConnectNode("HaveFacility");
            }
            else
            {
                TryActionConnectNode("NotHaveFacility");
            }

        }
    }

}
