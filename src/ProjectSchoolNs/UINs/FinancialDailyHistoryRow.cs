/*
 * Shows one day of financial history. SetData must be called before Refresh, which reads the
 * stored history. Net change and total are shown only for days up to the current day; later days
 * stay blank with the detail button disabled.
 */
using FrameworkNs;
using ProjectSchoolNs.DataNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class FinancialDailyHistoryRow : MonoBehaviour
    {
        public TextMeshProUGUI dayTMP;
        public TextMeshProUGUI netChangeTMP;
        public TextMeshProUGUI totalMoneyTMP;
        public Button detailButton;

        FinancialDailyHistory history;

        public void SetData(FinancialDailyHistory history)
        {
            this.history = history;
        }

        public void Refresh()
        {
            // history.day is used as the index into weekDayText.
            dayTMP.text = TextTable.weekDayText[history.day].GetText();

            bool showValue = history.day <= Module<TimeNs.TimeModule>.Instance.Day;
            if (showValue)
            {
                netChangeTMP.text = TextUtil.AddOrMinus(history.netChange);
                netChangeTMP.color = history.netChange >= 0 ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
                totalMoneyTMP.text = history.totalMoney.ToString();
            }
            else
            {
                netChangeTMP.text = null;
                totalMoneyTMP.text = null;
            }

            detailButton.interactable = showValue;

            if (Module<GameModeModule>.Instance.IsInfinityMoney)
            {
                // Infinite-money mode replaces the total with the ∞ sign even on days whose values
                // are hidden.
                totalMoneyTMP.text = "<size=32>∞</size>";
            }
        }
    }
} //end of namespace
