/*
 * Shows a character's name, a gender-colored background and, for students, a club status line.
 * SetData binds the character and subscribes RefreshData to its base-property change event.
 * OnEnable and OnDisable add and remove that subscription, so the status line updates only while
 * the card is active.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine.UI;

public class StudentJobStatusCard : CharacterCardV2
{
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI jobStatus;
    public Image sexBG;

    /// <summary>
    /// Unbinds the previous character, binds the new one, fills the name, refreshes the status and
    /// colors the gender background.
    /// </summary>
    public override void SetData(CharacterEntity character)
    {
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }
        curCharacter = character;

        CharacterName.text = curCharacter.CharacterInfo.CharacterName;

        // Unlike the other cards, this adds the handler without removing it first.
        curCharacter.CharacterInfo.OnBasePropertyChanged += RefreshData;

        RefreshData();

        if (sexBG != null)
        {
            // Sex values other than male, female and other leave the background color unchanged.
            switch (curCharacter.CharacterInfo.Sex)
            {
                case Sex.male:
                    sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_male;
                    break;
                case Sex.female:
                    sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_female;
                    break;
                case Sex.other:
                    sexBG.color = ColorPlatteUtil.GlobalTable.GenderColor_othergender;
                    break;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Re-attaches the handler that OnDisable removed, as long as a character was bound before.
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged += RefreshData;
        }

    }

    protected override void OnDisable()
    {
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }
        base.OnDisable();
    }

    private void RefreshData()
    {
        if (curCharacter == null)
        {
            return;
        }

        // Non-student characters leave the status text untouched.
        if (curCharacter.CharacterInfo.Job is Student)
        {
            TextChange();
        }
    }
    private void TextChange()
    {
        // If the job gives a club job name, that name is shown in the normal key color. Otherwise
        // a localized fallback text is shown in the good key color.
        if (curCharacter.CharacterInfo.Job is { } job && job.TryGetJobName(JobNumber.Club, out var r))
        {
            jobStatus.text = r;
            jobStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
        }
        else
        {
            jobStatus.text = Framework.I18nMgr.GetText("未加入社团");
            jobStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
        }
    }
}
