/*
 * A trigger node that, when its Action fires, asks MissionModule to close its current mission and
 * then resets itself to WaitRun, logging any exception. MissionGrph finds it in InltMission and
 * invokes it from CloseMission.
 */
using System;
using Cinemachine;
using FrameworkNs;
using MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using XNode;

namespace Zennerix.MissionSystem
{
    public class OnMissionCloseNode : MissionTriggerNode,I_MissionAction
    {
        [Node.OnlyLableAttribute]
        public MissionActionLink ActionTrigger;
        public void Action(string portName)
        {
            try
            {
                NodeStateData.OnAction(portName);
                // A throw here skips the WaitRun reset.
                Module<MissionModule>.Instance.CloseMission(CurrentMission);
                NodeStateData.State = NodeStateType.WaitRun;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
