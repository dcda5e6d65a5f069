/*
 * Finds classes in the lesson module's error set and opens the course editor for them. Check keeps
 * every errored class that has a lesson plan, whatever its error. The tooltip is built from the
 * whole error set instead, so it can name classes that the counter leaves out. Each click edits
 * the next kept class in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ReminderNs;
using TMPro;
using UnityEngine;

public class ClassReminder : ReminderUIBase
{
	private List<global::ProjectSchoolNs.OrganizationalNs.Class> noCourseClassList = new List<global::ProjectSchoolNs.OrganizationalNs.Class>();

	private int selectIndex;

	public TextMeshProUGUI Counter;

	public void Start()
	{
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
			// The plan's state flags are not inspected here; finding a plan is enough for a class
			// to count.
			if (Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(item, out var _))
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
		CourseReminderTips uIDataInstanceComponment = ObjectTable.GetUIDataInstanceComponment<CourseReminderTips>("CourseReminderTips", UILayer.MiddleUI);
		// Passes a fresh list of the whole error set rather than noCourseClassList, so classes
		// without a plan also appear in the tooltip.
		uIDataInstanceComponment.SetData(Module<LessonModule>.Instance.ClassLessonPlanStateErrors.ToList());
		return uIDataInstanceComponment.gameObject;
	}

	public override void OnClick()
	{
		if (noCourseClassList.Count <= 0)
		{
			return;
		}
		try
		{
			// Clamp, then advance with wrap-around, so clicks keep cycling even after the list
			// shrinks.
			selectIndex = Mathf.Clamp(selectIndex, 0, noCourseClassList.Count - 1);
			UI_Main.Instance.CoursePanel.EditClass(noCourseClassList[selectIndex]);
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
