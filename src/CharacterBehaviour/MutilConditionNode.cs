/*
 * Combines a variable list of boolean inputs into one result and sends the flow to outTrue or
 * outFalse, finishing in the same call that starts it. OnStart folds every port into an all-true
 * flag and an any-true flag. It keeps one of them, or the negation of the all-true flag, according
 * to CheckType, then ends. OnEnd maps the stored result to a port name.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [CharacterBehaviourNodes.Node(id = 3202, pro_id = true, path = "节点流程/角色行为三值表达式", description = "判断一组bool是否满足指定的条件，或AND或or或非")]
    [Node.NodeWidth(300)]
    public class MutilConditionNode : AbstractCharacterBehaviourNode
    {
        // 输入输出端口
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty outTrue;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty outFalse;

        // 参数
        [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict, dynamicPortList = true)]
        public bool[] istrue;
        /// <summary>
        /// NOT negates AND, so it is true when at least one input is false. Inputs {true, false}
        /// give AND false, Or true and NOT true.
        /// </summary>
        public ConditionCheckType CheckType;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new MutilConditionNodeBehaviour();
        }

        // 实际行为实现类
        public class MutilConditionNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<MutilConditionNode>
        {
            /// <summary>
            /// A CheckType other than the three handled leaves this unchanged, which is false on a
            /// fresh instance.
            /// </summary>
            bool resualt;

            protected override string OnGetState()
            {
                return "在做选择";
            }
            protected override void OnStart()
            {
                // Each port is read by its dynamic list name "istrue i", and only the element at index i
                // is passed as a fallback. An empty array gives AND true, Or false and NOT false.
                bool value = true;
                bool orValue = false;
                // Every port is read, because the loop never stops early.
                for (int i = 0; i < Node.istrue.Length; i++)
                {
                    if (!GetInputValue("istrue " + i, Node.istrue[i]))
                    {
                        value = false;
                    }
                    else
                    {
                        orValue = true;
                    }

                }

                switch (Node.CheckType)
                {
                    case ConditionCheckType.Or:
                        resualt = orValue;
                        break;
                    case ConditionCheckType.AND:
                        resualt = value;
                        break;
                    case ConditionCheckType.NOT:
                        resualt = !value;
                        break;
                    default:
                        break;
                }
                End();
            }

            protected override void OnEnd()
            {
                // The result computed in OnStart picks the port, since OnStart ends the node right
                // after computing it.
                OutPutNodeName = resualt ? "outTrue" : "outFalse";
            }
        }
    }
}
