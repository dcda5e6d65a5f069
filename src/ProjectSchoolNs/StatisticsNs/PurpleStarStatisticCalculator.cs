/*
 * Counts each time the school's purple star total rises past the configured threshold, using the
 * school module's purple-star change event.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class PurpleStarStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private int star;

        protected override void OnSetup()
        {
            Module<SchoolModule>.Instance.OnPurpleStarChange += OnPurpleStarChange;
        }

        private void OnPurpleStarChange(int old, int cur)
        {
            // Only an upward crossing counts: with star 3, a change from 2 to 3 adds one, while 3
            // to 4 or 4 to 2 adds nothing.
            if(old < star && cur >= star)
            {
                AddOne();
            }
        }

        protected override void OnShutdown()
        {
            Module<SchoolModule>.Instance.OnPurpleStarChange -= OnPurpleStarChange;
        }
    }
}
