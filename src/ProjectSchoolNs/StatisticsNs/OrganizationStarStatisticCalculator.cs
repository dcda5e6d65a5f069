/*
 * Counts organization star changes whose reported star value passes the configured comparison,
 * using the organization module's star-changed event attached in OnSetup.
 */
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{

    [System.Serializable]
    public class OrganizationStarStatisticCalculator : StatisticCalculator
    {
        /// <summary>
        /// The default comparison is GreaterThanOrEquals, with a threshold of 1.
        /// </summary>
        [SerializeField]
        private CompareType compareType = CompareType.GreaterThanOrEquals;
        [SerializeField]
        private int star = 1;

        protected override void OnSetup()
        {
            Module<OrganizationModule>.Instance.OnOrganizationStarChanged += OnOrganizationStarChanged;
        }

        protected override void OnShutdown()
        {
            Module<OrganizationModule>.Instance.OnOrganizationStarChanged -= OnOrganizationStarChanged;
        }

        private void OnOrganizationStarChanged(int star)
        {
            // The parameter shadows the field: the bare star is the reported value and this.star
            // is the configured threshold.
            if(!star.Compare(this.star, compareType)) return;
            AddOne();
        }
    }
}
