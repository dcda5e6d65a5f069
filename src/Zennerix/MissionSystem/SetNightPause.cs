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
            // The input fallback is false, not the isPause field, so an unconnected port clears
            // BreakRest.
            var pause = GetInputValue("isPause", false);
            FrameworkNs.Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.BreakRest = pause;
        }
    }
}
