/*
 * Applies per-character effects to the members of chosen job slots inside child organizations. The
 * abstract base decides which children qualify by the allOrganiztaiion flag or by template id. It
 * asks the subclass for the relevant job slots through GetJobSlot and applies AddCharacterEffect
 * to every current member. It then subscribes to each slot's hire and fire events so later members
 * gain or lose the effect. Disabling runs the same path in reverse. Each subclass only chooses
 * slots and decides what one character gains, such as a fee, study, salary, satisfaction, tag or
 * club-ability change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TagBuffNs;
using FrameworkNs.Serializtion;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.Management
{
    [Serializable]
    public abstract class CharacterAddition : ManagementCoreInstance, ISerializationCallbackReceiver
    {
        [Obsolete]
        [SerializeField, HideInInspector]
        private string[] templete;

        public bool allOrganiztaiion;
        [OrganizationSelector]
        public long[] templeteIds;


        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Copies the obsolete string ids into templeteIds through Utilities.ConvertGuid2Int64, but
        /// only when templeteIds is null or empty.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (templeteIds == null || templeteIds.Length == 0)
            {
                if (templete != null && templete.Length != 0)
                {
                    templeteIds = templete.Select(Utilities.ConvertGuid2Int64).ToArray();
                }
            }
        }

        /// <summary>
        /// Subclasses return the slots whose members should be affected. The default null makes
        /// SetOrganizationEffectEnable stop after calling the base method.
        /// </summary>
        public virtual List<JobSlot> GetJobSlot(OrganizationBase obj)
        {
            return null;
        }

        /// <summary>
        /// The allOrganiztaiion path does not check that obj is an Organization, so the subclass's
        /// GetJobSlot must handle other types. The template path requires an Organization whose
        /// TemplateId matches. A duplicated id runs SetOrganizationEffectEnable again, which
        /// subscribes the handlers a second time.
        /// </summary>
        public override void EnableEffect(OrganizationBase obj)
        {
            if (allOrganiztaiion)
            {
                SetOrganizationEffectEnable(obj);
                return;
            }
            if (templeteIds != null)
                foreach (var temp in templeteIds)
                {
                    if (obj is Organization aaa && obj.TemplateId == temp)
                    {
                        SetOrganizationEffectEnable(obj);

                    }
                }
        }


        /// <summary>
        /// Subscribes to each slot and then applies the effect to the members already in it.
        /// Without the member loop, characters hired before enabling would never receive the
        /// effect.
        /// </summary>
        private void SetOrganizationEffectEnable(OrganizationBase obj)
        {
            base.EnableEffect(obj);

            var temp2 = GetJobSlot(obj);

            if (temp2 == null) return;
            foreach (var item in temp2)
            {
                item.OnAddCharacter += AddCharacterEffect;
                item.OnFireCharacter += RemoveCharacterEffect;
                foreach (var item_ in item.GetMembers())
                {
                    AddCharacterEffect(item_);
                }
            }
        }

        /// <summary>
        /// Removes the effect from current members first and unsubscribes afterwards. Every member
        /// that received the effect through enable or a later hire then loses it exactly through
        /// this loop.
        /// </summary>
        private void SetOrganizationEffectDisable(OrganizationBase obj)
        {
            base.DisableEffect(obj);
            var temp2 = GetJobSlot(obj);

            if (temp2 == null) return;
            foreach (var item in temp2)
            {
                foreach (var item_ in item.GetMembers())
                {
                    RemoveCharacterEffect(item_);
                }

                item.OnAddCharacter -= AddCharacterEffect;
                item.OnFireCharacter -= RemoveCharacterEffect;
            }
        }


        /// <summary>
        /// These hooks do nothing by default. Subclasses override them to change one character, and
        /// each override calls base first.
        /// </summary>
        public virtual void AddCharacterEffect(CharacterEntity obj)
        {
        }

        public virtual void RemoveCharacterEffect(CharacterEntity obj)
        {
        }

        public override void DisableEffect(OrganizationBase obj)
        {
            if (allOrganiztaiion)
            {
                SetOrganizationEffectDisable(obj);
                return;
            }
            if (templeteIds != null)
                foreach (var temp in templeteIds)
                {
                    if (obj is Organization aaa && obj.TemplateId == temp)
                    {
                        SetOrganizationEffectDisable(obj);
                    }
                }
        }
    }

    /// <summary>
    /// Affects only Class organizations through their ClassMember slot. For any other organization
    /// GetJobSlot returns null, so nothing is applied.
    /// </summary>
    [Serializable]
    public class StudentFeeAddition : CharacterAddition
    {
        public MathIntPropertyModifier modifyer;

        public override List<JobSlot> GetJobSlot(OrganizationBase obj)
        {
            if (obj is Class cc) return new () { cc.ClassMember };

            return null;
        }

        public override void AddCharacterEffect(CharacterEntity obj)
        {
            base.AddCharacterEffect(obj);
            // Characters whose Job is not Student are left unchanged, both when added and when
            // removed.
            if (obj.Job is Student ss)
            {
                ss.feeAddtion.RegisterModifier(modifyer);
            }
        }

        public override void RemoveCharacterEffect(CharacterEntity obj)
        {
            base.RemoveCharacterEffect(obj);
            if (obj.Job is Student ss)
            {
                ss.feeAddtion.UnregisterModifier(modifyer);
            }
        }
    }

    [Serializable]
    public class StudyEfficiencyAddition : CharacterAddition
    {
        public MathFloatPropertyModifier modifyer;

        public override List<JobSlot> GetJobSlot(OrganizationBase obj)
        {
            if (obj is Class cc) return new() { cc.ClassMember };

            return null;
        }

        public override void AddCharacterEffect(CharacterEntity obj)
        {
            base.AddCharacterEffect(obj);
            if (obj.Job is Student ss)
            {
                ss.AppendStudyEfficiency
                    .RegisterModifier(modifyer);
            }
        }

        public override void RemoveCharacterEffect(CharacterEntity obj)
        {
            base.RemoveCharacterEffect(obj);
            if (obj.Job is Student ss)
            {
                ss.AppendStudyEfficiency
                    .UnregisterModifier(modifyer);
            }
        }
    }

    /// <summary>
    /// Multiplies staff salary for members of the named job slot, or of every slot when
    /// SelectallJobSlot is set.
    /// </summary>
    [Serializable]
    public class TeacherSalaryAddition : CharacterAddition
    {
        public MathFloatPropertyModifier modifyer;
        public string jobSlotName;
        public bool SelectallJobSlot;

        public override List<JobSlot> GetJobSlot(OrganizationBase obj)
        {
            // Always returns a list, which is empty for non-Organization objects or when no key
            // matches. The enable and disable loops then simply do nothing.
            List<JobSlot> tempRes = new List<JobSlot>();
            if (obj is Organization cc)
            {
                foreach (var item in cc.JobSlotDict)
                {
                    // For example, with jobSlotName "A" and SelectallJobSlot false, a JobSlotDict
                    // with keys "A" and "B" yields only the "A" slot.
                    if (SelectallJobSlot || jobSlotName == item.Key)
                    {
                        tempRes.Add(item.Value);
                    }
                }
            }

            return tempRes;
        }

        public override void AddCharacterEffect(CharacterEntity obj)
        {
            base.AddCharacterEffect(obj);
            // Only characters whose Job is Staff get the salaryMul modifier; other members of the
            // slot are ignored.
            if (obj.Job is Staff ss)
            {
                ss.salaryMul.RegisterModifier(modifyer);
            }
        }

        public override void RemoveCharacterEffect(CharacterEntity obj)
        {
            base.RemoveCharacterEffect(obj);
            if (obj.Job is Staff ss)
            {
                ss.salaryMul.UnregisterModifier(modifyer);
            }
        }
    }

    [Serializable]
    public class CharacterSatAddition : CharacterAddition
    {
        public string jobSlotName;
        public SuitableGroupType SuitableGroupType;
        public bool SelectallJobSlot;
        public SatisfactionModifyerSelecter modifyer;

        public float satValue;
        public SerializableTuple<FamilyCircumstancesType, float>[] satisfactionLevels;

        /// <summary>
        /// Adds a group-type filter on top of the name filter. When SuitableGroupType is None, no
        /// slot is returned at all. For example, with SuitableGroupType X, a name-matched slot of
        /// type X or of type None is kept, while a slot of another type is dropped.
        /// </summary>
        public override List<JobSlot> GetJobSlot(OrganizationBase obj)
        {
            List<JobSlot> tempRes = new List<JobSlot>();
            if (obj is Organization cc)
            {
                foreach (var item in cc.JobSlotDict)
                {
                    if (SelectallJobSlot || jobSlotName == item.Key)
                    {
                        if (SuitableGroupType != SuitableGroupType.None)
                        {
                            if (SuitableGroupType == item.Value.SuitableGroupType ||
                                item.Value.SuitableGroupType == SuitableGroupType.None)
                            {
                                tempRes.Add(item.Value);
                            }
                        }
                    }
                }
            }

            return tempRes;
        }

        public override void AddCharacterEffect(CharacterEntity obj)
        {
            base.AddCharacterEffect(obj);

            // When satisfactionLevels has entries, satValue is ignored. A character whose family type
            // has no entry gets no modifier, and only the first matching entry is used.
            if (satisfactionLevels != null && satisfactionLevels.Length > 0)
            {
                foreach (var item in satisfactionLevels)
                {
                    if (item.item1 == obj.CharacterInfo.FamilyCircumstancesType)
                    {
                        obj.SetSatisfactionMdify(modifyer, item.item2);
                        break;
                    }
                }
            }
            else
                obj.SetSatisfactionMdify(modifyer, satValue);
        }

        public override void RemoveCharacterEffect(CharacterEntity obj)
        {
            // Removes the satisfaction modifier by the modifyer key alone, so it undoes whichever
            // value AddCharacterEffect chose from satValue or satisfactionLevels.
            base.RemoveCharacterEffect(obj);
            obj.RemoveSatisfactionModifyer(modifyer);
        }
    }

    [Serializable]
    public class CharacterTagAddition : CharacterAddition
    {
        public string jobSlotName;
        public bool SelectallJobSlot;
        [TagSelecter]
        public long tag;

        /// <summary>
        /// Selects slots by jobSlotName, or all of them when SelectallJobSlot is set. Each member
        /// of a selected slot gets the tag on hire and loses it on fire or disable.
        /// </summary>
        public override List<JobSlot> GetJobSlot(OrganizationBase obj)
        {
            List<JobSlot> tempRes = new List<JobSlot>();
            if (obj is Organization cc)
            {
                foreach (var item in cc.JobSlotDict)
                {
                    if (SelectallJobSlot || jobSlotName == item.Key)
                    {
                        tempRes.Add(item.Value);
                    }
                }
            }

            return tempRes;
        }

        public override void AddCharacterEffect(CharacterEntity obj)
        {
            base.AddCharacterEffect(obj);

            obj.AddTag(tag);
        }

        public override void RemoveCharacterEffect(CharacterEntity obj)
        {
            base.RemoveCharacterEffect(obj);

            obj.RemoveTag(tag);
        }
    }
    
    /// <summary>
    /// Targets only the member slot of the organization's ClubWidget module. Organizations without
    /// that module return null and are left unchanged.
    /// </summary>
    [Serializable]
    public class AddOnClubJoinTriggerEffect: CharacterAddition
    {
        public MathFloatPropertyModifier modifyer;

        public override List<JobSlot> GetJobSlot(OrganizationBase obj)
        {
            if (obj is Organization cc)
            {
                if (cc.TryGetModule(out ClubWidget w))
                {
                    return new() {w.memberJobslot};
                }
            }

            return null;
        }

        public override void AddCharacterEffect(CharacterEntity obj)
        {
            base.AddCharacterEffect(obj);

            if (obj.Job is Student ss)
            {
                // The property is created on demand in both add and remove, so RegisterModifier
                // and UnregisterModifier always have a Property<float> to act on.
                if (ss.clubAbilityAddtion == null)
                {
                    ss.clubAbilityAddtion = new Property<float>();
                }

                ss.clubAbilityAddtion .RegisterModifier(modifyer);
            }
        }

        public override void RemoveCharacterEffect(CharacterEntity obj)
        {
            base.RemoveCharacterEffect(obj);

            if (obj.Job is Student ss)
            {
                if(ss.clubAbilityAddtion == null)
                {
                    ss.clubAbilityAddtion = new Property<float>();
                }
                ss.clubAbilityAddtion.UnregisterModifier(modifyer);
            }
        }
    }
}
