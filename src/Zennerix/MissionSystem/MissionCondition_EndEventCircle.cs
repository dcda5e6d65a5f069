/*
 * Counts ended event circles toward a mission condition whose target is 1. OnStart subscribes to
 * the event circle module's end event. Each ended circle is matched by its template type when
 * useEventCircleType is set, and otherwise by exact EventCircleId. Either way, the event's flag
 * must equal IsCompleted. OnEnd and OnReleaseNode both unsubscribe.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.EventCircleNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidthAttribute(500)]
    public class MissionCondition_EndEventCircle : ConditionNode
    {
        /// <summary>
        /// This must equal the boolean passed with the end event, so false matches only ends
        /// reported with false.
        /// </summary>
        public bool IsCompleted;
        [EventCircleSelector]
        public long EventCircleId;
        
        public bool useEventCircleType;
        public EventCircle.EventCircleType eventCircleType;
        
        protected override string OnGetMissionText()
        {
            return Framework.I18nMgr.GetText("找到事件发生地点，选择教师前往处理");
        }
        
        protected override void OnStart()
        {
            base.OnStart();
            TargetValue = 1;
            Module<EventCircleModule>.Instance.OnEndEvent += OnEndEvent;
        }
        
        private void OnEndEvent(EventCircle.EventCircleInstanceV2 eventCircleInstanceV2, bool arg2)
        {
            var id = eventCircleInstanceV2.Id;
            if (useEventCircleType)
            {
                // Looks up the template by the instance's Id; if none is found, the event is
                // ignored even when the type would match.
                if (Module<EventCircleModule>.Instance
                        .TryGetBehaviourTemplate(id, out EventCircle.EventCircleInstanceV2 eventCircleTemplate)
                    && eventCircleType == eventCircleTemplate.eventCircleType
                    && (IsCompleted == arg2))
                {
                    IncrementAndCheck();
                }
            }
            else
            {
                if (EventCircleId == id && (IsCompleted == arg2))
                {
                    IncrementAndCheck();
                }
            }
        }

        protected override void OnEnd()
        {
            Module<EventCircleModule>.Instance.OnEndEvent -= OnEndEvent;
            base.OnEnd();
        }

        protected override void OnReleaseNode()
        {
            Module<EventCircleModule>.Instance.OnEndEvent -= OnEndEvent;
            base.OnReleaseNode();
        }
    }
}
