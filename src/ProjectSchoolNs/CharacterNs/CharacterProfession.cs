/*
 * Abstract base for a character's job. It binds to one entity through Setup and Shutdown. It holds
 * up to one JobSlot per JobNumber, and SetJobSlot updates this map and then fires a virtual hook
 * and an event. Subclasses supply name, type, schedule, mark and optionally icons and abilities.
 * The shared helpers turn slots into names, sitting slots and ability texts.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Assertions;
using ProjectSchoolNs.ScheduleNs;
using Zennerix.Map;
using ProjectSchoolNs.AssetNs;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public abstract class CharacterProfession
    {
        public const int JobNumberCount = 3;

        /// <summary>
        /// The capacity matches JobNumberCount. The comparer comes from the enum utility rather
        /// than the default one.
        /// </summary>
        protected Dictionary<JobNumber, JobSlot> jobSlotDict = new Dictionary<JobNumber, JobSlot>(JobNumberCount, FrameworkNs.UtilitiesNs.EnumUtility.GetEqualityComparer<JobNumber>());

        protected bool isSetup;

        protected CharacterEntity characterEntity;

        public event Action<JobNumber> JobSlotChanged;

        public Dictionary<JobNumber, JobSlot> JobSlotDict => jobSlotDict;

        public CharacterEntity CharacterEntity => characterEntity;
        /// <summary>
        /// MainJobSlot and MainOrganization read the same Main slot. SubOrganization reads the Dorm
        /// slot.
        /// </summary>
        public JobSlot MainJobSlot => jobSlotDict.TryGetValue(JobNumber.Main, out var jobslot) ? jobslot : null;
        public JobSlot MainOrganization => jobSlotDict.TryGetValue(JobNumber.Main, out var jobslot) ? jobslot : null;
        public JobSlot ClubOrganization => jobSlotDict.TryGetValue(JobNumber.Club, out var jobslot) ? jobslot : null;
        public JobSlot SubOrganization => jobSlotDict.TryGetValue(JobNumber.Dorm, out var jobslot) ? jobslot : null;
        
        public abstract ScheduleInstance BaseSchedule { get; }

        #region WORK

        [PostI18nText]
        public abstract string JobName { get; }

        public abstract SceneIconElementGroup GetDefualtMark();

        public abstract CharacterJobType JobType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
        }

        public virtual UnityEngine.Sprite GetJobIcon(SpriteTable.Size size = SpriteTable.Size.small) => null;
        public virtual UnityEngine.Sprite portraitBG => null;

        public virtual Property<float> ManagingAbility => null;

        public virtual bool TryGetAbility(StaffAbilityType type, out Property<float> ability)
        {
            ability = null;
            return false;
        }

        /// <summary>
        /// Returns 0 when the profession has no ability of that type. The base TryGetAbility never
        /// has one.
        /// </summary>
        public float GetAbilityValueFromType(StaffAbilityType type)
        {
            if (!TryGetAbility(type, out var ability)) return 0;
            return ability.Value;
        }

        /// <summary>
        /// Floors rather than rounds: 3.9 gives "3" and -0.5 gives "-1".
        /// </summary>
        public static string AbilityValueToString(float value) => Mathf.FloorToInt(value).ToString();
        public string GetAbilityValueText(StaffAbilityType type) => AbilityValueToString(GetAbilityValueFromType(type));

        #endregion

        public virtual bool UseGenericSerialization => true;

        /// <summary>
        /// Stores the entity before OnSetup so overrides can use it, then clears the entity's mark.
        /// </summary>
        public void Setup(CharacterEntity characterEntity)
        {
            this.characterEntity = characterEntity;
            OnSetup();
            isSetup = true;

            characterEntity.SetCharacterMark(null);
        }

        public void Shutdown()
        {
            OnShutdown();
            isSetup = false;
        }

        /// <summary>
        /// Maps Main, Club and Dorm to their slots. Any other number, or a missing slot, yields
        /// null.
        /// </summary>
        public InteractiveSlot GetSitSlot(JobNumber type)
        {
            JobSlot organizationItem = null;
            switch (type)
            {
                case JobNumber.Main:
                    organizationItem = MainOrganization; break;
                case JobNumber.Club:
                    organizationItem = ClubOrganization; break;
                case JobNumber.Dorm:
                    organizationItem = SubOrganization; break;
            }
            return organizationItem?.Organization.GetSit(organizationItem, characterEntity);
        }

        public bool TryGetJobName(JobNumber jobNumber, out string jobName)
        {
            if (jobSlotDict.TryGetValue(jobNumber, out var jobSlot))
            {
                jobName = GetDisplayJobName(jobNumber, jobSlot);
                return true;
            }

            jobName = null;
            return false;
        }

        public string GetJobNameOrDefault(JobNumber jobNumber)
        {
            if (!jobSlotDict.TryGetValue(jobNumber, out var jobSlot))
                return GetDefaultJobName(jobNumber);
            return GetDisplayJobName(jobNumber, jobSlot);
        }

        public bool TryGetJobSlot(JobNumber jobNumber, out JobSlot jobSlot)
        {
            return jobSlotDict.TryGetValue(jobNumber, out jobSlot);
        }

        public JobSlot GetJobSlot(JobNumber jobNumber)
        {
            if (!jobSlotDict.TryGetValue(jobNumber, out var jobSlot)) return null;
            return jobSlot;
        }

        /// <summary>
        /// Passing null removes the slot. The hook and the event fire unless both the old and new
        /// slot are null, so reassigning the same non-null slot still notifies.
        /// </summary>
        public void SetJobSlot(JobNumber jobNumber, JobSlot jobSlot)
        {
            jobSlotDict.TryGetValue(jobNumber, out var oldJobSlot);
            if (jobSlot == null)
            {
                jobSlotDict.Remove(jobNumber);
            }
            else
            {
                jobSlotDict[jobNumber] = jobSlot;
            }

            if (oldJobSlot == jobSlot && jobSlot == null)
                return;

            OnJobSlotChanged(oldJobSlot, jobSlot);
            JobSlotChanged?.Invoke(jobNumber);
        }

        protected virtual void OnSetup() { }
        protected virtual void OnShutdown() { }

        protected virtual void OnJobSlotChanged(JobSlot oldJobSlot, JobSlot jobSlot) { }

        protected virtual string GetDisplayJobName(JobNumber jobNumber, JobSlot jobSlot) => jobSlot.GetJobSlotName();
        protected virtual string GetDefaultJobName(JobNumber jobNumber) => Framework.I18nMgr.GetText("空闲中");
    }
}
