/*
 * Mission condition that completes on a sufficiency report for one facility service, listening to
 * the service module between OnStart and OnEnd.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]

    public class MissionCondition_ServiceSufficient : ConditionNode
    {
        [FacilityServiceSelector]
        public long serviceID;
        public bool inverse;
        protected override string OnGetMissionText()
        {

            // The text is a fixed localized string that does not depend on serviceID or inverse.
            return ProjectSchoolNs.TextUtility.TextProcess(Framework.I18nMgr.GetText("在[FaN:茶水间,5143594183931469607]放置更多的[FuN:水壶桌,5089749445234050226]，解决服务供应不足问题。"));
        }
        protected override void OnStart()
        {
            base.OnStart();

            Module<FacilityServiceModule>.Instance.onServiceCheckSufficient += Check;

            CheckCondition();
        }
        protected override void OnEnd()
        {
            base.OnEnd();
            Module<FacilityServiceModule>.Instance.onServiceCheckSufficient -= Check;
        }
        void Check(ServiceRuntimeData service)
        {
            // inverse flips the wanted state: false completes on a sufficient report, true on an
            // insufficient one; reports for other services are ignored.
            if (service.service.Id == serviceID && service.isSufficient != inverse)
            {
                CurrentValue = TargetValue;
                CheckIsCompleted();
            }
        }
    }
}
