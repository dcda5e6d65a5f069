/*
 * Raises the nature of every character in the sufferer port's list by 0.2 on both axes, fires the
 * static OnStopBully event, then ends. Any exception inside is logged instead of thrown, so the
 * node always continues through outNode.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;
namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class StopBully : AbstractCharacterBehaviourNode
    {
        /// <summary>
        /// Static, so one handler list is shared by every StopBully node and graph.
        /// </summary>
        public static Action OnStopBully;

        public Empty inNode;


        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outNode;

        public bool sufferer;
        public bool inflicter;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new StopBullyBehaviour
            {
            };
        }

        public class StopBullyBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<StopBully>
        {
            protected override void OnStart()
            {
                try
                {
                    var sufferers = GetInputValue<List<Zennerix.CharacterSystem.CharacterEntity>>("sufferer");
                    foreach (var sufferer in sufferers)
                    {
                        // Adds 0.2 to each component: a nature of (0.5, 0.1) becomes (0.7, 0.3).
                        sufferer.CharacterInfo.Nature += new Vector2(0.2f, 0.2f);
                    }

                    OnStopBully?.Invoke();
                }
                catch (Exception e)
                {
                    // A throw in the loop, for example from a null list in foreach, skips the
                    // event but not End.
                    Debug.LogException(e);
                }
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
    }
}
