/*
 * Title widget that shows the rank name in the rank's level colour and the rank icon. Each part is
 * updated only when its reference is assigned.
 */
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValueModifyerTitleWidget : UIInfoWidget<ValueModifierOutPut>
{
    public TextMeshProUGUI titleText;
    public Image icon;

    public override void SetData(ValueModifierOutPut data)
    {
        base.SetData(data);
        if (titleText)
        {
            titleText.text = data.rankName;
        }

        if (titleText)
        {
            titleText.color = ColorPlatteUtil.GetLevelRankColor(data.rank);
        }

        if (icon)
        {
            icon.sprite = data.RankIcon;
        }
    }
}
