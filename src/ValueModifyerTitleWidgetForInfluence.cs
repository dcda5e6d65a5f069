/*
 * Influence title widget showing the rank name, icon, new student and teacher counts, a slider at
 * the smoothed rank, and the influence threshold for each rank level. Each field is filled only
 * when its reference is assigned. Update calls SetData with the stored data every frame.
 */
using FrameworkNs;
using ProjectSchoolNs.InfluenceNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValueModifyerTitleWidgetForInfluence : UIInfoWidget<ValueModifierOutPut>
{
    public TextMeshProUGUI titleText;
    public Image icon;
    public TextMeshProUGUI StudentCountText;
    public TextMeshProUGUI TeacherCountText;
    public Slider slider;
    public TextMeshProUGUI veryLow;
    public TextMeshProUGUI low;
    public TextMeshProUGUI middle;
    public TextMeshProUGUI high;

    public override void SetData(ValueModifierOutPut data)
    {
        base.SetData(data);
        if (titleText)
        {
            titleText.text = data.rankName;
            titleText.color = ColorPlatteUtil.GetMainColor(data.rank);
        }

        if (icon)
        {
            icon.sprite = data.RankIcon;
        }

        if (StudentCountText)
        {
            StudentCountText.text = data.newStudentCount;
            StudentCountText.color = ColorPlatteUtil.GetMainColor(data.rank);
        }

        if (TeacherCountText)
        {
            TeacherCountText.text = data.newTeacherCount;
            TeacherCountText.color = ColorPlatteUtil.GetMainColor(data.rank);
        }

        if (slider)
        {
            // The slider takes smoothRank directly, so its range must match that value's scale.
            slider.value = data.smoothRank;
        }

        if (veryLow)
        {
            // Thresholds are shown with no decimals: a limit of 49.6 shows "50".
            veryLow.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.verylow).ToString("0");
        }

        if (low)
        {
            low.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.low).ToString("0");
        }

        if (middle)
        {
            middle.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.middle).ToString("0");
        }

        if (high)
        {
            high.text = Module<InfluenceModule>.Instance.GetLimitValue(LevelRank.high).ToString("0");
        }
    }


    /// <summary>
    /// Redrawing every frame picks up threshold changes in the InfluenceModule while the panel
    /// stays open, even though the stored data itself does not change.
    /// </summary>
    private void Update()
    {
        SetData(data);
    }
}
