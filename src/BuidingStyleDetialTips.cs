/*
 * Fills a building-style tooltip from one BuildingStyleV2: the icon, localized name and comments,
 * the price per cell, and optional earthquake and fire rows. SetData is the only entry point. It
 * needs the serialized text and image references assigned beforehand, except for the two defence
 * rows, which may be absent.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using Zennerix.Map.Object;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuidingStyleDetialTips : UIPanelBase
{
    public Image icon;

    public TextMeshProUGUI nameText;

    public TextMeshProUGUI descText;

    public TextMeshProUGUI moneyText;

    public TextMeshProUGUI earthquakeDefenceText;

    public TextMeshProUGUI fireDefenceText;

    public virtual void SetData(BuildingStyleV2 confg)
    {
        icon.sprite = confg.icon;

        nameText.text = confg.GetStyleName();
        descText.text = confg.GetStyleComments();

        moneyText.text = "￥" + confg.GetBuyPrice + " /" + FrameworkNs.Framework.I18nMgr.GetText("格");

        // Unity's bool conversion treats an unassigned or destroyed component as false, so a
        // prefab without this row skips it instead of throwing.
        if (earthquakeDefenceText)
        {
            earthquakeDefenceText.text = FrameworkNs.Framework.I18nMgr.GetText("抗震等级：") +
                                         FrameworkNs.Framework.I18nMgr.GetFormartText("key空格占位符", "{0}",
                                             confg.earthquakeDefence);
        }

        if (fireDefenceText)
        {
            // Any structural strength above zero picks the first label; zero or a negative value
            // picks the second.
            fireDefenceText.text = confg.structuralStrength > 0
                ? FrameworkNs.Framework.I18nMgr.GetText("防火")
                : FrameworkNs.Framework.I18nMgr.GetText("不防火");
        }
    }
}
