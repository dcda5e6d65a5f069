/*
 * A mission branch node that follows HaveFacility only when the map has both selected facility
 * types, and NotHaveFacility when either one is missing.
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
    public class CheckToiletsNode : MissionActionNode
    {
        public FacilityTypeSelector 男洗手间;
        public FacilityTypeSelector 女洗手间;
        public MissionActionLink HaveFacility;
        public MissionActionLink NotHaveFacility;


        protected override void OnAction(string portName, ref NodeStateType state)
        {

            //如果检测到了设施
            if (FrameworkNs.Module<MapModule>.Instance.FacilitySubModule.HasMapFacilityType(男洗手间) && FrameworkNs.Module<MapModule>.Instance.FacilitySubModule.HasMapFacilityType(女洗手间))
            {
                TryActionConnectNode("HaveFacility");
            }
            else
            {
                TryActionConnectNode("NotHaveFacility");
            }

        }
    }

}
