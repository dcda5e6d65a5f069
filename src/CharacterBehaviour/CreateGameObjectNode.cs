/*
 * Spawns a copy of the configured prefab at the acting character's position and continues at once
 * through the only output. With no prefab set, it just passes through.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;

namespace CharacterBehaviour
{
    public class CreateGameObjectNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)]
        public Empty outNode;
        public GameObject createObject;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CreateGameObjectNodeBehaviour();
        }

        class CreateGameObjectNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CreateGameObjectNode>
        {
            protected override string OnGetState()
            {
                return "正在调试";
            }

            protected override void OnStart()
            {
                if (Node.createObject != null)
                {
                    // The clone is created at scene root and is not kept by the node, so nothing
                    // here removes it later.
                    Object.Instantiate(Node.createObject).transform.position = CharacterBehaviourGraphBehaviour.CharacterEntity.GetPosition();
                }
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outNode);
            }
        }
    }
}
