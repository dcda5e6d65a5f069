/*
 * Defines a challenge on CommonLevelChallengeBase whose info adds 1 to its value each time the
 * organization module reports a newly built organization. The handler is attached after the base
 * setup and removed before the base shutdown.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class NewBuildFacilityChallenge : CommonLevelChallengeBase<NewBuildFacilityChallenge.Info>
    {
        public class Info : CommonLevelInfoBase<NewBuildFacilityChallenge>
        {
            public override string Name => Framework.I18nMgr.GetText("新建造设施", null);

            /// <summary>
            /// The base setup runs first, so the base state is in place before any build event can
            /// call AddValue.
            /// </summary>
            protected override void OnSetup()
            {
                base.OnSetup();
                Module<OrganizationModule>.Instance.OnBuildNewOrganization += OnBuildNewOrganization;
            }

            private void OnBuildNewOrganization(Organization obj)
            {
                AddValue(1);
            }

            protected override void OnShutdown()
            {
                // The handler is detached before the base shutdown, so no build event reaches the
                // info after that point.
                Module<OrganizationModule>.Instance.OnBuildNewOrganization -= OnBuildNewOrganization;
                base.OnShutdown();
            }
        }
    }
}
