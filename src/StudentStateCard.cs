/*
 * Shows a student's live state on a card: name, portrait, management difficulty, satisfaction,
 * discipline, praise and punishment counts, and target major. SetData moves the card to a new
 * character by detaching RefreshData from the old character's events and the five-minute
 * game-clock event, then attaching it to the new character's satisfaction, praise and punish
 * events and the clock, and filling the card once. RefreshData re-reads curCharacter on each call,
 * so any of those events repaints every field. OnDestroy detaches the handlers SetData attached,
 * so a destroyed card no longer gets callbacks.
 */
using global::System.Collections;
using global::System.Collections.Generic;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TimeNs;

using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;

public class StudentStateCard : CharacterCardV2
{
    public TextMeshProUGUI CharacterName;
    /// <summary>
    /// Shows ManagementDifficulty's Value as plain text; RefreshData writes it without a null
    /// check.
    /// </summary>
    public TextMeshProUGUI ManagementDifficult;
    public Image SatisfactionIcon;
    public Image disciplineIcon;

    /// <summary>
    /// PressureLevelTips and PressureSlider show the discipline property: RefreshData sets the
    /// slider value from the discipline value, and the tip text and fill color from the discipline
    /// stage.
    /// </summary>
    public TipsBlock PressureLevelTips;
    /// <summary>
    /// Its tip text is set to the satisfaction text for the current Satisfaction value.
    /// </summary>
    public TipsBlock satisfactionTex;
    public SampleSlider PressureSlider;
    public SampleSlider satisfactionSlider;

    /// <summary>
    /// Optional portrait background. Students get a grade tint, and teachers and the president get
    /// a category background sprite.
    /// </summary>
    public Image iconBg;
    public Image characterIcon;
    public TextMeshProUGUI praiseCount;
    public TextMeshProUGUI punishCount;

    public TextMeshProUGUI targetMajor;
    public override void SetData(CharacterEntity character)
    {
        // Detach from the outgoing character first, including its stress event, so its changes
        // stop repainting this card.
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnSatisfactionChanged -= RefreshData;
            curCharacter.CharacterInfo.OnStressChanged -= RefreshData;
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshData);
            (curCharacter.Job as Student).OnPraiseStudent -= RefreshData;
            (curCharacter.Job as Student).OnPunishStudent -= RefreshData;
        }
        curCharacter = character;
        if(curCharacter!=null)
        {
            // Removing before adding on the incoming character leaves one subscription even if
            // SetData is called again with the same character. Removing a handler that is not
            // attached has no effect for both C# events and UnityEvent listeners.
            curCharacter.CharacterInfo.OnSatisfactionChanged -= RefreshData;
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshData);
            (curCharacter.Job as Student).OnPraiseStudent -= RefreshData;
            (curCharacter.Job as Student).OnPunishStudent -= RefreshData;
        }
        // With a null character the card keeps its old contents and has no handlers attached.
        if (curCharacter == null)
            return;
        CharacterName.text = curCharacter.CharacterInfo.CharacterName;
        icon.sprite = character.CharacterInfo.Icon;
        curCharacter.CharacterInfo.OnSatisfactionChanged += RefreshData;
        Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshData);
        (curCharacter.Job as Student).OnPraiseStudent += RefreshData;
        (curCharacter.Job as Student).OnPunishStudent += RefreshData;

        // Fill the card now rather than waiting for the first event or five-minute tick.
        RefreshData();

        if (iconBg != null)
        {
            // Students are tinted by their grade Level. Teacher and president portraits get a
            // background sprite chosen by teacher CategoryType. Any other job type leaves iconBg
            // unchanged.
            switch (character.Job.JobType)
            {
                case CharacterJobType.student:
                    iconBg.color=ColorPlatteUtil.GetGradeColor((curCharacter.Job as Student).Level);
                    break;
                case CharacterJobType.teacher:
                    iconBg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict((character.Job as Teacher).CategoryType);
                    break;
                case CharacterJobType.president:
                    iconBg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict((character.Job as Teacher).CategoryType);
                    break;
            }
        }

        // The target major label is set only for students.
        Student student = curCharacter.Job as Student;
        if (student == null)
            return;
        
        ProjectSchoolNs.MajorNs.TargetMajorItem target = student.TargetMajor;
        
        targetMajor.text = target.GetName();
    }
        
    private void OnDestroy()
    {
        if (curCharacter != null)
        { 
            curCharacter.CharacterInfo.OnSatisfactionChanged -= RefreshData;
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshData);
            (curCharacter.Job as Student).OnPraiseStudent -= RefreshData;
            (curCharacter.Job as Student).OnPunishStudent -= RefreshData;
        }
    }

    /// <summary>
    /// Rebuilds every field from curCharacter. Optional widgets are tested with Unity's implicit
    /// bool, so unassigned ones are skipped. ManagementDifficult, praiseCount and punishCount are
    /// written on every call.
    /// </summary>
    void RefreshData()
    {
        ManagementDifficult.text = curCharacter.CharacterInfo.ManagementDifficulty.Value.ToString();

        if (SatisfactionIcon)
        {
            // The satisfaction icon and tip text are both looked up from the raw Satisfaction
            // value.
            SatisfactionIcon.sprite = SpriteTable.GetSatisfactionIcon(curCharacter.CharacterInfo.Satisfaction);
        }

        if (satisfactionTex)
        {
            satisfactionTex.OverrideTipsData = TextTable.GetSatisfactionText(curCharacter.CharacterInfo.Satisfaction);
        }

        {
            // Fetched once and shared by the discipline icon, the slider value and the stage
            // switch below.
            DisciplineProperty property = curCharacter.GetCharacterCustomProperty<DisciplineProperty>(CharacterCustomPropertyType.DisciplineProperty, true);
            if (disciplineIcon)
            {
                disciplineIcon.sprite = SpriteTable.GetDisplineIcon(property.DisciplineStage);
            }
            if (PressureLevelTips)
            {
                if (PressureSlider)
                {
                    PressureSlider.value= property.Value;
                }
                // Each stage pairs a localized label key with a palette color, running from the
                // bad color for VeryBad to the awesome color for VeryGood. A stage outside these
                // five leaves the text and color as they were.
                switch (property.DisciplineStage)
                {
                    case DisciplineStageEnum.VeryBad:
                        PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("懒散");
                        PressureSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad; 
                        break;
                    case DisciplineStageEnum.Bad:
                        PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("松懈");
                        PressureSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood; 
                        break;
                    case DisciplineStageEnum.Normal:
                        PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("一般");
                        PressureSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_normal; 
                        break;
                    case DisciplineStageEnum.Good:
                        PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("良好");
                        PressureSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_good; 
                        break;
                    case DisciplineStageEnum.VeryGood:
                        PressureLevelTips.OverrideTipsData = Framework.I18nMgr.GetText("安分");
                        PressureSlider.fillColor = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome; 
                        break;
                }
            }
        }

        if (satisfactionSlider)
        {
            // The slider takes normalizedSatisfaction, while the icon and tip use the raw
            // Satisfaction value.
            satisfactionSlider.value = curCharacter.CharacterInfo.normalizedSatisfaction;
        }


        // Praise and punishment totals are read from the Student job on every refresh, so the
        // praise and punish events update them.
        praiseCount.text = (curCharacter.Job as Student).praiseCount.ToString();
        punishCount.text = (curCharacter.Job as Student).punishCount.ToString();
    }
}
