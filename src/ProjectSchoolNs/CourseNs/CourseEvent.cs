/*
 * Course events that Course stores by reference in its start and end arrays. Invoke is the shared
 * entry point: it applies the TriggerByNormalEnd gate, then runs the subclass's OnInvoke. The
 * subclasses pick a weighted random nested event, open a mission graph node, or change school
 * currency.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.SchoolNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs {
    [Serializable]
    public abstract class CourseEvent {
        public bool TriggerByNormalEnd;

        protected abstract void OnInvoke(Lesson lesson);

        public void Invoke(Lesson lesson) {
            // This comes down to !TriggerByNormalEnd || lesson.IsNormalEnd. Unflagged events
            // always run, and flagged ones run only when the lesson ended normally.
            if (!TriggerByNormalEnd || (TriggerByNormalEnd && lesson.IsNormalEnd)) {
                OnInvoke(lesson);
            }
        }
    }

    [Serializable, TypeRegistryItem(registryName = "随机课程事件", category = "课程事件")]
    public class RandomTriggerCourseEvent : CourseEvent {
        public float[] Weights = new float[1];
        public CourseEvent[] CourseEvents = new CourseEvent[1];

        protected override void OnInvoke(Lesson lesson) {
            // The weights pick an index. A negative result or one beyond CourseEvents does
            // nothing. A null entry is skipped, and the chosen event applies its own normal-end
            // gate.
            int result = ProbabilityTool.GetCurOne(Weights);
            if (result < 0 || result >= CourseEvents.Length) {
                return;
            }

            CourseEvents[result]?.Invoke(lesson);
        }
    }
    [Serializable, TypeRegistryItem(registryName = "开始任务图节点", category = "课程事件")]
    public class OpenMissionCourseEvent : CourseEvent {
        [MissionSelector]
        public long MissionId;

        protected override void OnInvoke(Lesson lesson) {
            Module<MissionModule>.Instance.OpenGraphMission(MissionId);
        }
    }

    [Serializable]
    [TypeRegistryItem(registryName = "修改货币事件", category = "课程事件")]
    public class ModifyCurrencyCourseEvent : CourseEvent {
        public CurrencyPacket CurrencyPacket;

        protected override void OnInvoke(Lesson lesson) {
            Module<SchoolModule>.Instance.ModifyCurrency(CurrencyPacket, MoneyUseType.other);
        }
    }

}
