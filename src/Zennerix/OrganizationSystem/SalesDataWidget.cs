/*
 * Shows today's and yesterday's income as localized text, each formatted as the yuan sign followed
 * by the amount.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    public class SalesDataWidget : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI dailyIncome;
        [SerializeField] private TextMeshProUGUI yesterdayIncome;


        public void SetDailyIncome(int money)
        {
            dailyIncome.text = Framework.I18nMgr.GetFormartText(null, "￥{0}", money);
        }


        public void SetYesterdayIncome(int money)
        {
            yesterdayIncome.text = Framework.I18nMgr.GetFormartText(null, "￥{0}", money);
        }
    }
}
