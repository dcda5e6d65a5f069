/*
 * Raises a custom event with the serialized name through GameControlModule each time the node
 * runs.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class TriggerCustomEventNode : MissionActionNode
    {
        [SerializeField] private string eventname;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            Module<GameControlModule>.Instance.TriggerCustomEvent(eventname);
        }
    }
}
