/*
 * A trigger node that, when its Action fires, asks MissionModule to deactivate its current mission
 * as Normal and then resets itself to WaitRun. MissionGrph stores it as OnDeActive and invokes it
 * from EndMission.
 */
using System;
using FrameworkNs;
using MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using XNode;

namespace Zennerix.MissionSystem
{
    public class OnMissionEndNode : MissionTriggerNode,I_MissionAction
    {
        [Node.OnlyLableAttribute]
        public MissionActionLink ActionTrigger;
        public void Action(string portName)
        {
            try
            {
                NodeStateData.OnAction(portName);
                // Passes Normal, not the Succeed default of MissionGrph.EndMission.
                Module<MissionModule>.Instance.DeactiveMission(CurrentMission, MissionDeactiveType.Normal);
                NodeStateData.State = NodeStateType.WaitRun;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
