/*
 * Shows a staff member's name, portrait, managing ability and job status, refreshed when base
 * properties change. SetData moves the subscription from the previous character to the new one.
 * OnEnable and OnDisable add and remove the same handler, so the card stops updating while hidden
 * and resumes when shown.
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

public class TeacherJobStatusCard_Management : StaffCard
{
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI managingAbility;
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
        // The text is read from the job itself without a Teacher cast, so any job type shows its
        // managing ability.
        managingAbility.text= curCharacter.Job.GetAbilityValueText(StaffAbilityType.ManagingAbility);
        // Job status is refreshed together with the ability, so both react to the same event.
        RefreshJobStatus();
    }
}
