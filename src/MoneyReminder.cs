/*
 * Shows a reminder and sets an important red point keyed "Money" while the school's money is below
 * 500. The check runs again on each money change. The tooltip picks a message by how far money has
 * fallen, and a click resets the UI states and opens the data panel on a named tab.
 */
using FrameworkNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ReminderNs;
using UnityEngine;

public class MoneyReminder : ReminderUIBase
{
	private RedPointHandler redPointHandler = new RedPointHandler(TypeRedPoint.Important, "Money");

	public void Start()
	{
		Module<SchoolModule>.Instance.onMoneyChange += OnMoneyChanged;
		// There is no initial Check here, so the reminder stays hidden until the first money
		// change.
		ShowReminder = false;
	}

	private void OnDestroy()
	{
		Module<SchoolModule>.Instance.onMoneyChange -= OnMoneyChanged;
	}

	private void OnMoneyChanged(int Count, MoneyUseType useType)
	{
		Check();
	}

	public override void Check()
	{
		if (Module<SchoolModule>.Instance.money < 500)
		{
			ShowReminder = true;
			redPointHandler.Set = true;
		}
		else
		{
			ShowReminder = false;
			redPointHandler.Set = false;
		}
	}

	public override void DestoryTipsData(GameObject destoryObject)
	{
		Helpers.DestroySelf(destoryObject);
	}

	public override GameObject GetTipsData()
	{
		string text = "";
		// The thresholds run from mild to severe, and each later match overwrites the text, so the
		// lowest band reached wins. Money of -30000 passes the 500, 0, -10000 and -25000 tests and
		// keeps the -25000 message. At 500 or more the text stays empty.
		if (Module<SchoolModule>.Instance.money < 500)
		{
			text = Framework.I18nMgr.GetText("即将负债");
		}
		if (Module<SchoolModule>.Instance.money < 0)
		{
			text = Framework.I18nMgr.GetText("负债");
		}
		if (Module<SchoolModule>.Instance.money < -10000)
		{
			text = Framework.I18nMgr.GetText("严重负债");
		}
		if (Module<SchoolModule>.Instance.money < -25000)
		{
			text = Framework.I18nMgr.GetText("即将破产");
		}
		if (Module<SchoolModule>.Instance.money < -50000)
		{
			text = Framework.I18nMgr.GetText("破产");
		}
		return TipsUtility.GetTextTips(text);
	}

	public override void OnClick()
	{
		UI_Main.Instance.PopAllStates();
		UI_Main.Instance.PushState(UI_Main.Instance.dataPanel);
		UI_Main.Instance.dataPanel.TabControl.SelectTab("财务");
	}
}
