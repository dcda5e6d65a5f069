/*
 * Singleton HUD component showing head counts for students, teachers and other staff, plus
 * satisfaction icons for each group and overall. Start subscribes each refresh method to the
 * character module's count and satisfaction change events, then calls each one so the display is
 * filled before any event fires. OnDestroy removes the same handlers. Every refresh reads current
 * values straight from the character module's sub-modules, so this class keeps no state of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using TMPro;

using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.AssetNs;

using Zennerix;
using Zennerix.School;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.MissionNs;

public class ManagementModule : SingletonMonoBehaviour<ManagementModule>
{
    public Image StudentSatisfactionIcon;
    public Image TeacherSatisfactionIcon;
    public Image OtherStaffSatisfactionIcon;
    public Image AllSatisfactionIcon;

    public TextMeshProUGUI StudentCountText;
    public TextMeshProUGUI TeacherCountText;
    public TextMeshProUGUI OtherStaffCountText;

    void Start()
    {
        Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += RefreshStudent;
        Module<CharacterModule>.Instance.TeacherSubModule.OnStaffCountChanged += RefreshTeacher;
        Module<CharacterModule>.Instance.OtherStaffSubModule.OnStaffCountChanged += RefreshOtherStaff;
        Module<CharacterModule>.Instance.SatisfactionSubModule.onSatisfactionChange += RefreshStaisfaction;
        RefreshStudent();
        RefreshTeacher();
        RefreshOtherStaff();
        RefreshStaisfaction();
        RefreshStaisfaction();
    }

    void OnDestroy()
    {
        // Returns early when there is no character module instance, skipping the unsubscribes that
        // would dereference it.
        if (Module<CharacterModule>.Instance == null)
            return;
        Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= RefreshStudent;
        Module<CharacterModule>.Instance.TeacherSubModule.OnStaffCountChanged -= RefreshTeacher;
        Module<CharacterModule>.Instance.OtherStaffSubModule.OnStaffCountChanged -= RefreshOtherStaff;
        Module<CharacterModule>.Instance.SatisfactionSubModule.onSatisfactionChange -= RefreshStaisfaction;
    }


    /// <summary>
    /// The student and overall icons come ready-made from the satisfaction sub-module. For teachers
    /// and other staff, the satisfaction value selects a config entry, and that entry's icon name
    /// is resolved to a sprite.
    /// </summary>
    void RefreshStaisfaction()
    {
        StudentSatisfactionIcon.sprite = Module<CharacterModule>.Instance.SatisfactionSubModule.StudentSatisfactionIcon;
        TeacherSatisfactionIcon.sprite = SpriteTable.GetSprite(ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfaction_Teacher).icon);
        OtherStaffSatisfactionIcon.sprite = SpriteTable.GetSprite(ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(Module<CharacterModule>.Instance.SatisfactionSubModule.EmployeeSatisfaction_OtherStaff).icon);
        AllSatisfactionIcon.sprite = Module<CharacterModule>.Instance.SatisfactionSubModule.AllSatisfactionIcon;
    }

    /// <summary>
    /// Each count is the length of the matching sub-module's list, converted to text.
    /// </summary>
    void RefreshTeacher()
    {
        TeacherCountText.text = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count.ToString();
    }

    void RefreshOtherStaff()
    {
        OtherStaffCountText.text = Module<CharacterModule>.Instance.OtherStaffSubModule.staffList.Count.ToString();
    }

    void RefreshStudent()
    {
        StudentCountText.text = Module<CharacterModule>.Instance.StudentSubModule.studentList.Count.ToString();
    }
}
