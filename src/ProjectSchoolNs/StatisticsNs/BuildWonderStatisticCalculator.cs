/*
 * Counts wonders that finish completely on the map. It counts either every wonder or only those
 * belonging to the organization chosen in organizationId. Each accepted finish adds one through
 * AddOne. The handler is attached in OnSetup and removed in OnShutdown.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class BuildWonderStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private bool anyWonder;

        [SerializeField, OrganizationSelector] private long organizationId;

        protected override void OnSetup()
        {
            Module<MapModule>.Instance.wonderSubModule.onWonderFinishCompletely += OnWonderFinishCompletely;
        }

        protected override void OnShutdown()
        {
            Module<MapModule>.Instance.wonderSubModule.onWonderFinishCompletely -= OnWonderFinishCompletely;
        }

        private void OnWonderFinishCompletely(Wonder obj)
        {
            if (anyWonder)
            {
                AddOne();
                return;
            }

            // When anyWonder is off, a null wonder is ignored, and the wonder's organization Id
            // must equal organizationId.
            if (obj != null && obj.organization.Id == organizationId)
            {
                AddOne();
            }
        }
    }
}
