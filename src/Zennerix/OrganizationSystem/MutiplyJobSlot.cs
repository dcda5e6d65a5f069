/*
 * Job slot that holds several characters in an ordered group, with a capacity that is either a
 * fixed inspector value or the number of provider slots the organization's facility offers for
 * BindInteractiveSlot. Registering subscribes to the room's furniture-list event and computes
 * capacity at once; unregistering drops that subscription. Hiring goes through SetupCharacter,
 * which adds per-character properties and links the job, while every removal path runs OnRemove
 * before taking the character out of the group. Each membership change marks the organization
 * module's jobs as changed, and a necessary slot updates NessaryEmptyJobSlot and raises fill or
 * empty events when it gains its first member, loses its last, or has its capacity fall to zero
 * with firing enabled.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using ProjectSchoolNs.OrganizationalNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.LogNs;
using Sirenix.Serialization;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.Common;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.UINs;

namespace Zennerix.OrganizationSystem
{
    [Serializable]
    public class MutiplyJobSlot : JobSlot
    {
        /// <summary>
        /// Last provider-slot count read from the facility; starts at zero and changes only in
        /// OnFurnitureListChanged.
        /// </summary>
        int dynamicCapacity;
        /// <summary>
        /// The source is chosen at read time, so toggling UseFixedCapacity leaves dynamicCapacity
        /// at its last computed value.
        /// </summary>
        public override int Capacity
        {
            get 
            {
                if (UseFixedCapacity)
                    return FixedCapacity;
                else
                    return dynamicCapacity;
            }
        }

        /// <summary>
        /// Hiring order is kept: GetMember returns index 0 and furniture-driven firing removes from
        /// the end.
        /// </summary>
        CharacterGroup characters = new CharacterGroup();
        public override int MemberCount => characters.Count;

        [OdinSerializeFlag]
        [UIPrefabAssetAttribute(typeof(CharacterGroupFilter))]
        public string[] CurrentFilters;
        public bool DisallowEdit;
        public bool UseFixedCapacity;
        public int FixedCapacity;

        [OdinSerializeFlag]
        public int UIheight = 300;

        public InteractiveSlotSelectorV2 BindInteractiveSlot;

        /// <summary>
        /// When true, a shrinking capacity fires the newest members beyond it; when false, members
        /// above capacity stay and only new hires are blocked.
        /// </summary>
        public bool FireIfInsufficient = false;

        public override bool Contains(CharacterEntity characterEntity)
        {
            return characters.Contains(characterEntity);
        }

        public CharacterGroup Characters => characters;

        public override CharacterEntity GetMember()
        {
            if (characters.Count > 0)
                return characters[0];
            return null;
        }

        public override IReadOnlyList<CharacterEntity> GetMembers()
        {
            return characters;
        }

        protected override void OnRegisterSlot()
        {
            base.OnRegisterSlot();
            // Only dynamic-capacity slots listen for furniture changes; the immediate call sets
            // the initial capacity, since dynamicCapacity is otherwise zero and SetupCharacter
            // would reject every hire not loaded from a save.
            if(!UseFixedCapacity && Organization && Organization.MapFacility!=null)
            {
                Organization.MapFacility.Room.OnFurnitureListChanged += OnFurnitureListChanged;
                OnFurnitureListChanged();
            }
            
        }

        protected override void OnUnregisterSlot()
        {
            // Room is also checked for null here, unlike in registration, so unregistering from a
            // facility whose room is gone does not throw.
            if (!UseFixedCapacity && Organization && Organization.MapFacility != null && Organization.MapFacility.Room != null)
                Organization.MapFacility.Room.OnFurnitureListChanged -= OnFurnitureListChanged;
            base.OnUnregisterSlot();
        }

        public void OnFurnitureListChanged()
        {
            if (!Organization || Organization.MapFacility == null || Organization.MapFacility.Room == null)
                return;
            int oldDynamicCapacity = dynamicCapacity;
            dynamicCapacity = Organization.MapFacility.GetProviderSlotCount(BindInteractiveSlot);
            Module<OrganizationModule>.Instance.HaveJobChanged = true;
            // Equal or larger capacity never removes anyone, so only the member-changed listeners
            // are told.
            if (dynamicCapacity >= oldDynamicCapacity)
            {
                OnMemberChanged?.Invoke();
                return;
            }
            else
            {
                // 如果发现家具（布局）不足了，就直接把人给解雇掉
                if (FireIfInsufficient)
                {
                    // Walks backwards so RemoveAt does not shift entries still to visit; with 5
                    // members and capacity falling to 3, indices 4 then 3 are removed. If capacity
                    // still covers the member count the body never runs.
                    for (int i = characters.Count - 1; i >= dynamicCapacity; i--)
                    {
                        var characterEntity = characters[i];
                        // OnRemove also clears schedule behaviours and the satisfaction modifier.
                        OnRemove(characterEntity);
                        characters.RemoveAt(i);
                    }
                    OnMemberChanged?.Invoke();
                    //存在必须但没有职员的职位
                    if (nessary && dynamicCapacity == 0)
                    {
                        Module<OrganizationModule>.Instance.NessaryEmptyJobSlot.Add(this);
                        Module<OrganizationModule>.Instance.onNessaryJobSlotEmpty?.Invoke(this);
                    }
                }
            }
        }

        public override bool SetupCharacter(CharacterEntity characterEntity, bool isLoading = false)
        {
            // Count before adding, used below to detect the first hire.
            int lastMemberCount = characters.Count;
            if (characters.Contains(characterEntity))
                return false;

            // Loading bypasses the limit so saved staff are restored even if capacity is lower or
            // not yet computed; with capacity 3 and 3 members a fourth is rejected unless
            // isLoading.
            if (lastMemberCount >= Capacity && !isLoading)
                return false;

            // 入职时就添加
            characters.Add(characterEntity);
            // Regulators get WorkStress, everyone else DisciplineProperty; WorkEnergy is added on
            // top only for Staff jobs while that property type is not locked in the character
            // module.
            if (isRegulator)
                characterEntity.AddCharacterCustomProperty<ProjectSchoolNs.CharacterNs.WorkStress>(ProjectSchoolNs.CharacterNs.CharacterCustomPropertyType.WorkStress);
            else
                characterEntity.AddCharacterCustomProperty<ProjectSchoolNs.CharacterNs.DisciplineProperty>(ProjectSchoolNs.CharacterNs.CharacterCustomPropertyType.DisciplineProperty);
            if (characterEntity.Job is ProjectSchoolNs.CharacterNs.Staff&&!Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.LockPropertyType.Contains(ProjectSchoolNs.CharacterNs.CharacterCustomPropertyType.WorkEnergy))
            {
                characterEntity.AddCharacterCustomProperty<ProjectSchoolNs.CharacterNs.WorkEnergy>(ProjectSchoolNs.CharacterNs.CharacterCustomPropertyType.WorkEnergy);
            }
            LinkJob(characterEntity);
            OnMemberChanged?.Invoke();
            OnAddCharacter?.Invoke(characterEntity);
            Module<OrganizationModule>.Instance.HaveJobChanged = true;

            //存在必须岗位，只要开始工作就通知字典
            if (nessary && lastMemberCount == 0 && characters.Count > 0)
            {
                Module<OrganizationModule>.Instance.NessaryEmptyJobSlot.Remove(this);
                Module<OrganizationModule>.Instance.onNessaryJobSlotFill?.Invoke(this);
            }

            GiveMinStaffAbility(characterEntity);
            CheckAbilityCapable();
            return true;
        }

        public override void RelieveAllCharacter()
        {
            int lastMemberCount = characters.Count;
            // An empty slot returns at once, so no events fire and a necessary slot is not added
            // again.
            if (characters.Count <= 0)
                return;
            // OnRemove runs for every member before the group is cleared in one step.
            foreach (var characterEntity in characters)
            {
                OnRemove(characterEntity);
            }
            characters.Clear();
            OnMemberChanged?.Invoke();
            Module<OrganizationModule>.Instance.HaveJobChanged = true;

            // 招聘全部不干活
            if (nessary && lastMemberCount > 0)
            {
                Module<OrganizationModule>.Instance.onNessaryJobSlotEmpty?.Invoke(this);
                Module<OrganizationModule>.Instance.NessaryEmptyJobSlot.Add(this);
            }
        }

        public override bool RelieveCharacter(CharacterEntity characterEntity)
        {
            int lastMemberCount = characters.Count;
            int index = characters.IndexOf(characterEntity);
            // An unknown character is logged and reported as false without raising any event.
            if (index < 0)
            {
                Log.OLogger.LogError("无法解任，该角色不属于这个职业槽位");
                return false;
            }
            OnRemove(characterEntity);
            characters.RemoveAt(index);
            OnMemberChanged?.Invoke();
            Module<OrganizationModule>.Instance.HaveJobChanged = true;

            // 一个人也不剩
            if (nessary && lastMemberCount > 0 &&  characters.Count == 0)
            {
                Module<OrganizationModule>.Instance.onNessaryJobSlotEmpty?.Invoke(this);
                Module<OrganizationModule>.Instance.NessaryEmptyJobSlot.Add(this);
            }
            CheckAbilityCapable();
            return true;
        }

        /// <summary>
        /// Shared cleanup for every removal path; callers take the character out of the group
        /// themselves afterwards.
        /// </summary>
        void OnRemove(CharacterEntity characterEntity)
        {
            //计划table中清除工作角色需要删除的行为
            if (Organization && Organization.Schedule != null)
            {
                // Drops only behaviours whose memory entry "organization jobslot" holds this
                // slot's Organization; behaviours without the entry, or with another value, are
                // kept.
                characterEntity.RemoveAllBehaviour(
                    (c)=>
                    {
                        if(c.Memory.TryGetValue("organization jobslot",out PorpertyObject v))
                        {
                            if(v.value is Organization organization)
                            {
                                return organization == Organization;
                            }
                        }
                        return false;
                    });
            }
            UnlinkJob(characterEntity);
            OnFireCharacter?.Invoke(characterEntity);
            characterEntity.RemoveSatisfactionModifyer(Framework.ConfigMgr.GetConfig<CommonModuleConfig>().noOrganizationSeatModifier);
        }
        /// <summary>
        /// If deserialization leaves the group null, an empty one is created so count and lookup
        /// calls do not throw.
        /// </summary>
        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            if (characters == null)
                characters = new CharacterGroup();
        }
    }
}
