/*
 * Applies one kind of change to the character, chosen by modifyType, and then passes on through
 * outOnEndWaite. The amount comes from a connected "value" input when there is one, and from the
 * node's value field otherwise. OnStart makes the single change and calls End, so the node
 * finishes within its start step. For custom properties the behaviour works on its own copy of the
 * configured entries, made once in OnInit.
 */
using System;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [Serializable]
    [XNode.Node.NodeWidthAttribute(400)]
    public class ModifyValueNode : ProjectSchoolNs.CharacterNs.BehaviourNs.AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = ConnectionType.Override)]
        public Empty outOnEndWaite;

        /// <summary>
        /// The numbers are explicit and not contiguous. Unity stores an enum field as its number,
        /// so renumbering would change which case saved nodes run. The empty case, and any number
        /// the switch does not handle, changes nothing but still ends the node.
        /// </summary>
        public enum ModifyType
        {
            EffectMoney = 0,
            EffectReputation = 1,
            empty = 2,
            ModifySecondProperty = 4,
            ModifyBaseProperty = 5,
            EffectNature = 6,
            CurrentGroupPriority = 7,
            ModifyTeacherAbility = 9,
            CharacterCustomProperty = 10,
        }
        public ModifyType modifyType;
        public float value;
        public Zennerix.CharacterSystem.BasePropertyType basePropertyType;
        public ProjectSchoolNs.CourseNs.CategoryType secondPropertyType;
        public ProjectSchoolNs.CharacterNs.StaffAbilityType teacherAbilityType;
        public Vector2 Nature;
        ProjectSchoolNs.SchoolNs.MoneyUseType moneyUseType;
        public Zennerix.MissionSystem.AddAndSetCustomProperty[] customPropertyType;

        protected override ProjectSchoolNs.CharacterNs.BehaviourNs.ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ProjectSchoolNs.CharacterNs.BehaviourNs.ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new ModifyValueNodeBehaviour();
        }

        public class ModifyValueNodeBehaviour : ProjectSchoolNs.CharacterNs.BehaviourNs.GenericCharacterBehaviourFlowNodeBehaviour<ModifyValueNode>
        {
            /// <summary>
            /// This is a per-behaviour copy of the node's array, so SetValue on an entry changes
            /// this run's copy rather than the shared node asset. For other modify types it stays
            /// null and is never read.
            /// </summary>
            Zennerix.MissionSystem.AddAndSetCustomProperty[] customPropertyType;
            protected override void OnInit()
            {
                if(Node.modifyType==ModifyType.CharacterCustomProperty)
                    customPropertyType = Sirenix.Serialization.SerializationUtility.CreateCopy( Node.customPropertyType) as Zennerix.MissionSystem.AddAndSetCustomProperty[];
            }
            protected override void OnStart()
            {

                float value = this.GetInputValue("value", Node.value);
                switch (Node.modifyType)
                {
                    case ModifyType.EffectMoney:
                        // The float is cast to int, which truncates toward zero: 12.7 gives 12 and
                        // -3.9 gives -3.
                        CharacterEntity.EffectMoney((int)value, Node.moneyUseType);
                        break;
                    case ModifyType.ModifySecondProperty:
                        var student = CharacterEntity.Job as ProjectSchoolNs.CharacterNs.Student;
                        if (student != null)
                        {
                            // A character whose job is not a student is skipped without any
                            // change.
                            student.AddKnowledgeAndShowIcon(Node.secondPropertyType, value);
                        }
                        break;
                    case ModifyType.ModifyBaseProperty:
                        CharacterEntity.ModifyBaseProperty(value, Node.basePropertyType);
                        break;
                    case ModifyType.EffectNature:
                        // Only the Nature vector is used here; the input value is ignored.
                        CharacterEntity.ModifyNature(Node.Nature);
                        break;
                    case ModifyType.CurrentGroupPriority:
                        // This sets the priority of the running graph behaviour, not a character
                        // stat.
                        CharacterBehaviourGraphBehaviour.Priority = value;
                        break;
                    case ModifyType.ModifyTeacherAbility:
                        if (CharacterEntity.CharacterInfo.Job is ProjectSchoolNs.CharacterNs.Teacher)
                        {
                            ((ProjectSchoolNs.CharacterNs.Teacher)CharacterEntity.CharacterInfo.Job).ModifyStaffAbility(value, Node.teacherAbilityType);
                        }
                        break;
                    case ModifyType.CharacterCustomProperty:
                        if (customPropertyType != null)
                        {
                            foreach (var item in customPropertyType)
                            {
                                if (item != null)
                                {
                                    float inputValue;
                                    // Only a connected input overwrites each entry's value;
                                    // without one, every entry runs with the value stored in it.
                                    // The value written is the one read at the top of OnStart.
                                    if(this.TryGetInputValue("value",out inputValue))
                                    {
                                        item.SetValue(value);
                                    }
                                    item.Invoke(CharacterEntity);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                End();
            }
            protected override void OnEnd()
            {
                OutPutNodeName = "outOnEndWaite";
            }
        }
    }
}
