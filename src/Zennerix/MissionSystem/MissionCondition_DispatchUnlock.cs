/*
 * Completes a mission condition the first time the dispatch module reports an uncovered zone;
 * OnStart subscribes and sets the target to 1, and OnEnd unsubscribes.
 */
namespace Zennerix.MissionSystem
{
    using FrameworkNs;
    using Zennerix.DispatchSystem;
    using ProjectSchoolNs;
    using ProjectSchoolNs.DispatchNs;
    using UnityEngine;
    using XNode;

    [Node.NodeWidth(500)]
    public class MissionCondition_DispatchUnlock : ConditionNode
    {
        protected override void OnStart()
        {
            base.OnStart();
            Module<DispatchModule>.Instance.onUncover += OnUncover;
            TargetValue = 1;
        }

        private void OnUncover(DispatchMapZone zone)
        {
            // The value is assigned rather than incremented, so repeated uncover events keep it at
            // 1, and the zone argument is ignored.
            CurrentValue = 1;
            CheckIsCompleted();
        }

        protected override void OnEnd()
        {
            Module<DispatchModule>.Instance.onUncover -= OnUncover;
            base.OnEnd();
        }

        protected override string OnGetMissionText()
        {
            return Framework.I18nMgr.GetText("派遣班级，探索任意区域");
        }
    }
}
