/*
 * Card for a character that sets the name and job name labels and lazily creates a container of
 * reward elements under RewardRoot. The container is created on the first SetData call and kept
 * for later calls. The using block around InitVisibleElementByScope contains no statements.
 * RefreshScoreText writes floored score and maximum as "score/max". It colours the text awesome
 * when score reaches max and bad otherwise. A maximum of zero or less shows "-" in
 * half-transparent black.
 */
using FrameworkNs.UINs;
using Zennerix.CharacterSystem;
using UnityEngine;
using TMPro;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.GameItemNs;
using FrameworkNs;
using ProjectSchoolNs.UINs;
using Zennerix.SemesterSystem;

public class StudentDropOutCard : CharacterCardV2
{
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI ClassName;
    public TextMeshProUGUI total;
    public TextMeshProUGUI rank;
    public UnityEngine.UI.Image sexBG;

    public Transform RewardRoot;
    public SchoolCurrencyItemUI RewardPrefab;

    SimpleElementContainer<SchoolCurrencyItemUI> simpleElementContainer;
    public override void SetData(CharacterEntity character)
    {
        curCharacter = character;
        CharacterName.text = curCharacter.CharacterInfo.CharacterName;
        ClassName.text = character.CharacterInfo.Job.JobName;
        var job = character.CharacterInfo.Job;
        if (simpleElementContainer == null)
            simpleElementContainer = new(this.RewardPrefab, this.RewardRoot);
        using (var scope = simpleElementContainer.InitVisibleElementByScope())
        {
        }
    }

    /// <summary>
    /// Example: score 7.9 and max 10 give "7/10" in the bad colour.
    /// </summary>
    void RefreshScoreText(TMP_Text text, float score, float max)
    {
        int intScore = Mathf.FloorToInt(score);
        int intMax = Mathf.FloorToInt(max);
        if (max > 0)
        {
            text.text = string.Format("{0}/{1}", intScore, intMax);
            if (score >= max)
            {
                text.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
            }
            else
            {
                text.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
        }
        else
        {
            text.text = "-";
            text.color = new Color(0, 0, 0, 0.5f);
        }
    }
}
