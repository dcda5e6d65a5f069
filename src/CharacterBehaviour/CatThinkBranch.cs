/*
 * Chooses a cat's next activity. Non-cats go straight to other. For cats, each need is paired with
 * one minus its physiological value, fondle and other get fixed numbers, and ProbabilityTool picks
 * one of the pairs. The chosen string becomes the output port name, so every string must match an
 * output field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CharacterNs;

namespace CharacterBehaviour
{
    [NodeWidth(500)]
    public class CatThinkBranch : AbstractCharacterBehaviourNode
    {

        public Empty inNode;

        [Output(connectionType = ConnectionType.Override)]
        public Empty food;
        [Output(connectionType = ConnectionType.Override)]
        public Empty sleep;
        [Output(connectionType = ConnectionType.Override)]
        public Empty play;
        [Output(connectionType = ConnectionType.Override)]
        public Empty poo;
        [Output(connectionType = ConnectionType.Override)]
        public Empty fondle;
        [Output(connectionType = ConnectionType.Override)]
        public Empty other;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CatThinkBranchBehaviour();
        }
        public class CatThinkBranchBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CatThinkBranch>
        {
            /// <summary>
            /// Status text reported for this node while it runs.
            /// </summary>
            protected override string OnGetState()
            {
                return "猫猫思考接下来做什么";
            }
            protected override void OnStart()
            {
                if (CharacterEntity.Job.JobType != CharacterJobType.cat)
                {
                    OutPutNodeName = "other";
                    End();
                    return;
                }

                CatPhysiologicalProperty prop = CharacterEntity.GetCharacterCustomProperty<CatPhysiologicalProperty>(CharacterCustomPropertyType.CatPhysiologicalProperty);
                // The list comes from CollectionPool through a disposable scope, so it is only
                // used inside this block.
                using (var scope = CollectionPool.GetCollectionScope<List<(float, string)>>())
                {
                    List<(float, string)> list = scope.Collection;

                    // Lower property values give larger numbers: Hunger 0.2 gives food 0.8, the
                    // same as other's fixed 0.8.
                    list.Add((1 - prop.Hunger, "food"));
                    list.Add((1 - prop.Intestinal, "poo"));
                    list.Add((1 - prop.Entertainment, "play"));
                    list.Add((1 - prop.Sleep, "sleep"));
                    list.Add((0.3f, "fondle"));
                    list.Add((0.8f, "other"));

                    // Sorting by name gives a fixed order (fondle, food, other, play, poo, sleep)
                    // whatever the insertion order above.
                    list.Sort((a, b) => { return a.Item2.CompareTo(b.Item2); });

                    string next = ProbabilityTool.ProbabilityRandomGetElement(list);
                    OutPutNodeName = next;
                    End();
                }
            }

        }
    }

}
