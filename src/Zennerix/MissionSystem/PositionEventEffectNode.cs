/*
 * Mission node that runs its effect at the effectPosition input, or at the field value when
 * nothing is connected, using the node's fixed range.
 */
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    //在任意位置，触发一个效果
    public class PositionEventEffectNode : MissionActionNode
    {
        public Vector3 effectPosition;
        public PositionEventEffect effect;
        public float range;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var resultEffectPostion = this.GetInputValue("effectPosition", this.effectPosition);
            effect.Invoke(resultEffectPostion, this.range);
        }
    }
}
