/*
 * Opens the mission graph referenced by the node and passes the running character into it under
 * the memory key "CurrentCharacter". With no mission assigned the node only continues through
 * outNode, and it ends straight away in both cases.
 */
using XNode;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;

namespace CharacterBehaviour
{
    public class TriggerMissionNode : AbstractCharacterBehaviourNode
    {
        public class TriggerMissionNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<TriggerMissionNode>
        {
            protected override void OnStart()
            {
                if (Node.mission != null)
                {
                    // The memory link lets the mission graph read the character that triggered it.
                    Module<MissionModule>.Instance.OpenGraphMission(Node.mission.MissionId, new List<MemoryLink>(){new MemoryLink(CharacterEntity, "CurrentCharacter")});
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

        public MissionGrph mission;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new TriggerMissionNodeBehaviour();
        }
    }
}
