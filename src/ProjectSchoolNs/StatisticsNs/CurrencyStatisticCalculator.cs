/*
 * Counts each time a school currency balance rises to or past number, as reported by
 * SchoolModule's OnCurrencyChangedV2. The money-use argument is not read.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class CurrencyStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private bool anyCurrencyType;

        [SerializeField] private CurrencyType currencyType;

        [SerializeField] private int number;

        protected override void OnSetup()
        {
            Module<SchoolModule>.Instance.OnCurrencyChangedV2 += OnCurrencyChanged;
        }

        protected override void OnShutdown()
        {
            Module<SchoolModule>.Instance.OnCurrencyChangedV2 -= OnCurrencyChanged;
        }

        private void OnCurrencyChanged(CurrencyType currencytype, int old, int cur, MoneyUseType usetype)
        {
            // Unless anyCurrencyType is set, changes to other currency types are ignored.
            if (!anyCurrencyType && currencyType != currencytype)
            {
                return;
            }

            // With number 100, a change from 90 to 120 adds one and 120 to 150 adds nothing. A
            // drop below 100 followed by another rise past it adds one again.
            if (old < number && cur >= number)
            {
                AddOne();
            }
        }
    }
}
