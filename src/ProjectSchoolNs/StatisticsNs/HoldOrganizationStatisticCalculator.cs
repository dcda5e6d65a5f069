/*
 * Counts builds that complete a required set of organizations. A build event is ignored unless the
 * new organization's template is in organizationIds, and then one is added only if the
 * organization module reports at least one of every listed template.
 */
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class HoldOrganizationStatisticCalculator : StatisticCalculator
    {
        /// <summary>
        /// Template ids that must all be held; a null or empty array turns counting off.
        /// </summary>
        [SerializeField]
        [OrganizationSelector]
        private long[] organizationIds;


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
            if (organizationIds == null || organizationIds.Length == 0) return;

            bool isNeedOrganization = false;
            // Linear scan for the new template; e.g. with ids {3, 7}, a new template 7 passes and
            // a new template 5 stops here.
            for (int i = 0; i < organizationIds.Length; i++)
            {
                if (organization.TemplateId == organizationIds[i])
                {
                    isNeedOrganization = true;
                    break;
                }
            }
            
            if (!isNeedOrganization) return;

            foreach (var organizationId in organizationIds)
            {
                var count = Module<OrganizationModule>.Instance.GetOrganizationCount(organizationId);
                
                // Any listed template with a count of zero or less means the set is incomplete, so
                // nothing is added.
                if (count <= 0)
                {
                    return;
                }
            }
            
            AddOne();
        }
    }
}
