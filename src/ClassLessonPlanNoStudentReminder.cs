/*
 * Collects the classes whose lesson plan is in error because no students are set, shows their
 * count, and lists their names in a tooltip. Check rebuilds that list from the lesson module. It
 * runs once at Start and again whenever any class lesson-plan state changes. Each click selects
 * the next such class on the map and opens its crew page.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs.ReminderNs;
using TMPro;
using UnityEngine;

public class ClassLessonPlanNoStudentReminder : ReminderUIBase
{
	private List<global::ProjectSchoolNs.OrganizationalNs.Class> noCourseClassList = new List<global::ProjectSchoolNs.OrganizationalNs.Class>();

	private int selectIndex;

	public TextMeshProUGUI Counter;

	public void Start()
	{
		// Sends the reminder tween's back-arrival event to PutInDarkRoom.
		ReminderTween.onBackArrived += PutInDarkRoom;
		Module<LessonModule>.Instance.OnAnyClassLessonPlanStateChanged += Check;
		ShowReminder = false;
		Check();
	}

	private void OnDestroy()
	{
		if (!(Module<LessonModule>.Instance == null))
		{
			Module<LessonModule>.Instance.OnAnyClassLessonPlanStateChanged -= Check;
		}
	}

	public override void Check()
	{
		noCourseClassList.Clear();
		foreach (global::ProjectSchoolNs.OrganizationalNs.Class item in Module<LessonModule>.Instance.ClassLessonPlanStateErrors)
		{
			// A class is kept only when its lesson plan can be found and that plan's state flags
			// UnsetStudent. Errored classes with no plan, or with only other errors, are skipped.
			if (Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(item, out var classLessonPlan) && classLessonPlan.ClassLessonPlanState.UnsetStudent)
			{
				noCourseClassList.Add(item);
			}
		}
		ShowReminder = noCourseClassList.Count > 0;
		Counter.text = noCourseClassList.Count.ToString();
	}

	public override void DestoryTipsData(GameObject destoryObject)
	{
		Helpers.DestroySelf(destoryObject);
	}

	public override GameObject GetTipsData()
	{
		using StringUtility.Scope scope = StringUtility.NewStringBuilderScope();
		scope.Sb.AppendLine(Framework.I18nMgr.GetText("班级未配置学生:"));
		foreach (global::ProjectSchoolNs.OrganizationalNs.Class noCourseClass in noCourseClassList)
		{
			scope.Sb.Append('\t');
			scope.Sb.AppendLine(noCourseClass.GetName());
		}
		return TipsUtility.GetTextTips(scope.Sb.ToString());
	}

	public override void OnClick()
	{
		if (noCourseClassList.Count <= 0)
		{
			return;
		}
		try
		{
			// Clamping covers a list that shrank since the last click: an index of 4 with 2
			// classes left becomes 1.
			selectIndex = Mathf.Clamp(selectIndex, 0, noCourseClassList.Count - 1);
			Module<global::ProjectSchoolNs.WorldNs.MapModule>.Instance.MapSelecterSubModule.SelectObject(noCourseClassList[selectIndex]);
			global::ProjectSchoolNs.UINs.ObjectInspectorPanel.Instance.organizationInspector.SelectPage(global::ProjectSchoolNs.UINs.OrganizationInspector.CrewPageIndex);
			// Advance and wrap so that repeated clicks cycle through the classes: with 3 classes,
			// clicks visit 0, 1, 2, 0.
			selectIndex++;
			if (selectIndex >= noCourseClassList.Count)
			{
				selectIndex = 0;
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
	}
}
