/*
 * Counts uncovered dispatch map zones for its statistic. It listens to DispatchModule's onUncover
 * from setup until shutdown and calls AddOne for every zone, or, when anyMapArea is cleared, only
 * for the zone whose id equals mapAreaId.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class UnlockMapAreaStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private bool anyMapArea = true;

        [SerializeField]
        private long mapAreaId;

        protected override void OnSetup()
        {
            FrameworkNs.Module<DispatchNs.DispatchModule>.Instance.onUncover += OnUnlockMapArea;
        }

        protected override void OnShutdown()
        {
            FrameworkNs.Module<DispatchNs.DispatchModule>.Instance.onUncover -= OnUnlockMapArea;
        }

        private void OnUnlockMapArea(Zennerix.DispatchSystem.DispatchMapZone dispatchMapZone)
        {
            if (anyMapArea)
            {
                AddOne();
                return;
            }

            if (mapAreaId == dispatchMapZone.id)
            {
                AddOne();
            }
        }
    }
}
