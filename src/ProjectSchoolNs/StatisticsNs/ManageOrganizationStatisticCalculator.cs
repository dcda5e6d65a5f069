/*
 * Counts manage-organization events from the organization module, either all of them or only those
 * whose target organization has the configured template id.
 */
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class ManageOrganizationStatisticCalculator : StatisticCalculator
    {
        /// <summary>
        /// Zero acts as a wildcard, so any target organization is counted.
        /// </summary>
        [SerializeField]
        [OrganizationSelector]
        private long organizationId;


        protected override void OnSetup()
        {
            Module<OrganizationModule>.Instance.OnManageOrganization += OnManageOrganization;
        }

        protected override void OnShutdown()
        {
            Module<OrganizationModule>.Instance.OnManageOrganization -= OnManageOrganization;
        }

        private void OnManageOrganization(Organization manage, Organization organization)
        {
            // Uses the Organization boolean test to skip a missing target before its template id
            // is read.
            if (!organization) return;
            if (this.organizationId == 0)
            {
                AddOne();
            }
            else
            {
                // e.g. with organizationId 12, an event whose target has TemplateId 12 counts and
                // any other template is ignored.
                if (this.organizationId == organization.TemplateId)
                {
                    AddOne();
                }
            }
        }
    }
}
