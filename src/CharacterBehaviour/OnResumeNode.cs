/*
 * Continues the flow through outAfterResume, first playing the configured resume animation when
 * hasResumeAnimation is set. The node has no input port and ends in the same call that starts it.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [CharacterBehaviourNodes.Node(id = 751, pro_id = true, path = "角色行为单节点/行为中断恢复时", description = "执行一个动作")]
    [Node.NodeWidth(300)]
    public class OnResumeNode : AbstractCharacterBehaviourNode
    {
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty outAfterResume;

        /// <summary>
        /// Controls both the inspector field below, through ShowIf, and whether OnStart plays the
        /// animation.
        /// </summary>
        public bool hasResumeAnimation = false;
        [ShowIf("hasResumeAnimation")]
        [LabelText("恢复动作")]
        public PlayCharacterAnimation resumeAnimation;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new OnResumeNodeBehaviour();
        }

        // 实际行为实现类
        public class OnResumeNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<OnResumeNode>
        {
            protected override string OnGetState()
            {
                return "正在恢复状态";
            }
            protected override void OnStart()
            {
                if (Node.hasResumeAnimation)
                {
                    // End is called right after Play returns.
                    Node.resumeAnimation.Play(CharacterEntity);
                }
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outAfterResume";

            }
        }
    }
}
