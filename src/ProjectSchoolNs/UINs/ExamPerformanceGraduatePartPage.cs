/*
 * Shows the graduating students of an exam result in a character list panel, passing a delegate
 * that returns GraduateStudents, no second argument and a localised title. Any exception thrown
 * while filling is logged rather than rethrown, so the caller's loop carries on.
 */
using Zennerix;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static FrameworkNs.Framework;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.UINs
{
	public class ExamPerformanceGraduatePartPage : ExamPerformancePartPage
	{
		[SerializeField]
		private CharacterListPanel characterListPanel;
		public override void SetData(SchoolExamResult schoolExamResult)
		{
			try
			{
				characterListPanel.SetData(() =>
				{
					return schoolExamResult.GraduateStudents;
				}, null, I18nMgr.GetText("考试结果详情"));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

}
