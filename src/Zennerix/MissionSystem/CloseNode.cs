/*
 * A mission node that asks the mission module to close the mission it belongs to; it activates no
 * further link.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class CloseNode : MissionActionNode
    {
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            FrameworkNs.Module<MissionModule>.Instance.CloseMission(CurrentMission);
        }
    }
}
