/*
 * Reads the event circle kept in the character behaviour graph's memory under the key EventCircle.
 * The node and its behaviour both call GetValueFromOperator. Values come only when the operator is
 * an ICharacterBehaviorNodeBehaviour, and any other operator gets null.
 */
using BehaviourNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    using EventCircle;
    using ProjectSchoolNs.CharacterNs;
    using Zennerix.Common;
    /// <summary>
    /// 从Memory获取发生的事件圈
    /// </summary>
    public class GetEventCircleFromCharacterBehaviour : ExecutableNode
    {
        public bool haveEventCircle;
        public CharacterBehaviour.Empty outPutEventCircle;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, port);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetEventCircleFromCharacterBehaviourBehaviour();
        }

        /// <summary>
        /// Port names match the field names through nameof, so renaming haveEventCircle or
        /// outPutEventCircle changes which ports this answers.
        /// </summary>
        static object GetValueFromOperator(INodeOperator nodeOperator, NodePort nodePort)
        {
            if (nodeOperator is ICharacterBehaviorNodeBehaviour characterBehaviorNodeBehaviour)
            {
                DynamicPorperty dynamicPorperty = characterBehaviorNodeBehaviour.CharacterBehaviourGraphBehaviour.Memory;
                switch (nodePort.fieldName)
                {
                    case nameof(haveEventCircle):

                        return dynamicPorperty?.ContainPorperty("EventCircle") ?? false;
                    case nameof(outPutEventCircle):

                        // Null when there is no memory, the key is missing, or the stored value is
                        // not an EventCircleInstanceV2.
                        return dynamicPorperty?.GetPorpertyValue("EventCircle") as EventCircleInstanceV2;
                }
            }

            return null;
        }

        public class GetEventCircleFromCharacterBehaviourBehaviour : GenericExecutableNodeBehaviour<GetEventCircleFromCharacterBehaviour>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetEventCircleFromCharacterBehaviour.GetValueFromOperator(this, nodePort);
            }
        }
    }
}
