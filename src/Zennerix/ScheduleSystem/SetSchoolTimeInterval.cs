/*
 * Timeline event whose only effect is one SetCurrentInterval call on the SchoolTimeIntervalModule
 * instance with its two inspector-set fields, made only when the clip fires without an
 * organisation.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.Timeline;

namespace Zennerix.ScheduleSystem
{
    /// <summary>
    /// 作息表中的时段块：进入时把全校当前时段设为 schoolTimeInterval（同类时段中的第 index 个）。
    /// 只在全校范围的调用（organization 为 null）时生效，各组织的调用忽略
    /// </summary>
    [Serializable]
    public class SetSchoolTimeInterval : OrganizationEvent
    {
        public SchoolTimeInterval schoolTimeInterval;
        public int index;

        public override void InvokEvent(Organization organization, TimelineClip clip)
        {
            if (organization == null)
            {
                Module<SchoolTimeIntervalModule>.Instance.SetCurrentInterval(schoolTimeInterval, index);
            }
        }
    }
}
