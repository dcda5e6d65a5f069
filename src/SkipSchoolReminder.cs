/*
 * Displays how many students are currently skipping school. It reads the count from the
 * skip-school module at Start and whenever that count changes. A click does nothing.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs.ReminderNs;
using TMPro;
using UnityEngine;

public class SkipSchoolReminder : ReminderUIBase
{
	public TextMeshProUGUI Counter;

	public void Start()
	{
		Module<SkipSchoolModule>.Instance.OnSkipStudentCountChanged += Check;
		ShowReminder = false;
		Check();
	}

	private void OnDestroy()
	{
		Module<SkipSchoolModule>.Instance.OnSkipStudentCountChanged -= Check;
	}

	public override void Check()
	{
		if (Module<SkipSchoolModule>.Instance.currenteSkipSchoolStudentCount > 0)
		{
			Counter.text = Module<SkipSchoolModule>.Instance.currenteSkipSchoolStudentCount.ToString();
			// Visibility is toggled with Show and Hide here instead of by assigning ShowReminder.
			Show();
		}
		else
		{
			Hide();
		}
	}

	public override void DestoryTipsData(GameObject destoryObject)
	{
		Helpers.DestroySelf(destoryObject);
	}

	public override GameObject GetTipsData()
	{
		return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("X个学生没有正常出勤", "{0}个学生没有正常出勤", Module<SkipSchoolModule>.Instance.currenteSkipSchoolStudentCount));
	}

	public override void OnClick()
	{
	}
}
