/*
 * Triggers the scene event named by SceneEventKey through GameEventManager each time the node
 * runs.
 */
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;
using NodeData = XNode.Node.NodeData;

namespace Zennerix.MissionSystem
{
    public class TriggerSceneEventNode : MissionActionNode
    {
        public string SceneEventKey;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            GameEventManager.Instance.TriggerEvent(SceneEventKey);
        }
    }
}
