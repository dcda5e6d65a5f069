/*
 * Counts students who have no main organization and shows that count. Each such student is tagged
 * with a no-job custom property, and the tag is removed from everyone else. Check runs at Start,
 * on job changes and on student-count changes, and it queues or removes the director event cached
 * at Start. Clicking opens the student panel.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs.ReminderNs;
using TMPro;
using UnityEngine;

public class StudentNoClassReminder : ReminderUIBase
{
	public TextMeshProUGUI Counter;

	private int studentNoClass;

	private DirectorEvent directorEvent;

	private int i;

	public void Start()
	{
		// Cached here, before the first Check below uses it.
		directorEvent = Module<EventDirectorModule>.Instance.config.DE_NotClass;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnJobChanged += Check;
		Module<global::ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += Check;
		ShowReminder = false;
		Check();
	}

	private void OnDestroy()
	{
		if (Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance != null)
		{
			Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnJobChanged -= Check;
		}
		if (Module<global::ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule != null)
		{
			Module<global::ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= Check;
		}
	}

	public override void Check()
	{
		// Reset because the count is rebuilt from scratch on each check.
		studentNoClass = 0;
		foreach (CharacterEntity student in Module<global::ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule.studentList)
		{
			// Every pass updates the tag on every student, so a student who later gets a class
			// loses the property at the next check.
			if (student.CharacterInfo.Job.MainOrganization == null)
			{
				student.AddCharacterCustomProperty<NoJobProperty>(CharacterCustomPropertyType.NoJobProperty);
				studentNoClass++;
			}
			else
			{
				student.RemoveCharacterCustomProperty(CharacterCustomPropertyType.NoJobProperty);
			}
		}
		Counter.text = studentNoClass.ToString();
		if (studentNoClass > 0)
		{
			ShowReminder = true;
			// Queues this director event on every check while students lack a class; one
			// already queued keeps its wait.
			Module<EventDirectorModule>.Instance.AddEvent(directorEvent, is_override: true);
		}
		else
		{
			Module<EventDirectorModule>.Instance.RemoveEvent(directorEvent);
			ShowReminder = false;
		}
	}

	public override void DestoryTipsData(GameObject destoryObject)
	{
		Helpers.DestroySelf(destoryObject);
	}

	public override GameObject GetTipsData()
	{
		// Uses the count from the last Check rather than a fresh scan.
		return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("X个学生未分配班级", "{0}个学生未分配班级", studentNoClass));
	}

	public override void OnClick()
	{
		UI_Main.Instance.PopAllStates();
		UI_Main.Instance.PushState(UI_Main.Instance.studentPanel);
	}
}
