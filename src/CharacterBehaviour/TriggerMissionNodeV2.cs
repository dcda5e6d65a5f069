/*
 * Opens a mission chosen by id and hands it the running character under "CurrentCharacter", then
 * continues through outNode. An id of 0 counts as no mission. When IsUnqiue is set and the mission
 * is already opened or active, RemoveExsic decides the outcome. If it is set, the mission is
 * closed and opened fresh; otherwise the node ends without opening a second copy.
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
    public class TriggerMissionNodeV2 : AbstractCharacterBehaviourNode
    {
        public class TriggerMissionNodeV2Behaviour : GenericCharacterBehaviourFlowNodeBehaviour<TriggerMissionNodeV2>
        {
            protected override void OnStart()
            {
                if (Node.MissionId != 0)
                {
                    
                    // Without IsUnqiue the mission is opened again even if it is already running.
                    if (Node.IsUnqiue && Module<MissionModule>.Instance.IsOpenedOrActivedMissionById(Node.MissionId))
                    {
                        if (Node.RemoveExsic)
                        {
                            // Closing first means the reopened mission starts from its beginning.
                            Module<MissionModule>.Instance.CloseMissionById(Node.MissionId);
                        }
                        else
                        {
                            End();
                            return;
                        }
                    }

                    Module<MissionModule>.Instance.OpenGraphMission(Node.MissionId, new List<MemoryLink>(){new MemoryLink(CharacterEntity, "CurrentCharacter")});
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

        public bool IsUnqiue;
        /// <summary>
        /// Only read when IsUnqiue is set.
        /// </summary>
        public bool RemoveExsic;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new TriggerMissionNodeV2Behaviour();
        }
    }
}
