/*
 * An organization driven by job slots set in the editor. It registers those slots by localized
 * name, builds its schedule lazily from a shared Schedule asset, and maps each character in a job
 * slot to a seat found in its map facility. Seats are handed out by walking JobSlots in order and
 * counting characters, so a character's seat depends on list position rather than on any stored
 * binding. Save and load keep JobSlots and the saved id and override-name lists aligned by index.
 */
using Cinemachine;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using XNode;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Node.NodeWidth(400)]
    [OdinSerializeFlag]
    [CreateAssetMenu(fileName = "CommonOrganization", menuName = "DataTable/Organization/CommonOrganization")]
    public class CommonOrganization : Organization
    {
        /// <summary>
        /// Order matters here: GetSit works out seat indices from positions in this list, and saved
        /// ids are matched to slots by the same index.
        /// </summary>
        [OdinSerializeFlag] [HideInEditorMode] public List<JobSlot> JobSlots;
        [HideInEditorMode] public List<InteractiveSlot> SitSlot;
        [HideInEditorMode] [DisplayAsString] public Schedule GroupSchedule;

        [HideInEditorMode] public InteractiveSlotSelectorV2 SitType;

        [NonSerialized] public ScheduleInstance ScheduleInstance;

        /// <summary>
        /// Fills the inherited jobSlotDict, keyed by each slot's localized name value. Null or
        /// unnamed slots are logged and skipped; for duplicate names the first slot stored wins.
        /// </summary>
        protected override void OnCollectJobSlot()
        {
            if (JobSlots == null)
            {
                return;
            }

            foreach (var cur in JobSlots)
            {
                if(cur == null)
                {
                    UnityEngine.Debug.LogError("槽位为NULL" + InstanceName);
                    continue;
                }
                if(string.IsNullOrEmpty(cur.JobSlotNameI18n.Value))
                {
                    UnityEngine.Debug.LogError($"{InstanceName}的槽位没有命名");
                    continue;
                }
                if(jobSlotDict.TryGetValue(cur.JobSlotNameI18n.Value, out var curSlot))
                {
                    UnityEngine.Debug.LogError($"{InstanceName}设置了同名的工作槽位: {cur.JobSlotNameI18n.Value}");
                    continue;
                }
                jobSlotDict[cur.JobSlotNameI18n.Value] = cur;
            }
        }

        /// <summary>
        /// Created on first access from GroupSchedule and then cached in ScheduleInstance.
        /// </summary>
        public override ScheduleInstance Schedule => ScheduleInstance ??= new ScheduleInstance(GroupSchedule);

        public override void CollectInteractiveSlot()
        {
            // Without a facility, SitSlot is left as it was; otherwise it is refilled with every
            // slot that matches SitType.
            if (MapFacility != null)
            {
                if (SitSlot == null)
                    SitSlot = new List<InteractiveSlot>();
                SitSlot.Clear();
                MapFacility.FindInteractiveSlot(SitType, SitSlot);
            }
        }

        public override InteractiveSlot GetSit(JobSlot jobSlot, CharacterEntity character)
        {
            if (MapFacility == null)
            {
                return null;
            }

            // The slot's position in JobSlots sets how far the walk below goes; a slot that isn't
            // in this list returns null.
            int index = JobSlots.IndexOf(jobSlot);
            if (index < 0)
            {
                Log.Logger.LogError("使用了一个不属于该组织的工作槽位获取私有座位");
                return null;
            }

            // && binds tighter than ||, so this branch covers fixed-capacity multiple slots and
            // single slots, which all draw seats from the shared SitSlot list.
            if (jobSlot is MutiplyJobSlot multiplySlot && (multiplySlot).UseFixedCapacity ||
                jobSlot is SingleJobSlot)
            {
                // Refreshes SitSlot from the facility on each call, so the seat list matches the
                // current room.
                CollectInteractiveSlot();
                if (SitSlot.Count <= 0)
                {
                    return null;
                }

                // i is the running seat index. It goes up once for each character of a
                // fixed-capacity multiple slot and once for each single slot. Example: for
                // JobSlots [single A, fixed multiple {B, C}], asking for C walks A to 0, B to 1
                // and C to 2, then returns SitSlot[2]. Multiple slots without fixed capacity are
                // skipped and take no seat.
                int i = -1;
                // 简易逻辑
                // +1因为索引是 下阶段长度值
                for (int jobIndex = 0; jobIndex <= index; jobIndex++)
                {
                    var curJob = JobSlots[jobIndex];

                    if (curJob is MutiplyJobSlot curMultiply &&
                        curMultiply.UseFixedCapacity)
                    {
                        foreach (var curCharacter in curMultiply.Characters)
                        {
                            i++;

                            // If there are more counted characters than seats, the lookup stops
                            // with an error instead of reading past the list.
                            if (i >= SitSlot.Count)
                            {
                                Log.Logger.LogError("工作槽位的多人工作座位超出座位范围");
                                return null;
                            }

                            // 找到下标
                            if (curCharacter == character)
                            {
                                return SitSlot[i];
                            }
                        }
                    }
                    else if (curJob is SingleJobSlot curSingle)
                    {
                        i++;
                        if (i >= SitSlot.Count)
                        {
                            Log.Logger.LogError("工作槽位的多人工作座位超出座位范围");
                            return null;
                        }

                        if (curSingle.Character == character)
                        {
                            return SitSlot[i];
                        }
                    }
                }
            }
            else // 主要是有主人以后可以直接找到位置
            {
                // Reached by slots that are neither single nor fixed-capacity multiple. Seats come
                // from the facility slots that match this slot's BindInteractiveSlot selector,
                // gathered into a pooled list that is given back when the scope ends.
                MutiplyJobSlot multiplySlot1 = jobSlot as MutiplyJobSlot;
                using var _ = CollectionPool.GetCollectionScope<List<InteractiveSlot>>(out var slots);
                MapFacility.FindInteractiveSlot(multiplySlot1.BindInteractiveSlot, slots);
                
                if (slots.Count <= 0)
                {
                    return null;
                }

                int i = -1;
                // 简易逻辑暂时用座位对象找
                // +1因为索引是 下阶段长度值
                for (int jobIndex = 0; jobIndex <= index; jobIndex++)
                {
                    // Only earlier non-fixed multiple slots with the same BindInteractiveSlot use
                    // up seats, so slots that share a selector share one seat list in JobSlots
                    // order.
                    if (JobSlots[jobIndex] is MutiplyJobSlot curMultiSlot &&
                        curMultiSlot.UseFixedCapacity == false &&
                        curMultiSlot.BindInteractiveSlot == multiplySlot1!.BindInteractiveSlot)
                    {
                        foreach (var curCharacter in curMultiSlot.Characters)
                        {
                            i++;

                            if (i >= slots.Count)
                            {
                                Log.Logger.LogError("工作槽位的多人工作座位超出座位范围");
                                return null;
                            }

                            // 找到下标
                            if (curCharacter == character)
                            {
                                return slots[i];
                            }
                        }
                    }
                }
            }

            return null;
        }

        #region 存档

        protected override void OnReadFromPO(OrganizationItem_PO organizationPO)
        {
            base.OnReadFromPO(organizationPO);

            if (JobSlots != null && JobSlots.Count > 0)
            {
                // Saved ids go to the slots they overlap with by index. For example, 3 saved ids
                // and 5 slots give slots 0 to 2 their saved ids and slots 3 and 4 new unique ids;
                // any extra saved ids are ignored.
                int minLength = Mathf.Min(organizationPO.JobSlotIds.Count, JobSlots.Count);
                for (int i = 0; i < minLength; i++)
                {
                    JobSlot curSlot = JobSlots[i];
                    SetJobSlotId(curSlot, organizationPO.JobSlotIds[i]);
                }
                
                // 实例化时动态数据大小可能和存档不一致 差的槽位用新的存档
                for(int i = minLength; i < JobSlots.Count; i++)
                {
                    JobSlot curSlot = JobSlots[i];
                    SetJobSlotId(curSlot, Utilities.NewUniqueLongId());
                }

                for (int i = 0; i < JobSlots.Count; i++)
                {
                    if (JobSlots[i] != null)
                    {
                        // Override names are restored by index for each non-null slot.
                        JobSlots[i].SetOverwrideName(organizationPO.JobSlotOverridenNames.TryGet(i));
                    }
                }
            }
        }

        protected override void OnWriteToPO(OrganizationItem_PO organizationPO)
        {
            base.OnWriteToPO(organizationPO);

            if (JobSlots != null && JobSlots.Count > 0)
            {
                // Ids and override names are added in pairs in JobSlots order, skipping null
                // slots; OnReadFromPO reads them back by the same index.
                CollectionUtility.ExpansionCapacity(organizationPO.JobSlotIds, JobSlots.Count);
                CollectionUtility.ExpansionCapacity(organizationPO.JobSlotOverridenNames, JobSlots.Count);
                for (int i = 0; i < JobSlots.Count; i++)
                {
                    JobSlot curSlot = JobSlots[i];
                    if (curSlot != null)
                    {
                        organizationPO.JobSlotIds.Add(curSlot.Id);
                        organizationPO.JobSlotOverridenNames.Add(curSlot.overridenName);
                    }
                }
            }
        }

        #endregion
    }
}
