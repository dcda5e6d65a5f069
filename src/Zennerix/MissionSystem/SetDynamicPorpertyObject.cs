/*
 * Writes the value held by the node's PorpertyObject into the current mission's dynamic properties
 * under Key each time the node runs.
 */
using Zennerix.Common;
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using XNode;
using NodeData = XNode.Node.NodeData;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class SetDynamicPorpertyObject : MissionActionNode
    {
        public string Key;
        public PorpertyObject Data;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            CurrentMission.porperty.SetPorperty(Key, Data.value);
        }
    }
}
