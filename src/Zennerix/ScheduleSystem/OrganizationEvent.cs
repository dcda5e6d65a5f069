using System;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.Timeline;

namespace Zennerix.ScheduleSystem
{
    /// <summary>
    /// 日程块开始或结束时对组织执行的事件。organization 为 null 时是全校范围的调用
    /// （只有 SetSchoolTimeInterval 会这样被调用）
    /// </summary>
    [Serializable]
    public abstract class OrganizationEvent
    {
        public abstract void InvokEvent(Organization organization, TimelineClip clip);
    }
}
