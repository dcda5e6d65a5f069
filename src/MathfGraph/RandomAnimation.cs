/*
 * Returns the animation from one entry of AnimationList, picked by ProbabilityTool.GetCurOne with
 * each tuple's float as its weight.
 */
using Zennerix.CharacterSystem;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(350)]
    public class RandomAnimation : ValueGetNodeBase
    {
        public PlayCharacterAnimation outValue;

        public (float, PlayCharacterAnimation)[] AnimationList;
        /// <summary>
        /// Static delegate cached once and reused on every call.
        /// </summary>
        private static System.Func<(float, PlayCharacterAnimation), float> getP = t => t.Item1;

        protected override object OnGetValue(NodePort port)
        {
            return ProbabilityTool.GetCurOne(AnimationList, getP).Item2;
        }
    }
}
