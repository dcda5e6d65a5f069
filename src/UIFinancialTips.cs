/*
 * On RefreshData, fills three texts with the net, incoming and outgoing cash flow from the data
 * module, each with a sign and a ￥ amount, coloured by sign.
 */
using FrameworkNs;
using ProjectSchoolNs.DataNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;

public class UIFinancialTips : MonoBehaviour
{
    public TextMeshProUGUI cashFlow;
    public TextMeshProUGUI cashFlowIn;
    public TextMeshProUGUI cashFlowOut;

    public void RefreshData()
    {
        var(cf, @in, @out) = Module<DataModule>.Instance.GetCashFlow();
        SetValue(cashFlow, cf, true);
        SetValue(cashFlowIn, @in, false);
        SetValue(cashFlowOut, @out, false);
    }

    void SetValue(TextMeshProUGUI tmp, int value, bool addDay)
    {
        // Sign and magnitude are written separately: -120 becomes SignStr(-120) followed by ￥120,
        // and only the net figure gets the per-day suffix.
        string text = $"{Helpers2.Extensions.SignStr(value)}￥{Mathf.Abs(value)}";
        if (addDay)
        {
            text += "/" + Framework.I18nMgr.GetText("天");
        }
        tmp.text = text;
        // Zero counts as good.
        tmp.color = value >= 0 ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
    }
}
