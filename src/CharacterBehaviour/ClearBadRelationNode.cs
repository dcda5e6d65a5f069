/*
 * Graph node that removes every relationship link with a negative relation value through
 * RelationshipModule, then continues through outPort.
 */
using Zennerix;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using PlaceFinderTools;
using UnityEngine;
using FrameworkNs;
using XNode;

namespace CharacterBehaviour
{
    public class ClearBadRelationNode : AbstractCharacterBehaviourNode
    {
        public Empty inPort;
        public Empty outPort;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new ClearBadRelationNodeBehaviour();
        }

        public class ClearBadRelationNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ClearBadRelationNode>
        {
            protected override void OnStart()
            {
                base.OnStart();
                // Walks from the end so that, if removal shrinks RelationshipLink during the loop,
                // the entries still to visit keep their indices.
                for (int i = CharacterEntity.CharacterInfo.RelationshipLink.Count - 1; i >= 0; i--)
                {
                    var item = CharacterEntity.CharacterInfo.RelationshipLink[i];
                    // Only values below zero are removed; a relation of exactly 0 is kept.
                    if (item.relation < 0)
                    {
                        Module<ProjectSchoolNs.RelationshipNs.RelationshipModule>.Instance.RemoveRelation(item);
                    }
                }
                OutPutNodeName = nameof(outPort);
                End();
            }

        }
    }

}
