/*
 * Outputs the element count of the ICollection on the collection input port as a boxed int, or 0
 * when the input is null.
 */
using BehaviourNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using System.Collections;
using UnityEngine;
using XNode;
namespace MathfGraph
{
    /*
 * 获取collection情報
 */
    public class GetCollectionCountNode : MissionMathNodeBase
    {
        public bool collection;
        public float count;

        protected override object OnGetValue(NodePort port)
        {
            return base.GetInputValue<ICollection>("collection", null)?.Count ?? 0;
        }
        
    }
}
