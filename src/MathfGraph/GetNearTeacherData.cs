/*
 * Tells a character behaviour graph whether any teacher stands within FindSize of the behaviour's
 * CharacterEntity. The behaviour takes a list from CollectionPool's scope, fills it with nearby
 * characters from CharacterModule and scans for the teacher job type, returning a bool for any
 * port.
 */
using UnityEngine;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using XNode;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using FrameworkNs.PoolNs;

namespace MathfGraph
{
    [XNode.Node.NodeWidth(300)]
    public class GetNearTeacherData : AbstractCharacterBehaviourNode
    {
        public bool NearTeacher;
        public Vector3Int FindSize;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GetNearTeacherDataBehaviour();
        }
        public class GetNearTeacherDataBehaviour : GeneraicCharacterBehaviourNodeBehaviour<GetNearTeacherData>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                // The list lives only inside this using block; only the bool result leaves it.
                using (var scope = CollectionPool.GetCollectionScope<List<CharacterEntity>>())
                {
                    Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.GetNearbyCharacter(CharacterEntity.Position, Node.FindSize, scope.Collection);
                    bool havt = false;
                    foreach (var c in scope.Collection)
                    {
                        if (c.CharacterInfo.Job.JobType == CharacterJobType.teacher)
                        {
                            havt = true;
                            // One teacher is enough, so the scan stops at the first.
                            break;
                        }
                    }

                    return havt;

                }


            }
        }
    }

}
