/*
 * Keeps the statistic equal to ClubModule's BuildClubCount. Each new organization reported by
 * OrganizationModule causes that count to be read again, so SetValue stores an absolute figure
 * rather than a running tally.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class BuildClubStatisticCalculator : StatisticCalculator
    {
        protected override void OnSetup()
        {
            // OnSetup attaches the handler and OnShutdown detaches the same one, so the two calls
            // must be paired.
            Module<OrganizationModule>.Instance.OnBuildNewOrganization += OnBuildNewOrganization;
        }

        private void OnBuildNewOrganization(Organization organization)
        {
            OnCharacterCountChanged();
        }

        private void OnCharacterCountChanged()
        {
            SetValue((ulong)Module<ClubModule>.Instance.BuildClubCount);
        }


        protected override void OnShutdown()
        {
            Module<OrganizationModule>.Instance.OnBuildNewOrganization -= OnBuildNewOrganization;
        }
    }
}
