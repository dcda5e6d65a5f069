/*
 * Mission condition that completes in full on the first shop item event raised while it is active;
 * the event carries no data and nothing is filtered.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class MissionCondition_ShopItem : ConditionNode
    {
        protected override string OnGetMissionText()
        {

            return null;
        }
        protected override void OnStart()
        {
            base.OnStart();

            Module<OrganizationModule>.Instance.OnSetShopItem += Complete;

            CheckCondition();
        }
        protected override void OnEnd()
        {
            base.OnEnd();

            Module<OrganizationModule>.Instance.OnSetShopItem -= Complete;
        }
        void Complete()
        {
            // Jumps straight to TargetValue rather than counting events.
            CurrentValue = TargetValue;
            CheckIsCompleted();
        }
    }
}
