/*
 * Counts truant students who have been brought back. Each OnRemoveStudent notification from
 * SkipSchoolModule calls IncrementAndCheck, checked against the targetCatchCount that OnStart
 * sets.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidthAttribute(500)]
    public class MissionCondition_CatchSkipSchoolStudent : ConditionNode
    {
        public int targetCatchCount;

        protected override string OnGetMissionText()
        {
            return Framework.I18nMgr.GetFormartText("找回X名逃课的学生", "找回{0}名逃课的学生", targetCatchCount);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Set before subscribing, so the first notification is already measured against the
            // right target.
            TargetValue = targetCatchCount;
            Module<SkipSchoolModule>.Instance.OnRemoveStudent += IncrementAndCheck;
            CheckCondition();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<SkipSchoolModule>.Instance.OnRemoveStudent -= IncrementAndCheck;
        }
    }
}
