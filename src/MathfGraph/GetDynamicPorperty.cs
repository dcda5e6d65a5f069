/*
 * Reads a value from the character's DynamicPorperty memory under MemeryKey, answering per port.
 * haveMemery tells whether the key exists, and outputMemery gives the stored value. Both the node
 * and its runtime behaviour route to GetValueFromOperator.
 */
using BehaviourNs;
using Zennerix.Common;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    /// <summary>
    /// 获取自定义memery
    /// </summary>
    public class GetDynamicPorperty : ExecutableNode
    {
        public string MemeryKey;
        public bool haveMemery;
        public CharacterBehaviour.Empty outputMemery;


        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetDynamicPorpertyBehaviour();
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, GetDynamicPorperty node, NodePort nodePort)
        {

            DynamicPorperty memery = CharacterBehaviorUtility.GetMemory(nodeOperator);

            // Without a memory, haveMemery is false and outputMemery is null; any other port also
            // returns null.
            switch (nodePort.fieldName)
            {
                case "haveMemery":

                    return memery?.ContainPorperty(node.MemeryKey) ?? false;

                case "outputMemery":
                    return memery?.GetPorpertyValue(node.MemeryKey);
            }

            return null;
        }

        public class GetDynamicPorpertyBehaviour : GenericExecutableNodeBehaviour<GetDynamicPorperty>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetDynamicPorperty.GetValueFromOperator(this, Node, nodePort);
            }
        }

    }
}
