/*
 * Activates or deactivates, depending on enableMission, every instance id that the mission module
 * reports for the selected mission.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class SetMissionEnableNode : MissionActionNode
    {
        [MissionSelector] public long missionID;
        public bool enableMission;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // Instance ids are gathered into a local list first; a mission with no instances
            // leaves the list empty, and the loop does nothing. Deactivation always uses
            // MissionDeactiveType.Normal.
            List<long> instanceIds = new();
            Module<MissionModule>.Instance.GetInstanceIdsById(missionID, instanceIds);
            foreach (var instanceId in instanceIds)
            {
                if (enableMission)
                {
                    Module<MissionModule>.Instance.ActiveMissionByInstanceId(instanceId);
                }
                else
                {
                    Module<MissionModule>.Instance.DeactiveMissionByInstanceId(instanceId,
                        MissionDeactiveType.Normal);
                }
            }
        }
    }
}
