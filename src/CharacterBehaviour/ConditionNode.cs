/*
 * Graph node that branches on a bool taken from the istrue input port, falling back to the field,
 * and ends at once through outTrue or outFalse.
 */
using Zennerix;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using PlaceFinderTools;
using UnityEngine;
using FrameworkNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class ConditionNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new ConditionNodeBehaviour();
        }


        public class ConditionNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ConditionNode>
        {
            protected override string OnGetState()
            {
                return "在做选择";
            }
            protected override void OnStart()
            {
                // Example: with the port unconnected and istrue left at its default false, the
                // node leaves through outFalse. A connected port overrides the field.
                if (GetInputValue<bool>(nameof(istrue), Node.istrue))
                {
                    OutPutNodeName = nameof(outTrue);
                }
                else
                {
                    OutPutNodeName = nameof(outFalse);
                }
                End();
            }
        }
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outTrue;
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outFalse;
        /// <summary>
        /// Used only when the istrue port gives no value; defaults to false.
        /// </summary>
        public bool istrue = default;
    }

}
