/*
 * Shows a teacher's name, portrait, category icon, teaching and management abilities, and job
 * status, refreshed when base properties change. SetData moves the subscription from the previous
 * character to the new one and fills the card once. OnEnable and OnDisable add and remove the same
 * handler, so updates pause while the card is hidden.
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

public class TeacherJobStatusCard_TeachAndManagement : StaffCard
{
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI TeachAbility;
    public TextMeshProUGUI managementAbility;
    public UnityEngine.UI.Image CatgoryIcon;
    public override void SetData(CharacterEntity character)
    {
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }
        curCharacter = character;
        CharacterName.text = curCharacter.CharacterInfo.CharacterName;

        // Subscribed before the first RefreshData, so later base-property changes keep the card
        // current.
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
        // A null cast means a non-teacher job. In that case nothing on the card is updated.
        if (teacher != default)
        {
            if (CatgoryIcon)
            {
                CatgoryIcon.sprite = SpriteTable.GetCatgoryIcon(teacher.CategoryType, SpriteTable.Size.small);
            }
            // Teaching and managing values both use GetAbilityValueText and are written
            // unconditionally.
            TeachAbility.text = teacher.GetAbilityValueText(StaffAbilityType.TeachingAbility);
            managementAbility.text = teacher.GetAbilityValueText(StaffAbilityType.ManagingAbility);

            RefreshJobStatus();
        }
    }
}
