/*
 * Shows a teacher's name, portrait, category icon and job status, and keeps them current while the
 * card is active by listening to base-property changes. SetData moves the subscription from the
 * old character to the new one. OnEnable and OnDisable add and remove the same handler, so a
 * hidden card holds no subscription and subscribes again when shown.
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

public class TeacherJobStatusCard : StaffCard
{
    public TextMeshProUGUI CharacterName;
    public UnityEngine.UI.Image CatgoryIcon;
    
    public override void SetData(CharacterEntity character)
    {
        if (curCharacter != null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }
        curCharacter = character;
        CharacterName.text = curCharacter.CharacterInfo.CharacterName;

        // Subscribing only while active and enabled avoids a second copy of the handler, since
        // OnEnable adds it anyway when the card is next enabled.
        if (isActiveAndEnabled)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged += RefreshData;
        }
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
        // Base OnDisable runs after the unsubscribe, the reverse of OnEnable, which calls the base
        // first.
        base.OnDisable();
    }

    private void RefreshData()
    {
        if (curCharacter == null) return;
        Teacher teacher = curCharacter.CharacterInfo.Job as Teacher;
        // For a reference type, default is null, so this tests whether the job is a Teacher. Other
        // jobs leave the icon and job status unchanged.
        if (teacher != default)
        {
            if (CatgoryIcon)
            {
                CatgoryIcon.sprite = SpriteTable.GetCatgoryIcon(teacher.CategoryType, SpriteTable.Size.small);
            }
            RefreshJobStatus();
        }
    }
}
