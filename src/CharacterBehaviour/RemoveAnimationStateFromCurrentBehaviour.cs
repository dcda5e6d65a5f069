/*
 * Removes one animation state entry, built from addState and weight, from the graph behaviour's
 * OverwrideAnimationState collection, then continues through outNode. Removal uses that
 * collection's own Remove with a freshly built item, so it takes effect only if the collection
 * treats that item as equal to one it holds.
 */
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;
using UnityEngine;

namespace CharacterBehaviour
{
    public class RemoveAnimationStateFromCurrentBehaviour : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public Empty outNode;
        
        public CharacterAnimationState addState;
        public float weight;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new RemoveAnimationStateFromCurrentBehaviourBehaviour();
        }

        public class RemoveAnimationStateFromCurrentBehaviourBehaviour: GenericCharacterBehaviourFlowNodeBehaviour<RemoveAnimationStateFromCurrentBehaviour>
        {
            protected override void OnStart()
            {
                // A null or empty collection is skipped, and the node still ends.
                if (CollectionUtility.IsNotNullOrEmpty(CharacterBehaviourGraphBehaviour.OverwrideAnimationState))
                {
                    var item = new CharacterAnimationStateWeight();
                    item.State = Node.addState;
                    // Both State and Weight are set on the item used for removal, so the weight
                    // configured here has to line up with the stored entry.
                    item.Weight = Node.weight;
                    CharacterBehaviourGraphBehaviour.OverwrideAnimationState.Remove(item);
                }
                
                End();
            }

            /// <summary>
            /// An update re-runs the removal and ends again.
            /// </summary>
            protected override void OnUpdate()
            {
                OnStart();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outNode);
            }
        }
    }
}
