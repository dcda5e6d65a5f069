/*
 * Picks one of several connected input values by weight. Each entry of RandomProbabilityList is a
 * weight paired with a dynamic input port named after the list field, a space and the index. The
 * helper gathers both, asks ProbabilityTool.GetCurOne for an index, and returns that port's value.
 */
using BehaviourNs;
using Zennerix.CharacterSystem;
using UnityEngine;
using UnityEngine.Serialization;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(350)]
    public class RandomObject_Input : ExecutableNode
    {
        public PlayCharacterAnimation outValue;
        /// <summary>
        /// Lets data saved under the former name AnimationList load here.
        /// </summary>
        [FormerlySerializedAs("AnimationList")]
        public float[] RandomProbabilityList;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new RandomObject_InputBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, RandomObject_Input node)
        {
            var objArray = new object[node.RandomProbabilityList.Length];
            var probabilityArray = new float[node.RandomProbabilityList.Length];
            for (int i = 0; i < node.RandomProbabilityList.Length; i++)
            {
                probabilityArray[i] = node.RandomProbabilityList[i];
                
                // For index 2 this reads the port named "RandomProbabilityList 2".
                objArray[i] = nodeOperator.GetInputValue<object>($"{nameof(node.RandomProbabilityList)} {i}");
            }

            var cur = ProbabilityTool.GetCurOne(probabilityArray);
            return objArray[cur];
        }

        public class RandomObject_InputBehaviour : GenericExecutableNodeBehaviour<RandomObject_Input>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return RandomObject_Input.GetValueFromOperator(this, Node);
            }
        }
    }
}
