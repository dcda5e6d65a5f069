/*
 * Shows a teacher's four ability values and, through the three-argument SetData, whether the
 * teacher teaches in a given organization, is occupied by another, or is free. That overload first
 * calls the one-argument SetData. The one-argument SetData fills name and portrait, subscribes
 * RefreshData to base-property changes, then refreshes abilities, portrait background and job
 * status. OnDestroy removes that subscription.
 */
using global::System.Collections;
using global::System.Collections.Generic;

using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;


using FrameworkNs;
using Zennerix.CharacterSystem;

public class TeacherAbilityCard : StaffCard
{
    public TextMeshProUGUI CharacterName;
    public TextMeshProUGUI teachingAbility,researchingAbility, cultivatingAbility, managingAbility;
    public TextMeshProUGUI teachingStatus;

    /// <summary>
    /// check is the organization being viewed and occ the one the teacher occupies. If they are
    /// equal, the teacher teaches here (awesome color). If they differ, the status shows occ's name
    /// followed by the occupied text (bad color). A null occ or character means free (good color).
    /// </summary>
    public void SetData(CharacterEntity character, Organization check,Organization occ)
    {
        SetData(character);
        // teachingStatus is optional. Without it, only the one-argument setup runs.
        if (teachingStatus != null)
        {
            if (occ != null && character != null)
            {
                if (occ == check)
                {
                    teachingStatus.text = Framework.I18nMgr.GetText("在此授课");
                    teachingStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                }
                else
                {
                    teachingStatus.text = occ.GetName() + Framework.I18nMgr.GetText("占用");
                    teachingStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
            }
            else
            {
                teachingStatus.text = Framework.I18nMgr.GetText("空闲");
                teachingStatus.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
        }
    }

    public override void SetData(CharacterEntity character)
    {
        curCharacter = character;

        CharacterName.text = curCharacter.CharacterInfo.CharacterName;

        icon.sprite = character.CharacterInfo.Icon;
        // Base-property changes repaint the ability labels. This handler is removed only in
        // OnDestroy.
        curCharacter.CharacterInfo.OnBasePropertyChanged += RefreshData;
        RefreshData();

        RefreshPortraiBG();
        RefreshJobStatus();
    }
    private void OnDestroy()
    {
        if(curCharacter!=null)
        {
            curCharacter.CharacterInfo.OnBasePropertyChanged -= RefreshData;
        }
    }

    void RefreshData()
    {
        // Non-teacher jobs return here and leave the ability labels untouched.
        Teacher teacher = curCharacter.CharacterInfo.Job as Teacher;
        if (teacher == null) return;

        // Each label is optional and gets GetAbilityValueText for its own ability type.
        if (teachingAbility)
        {
            teachingAbility.text = teacher.GetAbilityValueText(StaffAbilityType.TeachingAbility);
        }
        if (researchingAbility)
        {
            researchingAbility.text = teacher.GetAbilityValueText(StaffAbilityType.ResearchingAbility);
        }
        if (cultivatingAbility)
        {
            cultivatingAbility.text = teacher.GetAbilityValueText(StaffAbilityType.CultivatingAbility);
        }
        if (managingAbility)
        {
            managingAbility.text = teacher.GetAbilityValueText(StaffAbilityType.ManagingAbility);
        }
    }
}
