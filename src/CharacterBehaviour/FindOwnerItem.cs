/*
 * Checks the items a character owns and picks the first one that matches a rule: a given item id,
 * a shared function type flag, or one of the item ids used by a course stored in graph memory. A
 * match is written to memory under memoryKey and the flow leaves through outFind. If nothing
 * matches, it leaves through outNotFind. The whole search runs inside OnStart, and the node ends
 * there.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using Sirenix.OdinInspector;
using UnityEngine;
using XNode;
using MapModule = ProjectSchoolNs.WorldNs.MapModule;
using Random = UnityEngine.Random;

namespace CharacterBehaviour{
    // 寻找节点
    public class FindOwnerItem : AbstractCharacterBehaviourNode{
        public Empty inNode;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outFind;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outNotFind;

        public enum FindType{
            byItem,
            byType,
            byCurrentCourse,
        }

        public FindType findType;

        [SerializeField] private Zennerix.GameItemSystem.GameItemSelfUseFuncationType type;

        [SerializeField, Obsolete] private GameItem itemTemplete;

        [SerializeField] private long itemId;
        public string courseKey = "Course";
        public string memoryKey;


        /// <summary>
        /// Older data that only set the obsolete item template gets its id copied into itemId. This
        /// happens only while itemId is still 0, so an id that was already set is kept.
        /// </summary>
        protected override void OnAfterDeserialize(){
            base.OnAfterDeserialize();
            if (itemId == 0 && itemTemplete){
                itemId = itemTemplete.Id;
            }
        }

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour){
            return new FindOwnerItemBehaviour();
        }

        public class FindOwnerItemBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindOwnerItem>{
            protected override void OnStart(){
                switch (Node.findType){
                    case FindType.byItem:
                        // Returns the first owned item whose template id equals itemId, in the
                        // order OwnerItem lists them.
                        foreach (var i in CharacterEntity.OwnerItem){ 
                            if (i.template.Id == Node.itemId){
                                OutPutNodeName = "outFind";
                                SetMemoryValue(Node.memoryKey, i);
                                End();
                                return;
                            }
                        }

                        break;
                    case FindType.byType:
                        foreach (var i in CharacterEntity.OwnerItem){
                            // The type is treated as flags. An item matches when its template type
                            // shares at least one bit with the node's type. A node type of 0
                            // matches nothing.
                            if ((Node.type & i.template.type) == 0){
                                continue;
                            }

                            OutPutNodeName = "outFind";
                            SetMemoryValue(Node.memoryKey, i);
                            End();
                            return;
                        }

                        break;
                    case FindType.byCurrentCourse:
                        // Course ids are checked in the order of UseItemIds. An earlier id the
                        // character owns wins over later ones. A missing course or a null id list
                        // ends as not found.
                        var course = GetMemoryValue(Node.courseKey, (Course)null);
                        if (course && course.UseItemIds != null){
                            foreach (var id in course.UseItemIds){
                                foreach (var i in CharacterEntity.OwnerItem){
                                    if (i.template.Id == id){
                                        OutPutNodeName = "outFind";
                                        SetMemoryValue(Node.memoryKey, i);
                                        End();
                                        return;
                                    }
                                }
                            }
                        }

                        break;
                }

                // Every path that matches returns early, so reaching this line means nothing
                // matched.
                OutPutNodeName = "outNotFind";
                End();
            }
        }
    }
}
