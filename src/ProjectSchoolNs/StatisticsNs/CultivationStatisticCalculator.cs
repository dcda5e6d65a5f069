/*
 * Counts cultivation plans as they start, as reported by CultivationModule. With
 * anyTeacherAbilityType, which defaults to true, every non-null plan adds one. Otherwise only
 * plans whose type equals teacherAbilityType add one.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class CultivationStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private bool anyTeacherAbilityType = true;

        [SerializeField] private StaffAbilityType teacherAbilityType;

        protected override void OnSetup()
        {
            Module<CultivationModule>.Instance.OnCultivationStart += OnCultivationStart;
        }

        protected override void OnShutdown()
        {
            Module<CultivationModule>.Instance.OnCultivationStart -= OnCultivationStart;
        }

        private void OnCultivationStart(CultivationPlan cultivationPlan)
        {
            // A null plan is ignored before either filter is read.
            if (cultivationPlan == null)
            {
                return;
            }

            if (anyTeacherAbilityType)
            {
                AddOne();
                return;
            }

            if (teacherAbilityType == cultivationPlan.type)
            {
                AddOne();
            }
        }
    }
}
