/*
 * Counts positive currency gains toward a levelled target. The nested Info subscribes to the
 * school module's currency-change event in OnSetup and unsubscribes in OnShutdown, so gains are
 * counted only while it is set up. Each accepted gain goes to AddValue, which turns the running
 * total into completions.
 */
using System;
using FrameworkNs;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class AnyContributionChallenge : CommonLevelChallengeBase<AnyContributionChallenge.Info>
    {
        public class Info : CommonLevelInfoBase<AnyContributionChallenge>
        {
            public override string Name => Framework.I18nMgr.GetText("赚取任意贡献度点数");
            protected override void OnSetup()
            {
                base.OnSetup();
                Module<SchoolNs.SchoolModule>.Instance.OnCurrencyChanged += OnCurrencyChanged;
            }

            protected override void OnShutdown()
            {
                Module<SchoolNs.SchoolModule>.Instance.OnCurrencyChanged -= OnCurrencyChanged;
                base.OnShutdown();
            }

            private void OnCurrencyChanged(SchoolNs.CurrencyType currencytype, int count,
                SchoolNs.MoneyUseType usetype)
            {
                // The None and PTAPoints currencies, non-positive counts and trades with other
                // forces are ignored. A gain of 5 of any other currency adds 5.
                if (currencytype == SchoolNs.CurrencyType.None)
                    return;
                if (currencytype == SchoolNs.CurrencyType.PTAPoints)
                    return;
                if (count <= 0)
                    return;
                if (usetype == SchoolNs.MoneyUseType.TradeWithOtherForce)
                    return;

                AddValue(count);
            }
        }
    }
}
