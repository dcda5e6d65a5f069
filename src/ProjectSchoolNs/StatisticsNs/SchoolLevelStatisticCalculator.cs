/*
 * Counts school module level-change events after which the school is at the configured level.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class SchoolLevelStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private int schoolLevel;

        protected override void OnSetup()
        {
            Module<SchoolModule>.Instance.onLevelChange += OnLevelChange;
        }

        protected override void OnShutdown()
        {
            Module<SchoolModule>.Instance.onLevelChange -= OnLevelChange;
        }

        private void OnLevelChange(int count)
        {
            // Reads the module's current schoolLv instead of the event argument; each change event
            // that finds the school at schoolLevel adds one.
            if (schoolLevel != Module<SchoolModule>.Instance.schoolLv) return;

            AddOne();
        }
    }
}
