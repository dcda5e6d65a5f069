/*
 * Shows a value breakdown: a title widget for the rank, and a list widget fed with the modifier's
 * output history. Refresh reuses one history list, clearing it before each fill.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 详细Value列表-含竖线和修改符
/// </summary>
public class ValueModifyerShowerHQ : UIInfoWidget<ValueModifierOutPut>
{
    public ValueModifyerTitleWidget Title;
    public ValueModifyerListWidget DetialList;
    System.Collections.Generic.List<ValueModifierHistory> historyList;

    public override void SetData(ValueModifierOutPut data)
    {
        base.SetData(data);
        Refresh();
    }

    void Refresh()
    {
        base.SetData(data);
        this.Title.SetData(data);

        if (historyList == null)
        {
            historyList = new System.Collections.Generic.List<ValueModifierHistory>();
        }

        historyList.Clear();
        // With no modifier, the cleared list is passed as is, so the detail list shows no entries.
        data.modifyer?.outputHistory(historyList, true, true );

        DetialList.SetData(historyList);
    }
}

public struct ValueModifierOutPut
{
    public ValueModifier modifyer;
    public LevelRank rank;
    public float smoothRank;
    [PostI18nText] public string rankName;
    public string RankDescription;
    [PostI18nText] public string newStudentCount;
    [PostI18nText] public string newTeacherCount;

    public Sprite CustomRankIcon;

    /// <summary>
    /// A custom icon, when assigned and not destroyed, replaces the icon looked up from the table
    /// by rank.
    /// </summary>
    public Sprite RankIcon
    {
        get
        {
            if (CustomRankIcon)
            {
                return CustomRankIcon;
            }

            return SpriteTable.GetCourseDifficutyIcon(rank);
        }
    }
}
