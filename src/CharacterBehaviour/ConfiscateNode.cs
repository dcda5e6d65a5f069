/*
 * When the node starts, it gathers the characters near the acting character. It checks them in
 * list order and stops at the first student whose bag holds any contraband. That student loses
 * every contraband item, gets the configured behaviour group, and the node leaves through
 * outSucceed. If no such student is found it leaves through outFail. The search, the removal and
 * End all happen inside OnStart, so the node finishes in the call that starts it.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterBehaviour
{
    [XNode.Node.NodeWidth(300)]
    public class ConfiscateNode : AbstractCharacterBehaviourNode
    {
        public Empty inPort;
        public Empty outSucceed;
        public Empty outFail;

        /// <summary>
        /// Horizontal search size, passed as both the x and z of the area vector, with y set to 0.
        /// </summary>
        public float range;
        [CharacterBehaviourSelecter]
        public long studentBehaviour;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new ConfiscateNodeBehaviour();
        }

        public class ConfiscateNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ConfiscateNode>
        {
            protected override void OnStart()
            {
                base.OnStart();
                // The pooled list is only borrowed for this using block, so nothing taken from it
                // should be kept past the block.
                using (var nearbyCharactersPool = CollectionPool.GetCollectionScope<List<CharacterEntity>>())
                {
                    Module<CharacterModule>.Instance.GetNearbyCharacter(CharacterEntity.Position
                                                                      , new Vector3(Node.range, 0, Node.range)
                                                                      , nearbyCharactersPool.Collection
                                                                      , 10);

                    // Fail is the default, and only a student found with contraband switches the
                    // port to success.
                    OutPutNodeName = nameof(outFail);
                    foreach (var nb in nearbyCharactersPool.Collection)
                    {
                        if (nb.Job is Student)
                        {
                            bool found = false;
                            // Walks the bag backward so that removing an item does not shift the
                            // indices still to be visited. Every contraband item is removed, not
                            // just the first.
                            for (int i = nb.BagItem.Count - 1; i >= 0; i--)
                            {
                                if (nb.BagItem[i].template.isContraband)
                                {
                                    nb.RemoveBagItem(nb.BagItem[i], false);
                                    found = true;
                                }
                            }

                            if (found)
                            {
                                nb.AddBehaviourGroupById(Node.studentBehaviour);
                                OutPutNodeName = nameof(outSucceed);
                                // Stops at the first student who had contraband, so at most one
                                // student is affected per run.
                                break;
                            }
                        }
                    }
                    End();
                }
            }
        }
    }
}
