/*
 * Looks up the map exit point nearest to the character and writes its position to memory for later
 * nodes. The map root resolves the nearest point under the exit-point name. When none is found,
 * nothing is written. Flow always leaves through the single outFind output.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.AI;
using XNode;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class FindNearestMapExit : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outFind;
        /// <summary>
        /// Memory key that receives the exit position; its earlier value is left untouched when no
        /// exit is found.
        /// </summary>
        public string saveMemoryKey;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindNearestMapExitBehaviour();
        }


        public class FindNearestMapExitBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindNearestMapExit>
        {
            NavMeshPath path;
            protected override void OnStart()
            {
                if (path == null)
                {
                    path = new NavMeshPath();
                }

                // The search uses the character's world position; a null result leaves memory
                // unchanged.
                var point = Module<MapModule>.Instance.MapRoot.GetNearestPoint("MapExitPoint", CharacterEntity.Position);
                if (point != null)
                {
                    SetMemoryValue(Node.saveMemoryKey, point.position);
                }
                End();
            }
            protected override void OnEnd()
            {
                // The node has no failure output, so this output is set whether or not an exit was
                // found.
                OutPutNodeName = "outFind";
            }
        }
    }
}
