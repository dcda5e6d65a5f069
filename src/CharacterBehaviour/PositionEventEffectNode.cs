/*
 * Applies a list of configured position effects around the running character, then continues
 * through outNode. Each effect gets the character's position and the node's range. The behaviour
 * invokes its own copy of the effects, made in Reset, not the node's array. Until Reset runs, the
 * copy is null and the node logs an error and ends.
 */
using BehaviourNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Sirenix.Serialization;
using System;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [CharacterBehaviourNodes.Node(id = 4202, path = "节点流程/角色区域效果", description = "角色区域效果节点练习案例.")]
    [Node.NodeWidth(400)]
    public class PositionEventEffectNode : AbstractCharacterBehaviourNode
    {
        // 输入输出端口
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty outNode;

        // 参数
        public PositionEventEffect[] positionEffect;
        
        /// <summary>
        /// Passed unchanged to every effect along with the character's position.
        /// </summary>
        public float range;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new PositionEventEffectNodeBehaviour();
        }

        // 实际行为实现类
        public class PositionEventEffectNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<PositionEventEffectNode>, IResettableNodeBehaviour
        {
            private PositionEventEffect[] positionEffect;
            public void Reset()
            {
                // SerializationUtility.CreateCopy gives this behaviour its own effect instances.
                // The as cast yields null if the copy is not a PositionEventEffect array.
                positionEffect = SerializationUtility.CreateCopy(Node.positionEffect) as PositionEventEffect[];
            }

            protected override void OnStart()
            {
                // 初始化
                if (positionEffect == null)
                {
                    Debug.LogError($"行为图：{Graph.name}中的区域效果节点配置为空，检查");
                    End();
                    return;
                }

                try
                {
                    // The try wraps the whole loop, so an exception from one effect skips the
                    // rest; it is logged and the node still ends.
                    foreach (var item in positionEffect)
                    {
                        item.Invoke(CharacterEntity.Position,Node.range);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                End();
            }

            // 结束需要走哪个端口
            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }

        }
    }
}
