/*
 * Picks at random either the character's main organization or one of its child organizations, and
 * stores that organization's map facility in graph memory under saveMemoryKey. The flow goes to
 * outFind when a facility was stored and to outNotFind otherwise. OnUpdate reruns the selection,
 * and isFind is cleared only by Reset.
 */
using System.Collections.Generic;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;
using UnityEngine.AI;
using XNode;
using Random = UnityEngine.Random;
using ProjectSchoolNs.OrganizationalNs;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using BehaviourNs;

namespace CharacterBehaviour {
    [Node.NodeWidth(300)]
    public class FindSelfAndChildOrganizationPoint : AbstractCharacterBehaviourNode {
        public Empty inNode;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outFind;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outNotFind;
        public string saveMemoryKey;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour) {
            return new FindSelfAndChildOrganizationPointBehaviour();
        }

        public class FindSelfAndChildOrganizationPointBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindSelfAndChildOrganizationPoint>,
            IResettableNodeBehaviour {
            static NavMeshPath path = new NavMeshPath();
            private bool isFind;

            public void Reset() {
                isFind = false;
            }

            protected override void OnStart() {
                // A new candidate list is built on every run. It holds the main organization
                // followed by all of its children. It stays empty when the job has no main
                // organization.
                List<OrganizationBase> findRoomList = new List<OrganizationBase>();

                if (CharacterEntity.Job.MainOrganization != null) {
                    findRoomList.Add((CharacterEntity.Job.MainOrganization.Organization));

                    var childs = CharacterEntity.Job.MainOrganization.Organization.childs;
                    findRoomList.AddRange(childs);
                }
                

                //选择班级或者办公室,

                int selectIndex = Random.Range(0,findRoomList.Count);
                // With an empty list, Random.Range(0, 0) returns 0. The index check then fails, so
                // nothing is stored.
                if (selectIndex < findRoomList.Count && findRoomList[selectIndex] != null) {
                    // Entries that are not Organization instances end as not found, even though
                    // the list holds them.
                    var room = findRoomList[selectIndex] as Organization;
                    if (room != null) {
                        isFind = true;
                        SetMemoryValue(Node.saveMemoryKey, room.MapFacility);
                    }
                }



                End();
            }
            /// <summary>
            /// Repeats the random pick, so each update can store a different facility.
            /// </summary>
            protected override void OnUpdate() {
                OnStart();
            }

            protected override void OnEnd() {
                if (isFind) {
                    OutPutNodeName = "outFind";
                }
                else {
                    OutPutNodeName = "outNotFind";
                }
            }
        }
    }
}
