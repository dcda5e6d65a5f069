/*
 * Shows a teacher's name, portrait, category icon, research ability and job status, refreshed when
 * base properties change. SetData moves the subscription from the previous character to the new
 * one and fills the card once. OnEnable and OnDisable add and remove the same handler, so updates
 * pause while the card is hidden.
 */
using global::System.Collections;
using global::System.Collections.Generic;

using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;


using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using Zennerix.CharacterSystem;

public class TeacherJobStatusCard_Research : StaffCard
{
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI researchAbility;
    public UnityEngine.UI.Image CatgoryIcon;
    public override void SetData(CharacterEntity character)
    {
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }
        curCharacter = character;
        CharacterName.text = curCharacter.CharacterInfo.CharacterName;

        curCharacter.CharacterInfo.OnBasePropertyChanged += RefreshData;
        icon.sprite = character.CharacterInfo.Icon;

        RefreshData();

        RefreshPortraiBG();

    }

    protected override void OnEnable()
    {
        base.OnEnable();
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
        if (curCharacter == null) return;
        Teacher teacher = curCharacter.CharacterInfo.Job as Teacher;
        // A null cast means a non-teacher job. In that case the icon, research value and job
        // status are all left as they were.
        if (teacher != default)
        {
            if (CatgoryIcon)
            {
                CatgoryIcon.sprite = SpriteTable.GetCatgoryIcon(teacher.CategoryType, SpriteTable.Size.small);
            }
            // Floors ResearchingAbility.Value to a whole number, so 47.9 shows as 47. The other
            // cards use GetAbilityValueText instead.
            researchAbility.text=Mathf.FloorToInt(teacher.ResearchingAbility.Value).ToString("0");
            RefreshJobStatus();
        }
    }
}
