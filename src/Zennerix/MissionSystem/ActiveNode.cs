/*
 * Activates the mission that owns this node through the mission module whenever the node is
 * triggered.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 激活一个Mission
    /// </summary>
    public class ActiveNode : MissionActionNode
    {
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            Module<MissionModule>.Instance.ActiveMission(CurrentMission);
        }
    }
}
