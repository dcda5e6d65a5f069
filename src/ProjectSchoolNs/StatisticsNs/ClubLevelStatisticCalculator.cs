/*
 * Counts club level-ups that reach the configured level. It also adds one at setup if any existing
 * club already stands at or above that level.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.ClubNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class ClubLevelStatisticCalculator : StatisticCalculator
    {
        public int level;

        
        protected override void OnSetup()
        {
            Module<ClubModule>.Instance.onLevelUp += OnCharacterCountChanged;

            // The scan stops at the first matching club, so setup adds at most one however many
            // clubs qualify.
            foreach (ClubBase clubBase in Module<ClubModule>.Instance.ClubDict.Values)
            {
                if (clubBase.Level >= level)
                {
                    AddOne();
                    return;
                }
            }
        }

        private void OnCharacterCountChanged(ClubBase club)
        {
            // Every level-up of a club at or above level adds one, so the same club is counted
            // again at each further level.
            if (club.Level >= level)
            {
                AddOne();
            }
        }


        protected override void OnShutdown()
        {
            Module<ClubModule>.Instance.onLevelUp -= OnCharacterCountChanged;
        }
    }
}
