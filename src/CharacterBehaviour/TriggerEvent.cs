/*
 * Fires a named global event when the node starts and then continues through outNode. The event is
 * looked up by EventKey on the game event manager. Any exception thrown by the lookup or by a
 * listener is logged, and the flow still moves on.
 */
using XNode;
using System;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;

namespace CharacterBehaviour
{
    [global::XNode.Node.NodeWidthAttribute(300)]
    public class TriggerEvent : AbstractCharacterBehaviourNode
    {
        public class TriggerEventBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<TriggerEvent>
        {
            protected override void OnStart()
            {
                try
                {
                    GameEventManager.Instance.GetEvent(Node.EventKey)
                        .Invoke();
                }
                catch (Exception e)
                {
                    // Logging instead of rethrowing keeps the graph moving even when an event is
                    // missing or a handler fails.
                    Debug.LogException(e);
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

        public string EventKey;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new TriggerEventBehaviour();
        }
    }
}
