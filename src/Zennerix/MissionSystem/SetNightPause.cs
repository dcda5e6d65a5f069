using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;
using NodeData = XNode.Node.NodeData;

namespace Zennerix.MissionSystem
{
    public class SetNightPause : MissionActionNode
    {
        public bool isPause;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The input fallback is the isPause field, so an unconnected port applies the
            // configured value to BreakRest.
            var pause = GetInputValue("isPause", isPause);
            FrameworkNs.Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.BreakRest = pause;
        }
    }
}
