/*
 * Returns the object from one weighted entry of RandomObjectList, with each tuple's float serving
 * as the weight.
 */
using Zennerix.CharacterSystem;
using UnityEngine.Serialization;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(350)]
    public class RandomObject : ValueGetNodeBase
    {
        public PlayCharacterAnimation outValue;

        /// <summary>
        /// Lets data saved under the old name AnimationList load into this field.
        /// </summary>
        [FormerlySerializedAs("AnimationList")]
        public (float , object)[] RandomObjectList;

        private static System.Func<(float , object), float> getP = t => t.Item1;

        protected override object OnGetValue(NodePort port)
        {
            return ProbabilityTool.GetCurOne(RandomObjectList, getP).Item2;
        }
        
        // 用于测试的方法
        public object test()
        {
            // OnGetValue ignores its port, so null is accepted.
            return OnGetValue(null);
        }
    }
}
