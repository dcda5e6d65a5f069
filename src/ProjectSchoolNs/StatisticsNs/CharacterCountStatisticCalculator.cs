/*
 * Counts how often a character count crosses upward to the configured threshold. It listens to
 * count changes reported by CharacterModule, optionally limited to one job type.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class CharacterCountStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private bool anyJob;

        [SerializeField] private CharacterJobType jobType;

        [SerializeField] private int count;

        protected override void OnSetup()
        {
            Module<CharacterModule>.Instance.OnCharacterCountChanged += OnCharacterCountChanged;
        }

        private void OnCharacterCountChanged(CharacterJobType jobType, int old, int cur)
        {
            // Unless anyJob is set, the event's job type passes only when all of its flag bits are
            // also set in the configured jobType.
            if (!anyJob && (this.jobType & jobType) != jobType)
            {
                return;
            }

            // Counts only an upward crossing. With count 5, a change from 4 to 6 adds one, while 5
            // to 6 or 6 to 4 adds nothing.
            if (old < count && cur >= count)
            {
                AddOne();
            }
        }


        protected override void OnShutdown()
        {
            Module<CharacterModule>.Instance.OnCharacterCountChanged -= OnCharacterCountChanged;
        }
    }
}
