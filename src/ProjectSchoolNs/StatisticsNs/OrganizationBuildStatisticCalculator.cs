/*
 * Counts newly built organizations under rules checked in priority order: with isWonder set, only
 * organizations that have a Wonder module count; otherwise anyOrganization counts every build;
 * otherwise only builds with organizationId's template count.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class OrganizationBuildStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private bool anyOrganization;
        [SerializeField]
        private bool isWonder;
        [SerializeField][OrganizationSelector]
        private long organizationId;


        protected override void OnSetup()
        {
            Module<OrganizationModule>.Instance.OnBuildNewOrganization += OnBuildNewOrganization;
        }

        protected override void OnShutdown()
        {
            Module<OrganizationModule>.Instance.OnBuildNewOrganization -= OnBuildNewOrganization;
        }

        private void OnBuildNewOrganization(Organization organization)
        {
            if (organization == null) return;
            // isWonder takes precedence, so anyOrganization and organizationId are ignored while
            // it is set.
            if (isWonder)
            {
                // A null modules collection counts as having no Wonder, so nothing is added.
                if ((organization.modules != null) && organization.modules.FirstT<Wonder>() != null)
                {
                    AddOne();
                }    
            }
            else if(anyOrganization)
            {
                AddOne();
            }
            else if (organization.TemplateId == organizationId)
            {
                // Reached only when both isWonder and anyOrganization are false.
                AddOne();
            }
        }
    }
}
