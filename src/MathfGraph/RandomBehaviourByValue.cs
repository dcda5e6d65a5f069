/*
 * Chooses a character behaviour id whose weight depends on an input value. Each RandomList entry
 * carries a curve; the helper evaluates every curve at the value, uses the results as weights, and
 * returns the behaviourId of the entry ProbabilityTool.GetCurOne picks. The node and its runtime
 * behaviour share this helper.
 */
using System;
using BehaviourNs;
using CharacterBehaviour;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(350)]
    public class RandomBehaviourByValue : ExecutableNode
    {
        public float value;
        public CharacterBehaviourGroupV2 outValue;

        public WeightByValue[] RandomList;

        [Serializable]
        public struct WeightByValue
        {
            public AnimationCurve AnimationCurveByValue;

            [CharacterBehaviourSelecter] public long behaviourId;
        }
        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new RandomBehaviourByValueBehaviour();
        }

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOper(this, this);
        }

        private static long GetValueFromOper(INodeOperator nodeOperator, RandomBehaviourByValue randomBehaviourByValue)
        {
            var value = nodeOperator.GetInputValue("value", randomBehaviourByValue.value);
            // Weights are rebuilt on every call because they change with value; a null RandomList
            // throws here.
            var probabilityArray = new float[randomBehaviourByValue.RandomList.Length];
            for (int i = 0; i < randomBehaviourByValue.RandomList.Length; i++)
            {
                // With value 0.5 and curves giving 0.2 and 0.6, the weights are [0.2, 0.6], so the
                // second entry carries the larger weight.
                var p = randomBehaviourByValue.RandomList[i].AnimationCurveByValue.Evaluate(value);
                probabilityArray[i] = p;
            }

            var cur = ProbabilityTool.GetCurOne(probabilityArray);
            return randomBehaviourByValue.RandomList[cur].behaviourId;
        }

        public class RandomBehaviourByValueBehaviour : GenericExecutableNodeBehaviour<RandomBehaviourByValue>
        {
            private long behaviourId;

            protected override object OnGetValue(NodePort nodePort)
            {
                // The last picked id is kept in the behaviour's field before it is returned.
                behaviourId = GetValueFromOper(this, Node);
                return behaviourId;
            }
        }
        
        // 用于测试的方法
        public object test()
        {
            return GetValue(null);
        }
    }
}
