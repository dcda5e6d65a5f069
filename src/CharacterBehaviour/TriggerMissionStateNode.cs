/*
 * Sends a named checkpoint to a mission that is already opened or active, then continues through
 * outNode. An id of 0, a mission that is not running, or a running mission that is not a mission
 * graph all skip the checkpoint silently. In every case the node ends on the same frame it
 * started.
 */
using XNode;
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.MissionNs;

namespace CharacterBehaviour
{
    public class TriggerMissionStateNode : AbstractCharacterBehaviourNode
    {
        public class TriggerMissionStateNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<TriggerMissionStateNode>
        {
            protected override void OnStart()
            {
                if (Node.MissionId != 0)
                {
                    if (Module<MissionModule>.Instance.TryGetOpenedOrActiveMissionById(Node.MissionId, out IMission mission))
                    {
                        // Only mission graphs can receive checkpoints, so other mission kinds are
                        // ignored.
                        if (mission is MissionGrph missionGrph)
                        {
                            missionGrph.InvokCheckPoint(Node.missionCheckPoint);
                        }
                    }
                    
                    
                }

                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
        public Empty inNode;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outNode;

        [MissionSelector]
        public long MissionId;

        /// <summary>
        /// The checkpoint name passed to the mission graph.
        /// </summary>
        public string missionCheckPoint;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new TriggerMissionStateNodeBehaviour();
        }
    }
}
