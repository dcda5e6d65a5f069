/*
 * A trigger node that, when its Action fires, asks MissionModule to activate its current mission
 * and then resets itself to WaitRun, logging any exception. MissionGrph stores it as OnActive and
 * invokes it from StartMission.
 */
using System;
using FrameworkNs;
using MissionSystem;
using ProjectSchoolNs.MissionNs;
using XNode;

namespace Zennerix.MissionSystem
{
    public class OnMissionStartNode : MissionTriggerNode,I_MissionAction
    {
        [Node.OnlyLableAttribute]
        public MissionActionLink ActionTrigger;
        public void Action(string portName)
        {
            try
            {
                NodeStateData.OnAction(portName);
                // A throw here skips the WaitRun reset.
                Module<MissionModule>.Instance.ActiveMission(CurrentMission);
                NodeStateData.State = NodeStateType.WaitRun;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
