/*
 * Shows a reminder when research is possible but no research target is set. The check runs again
 * when the research module count or research state changes, and on the twenty-minute timer tick.
 * Clicking clears the UI state stack and opens the technology panel.
 */
using FrameworkNs.EventNs;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs.ReminderNs;
using UnityEngine;

public class ResearchReminder : ReminderUIBase, IEventListener
{
	public void Start()
	{
		Module<global::ProjectSchoolNs.TechnologyModule>.Instance.OnResearchModuleCountChanged += Check;
		Module<global::ProjectSchoolNs.TechnologyModule>.Instance.OnResearchStateChanged += Check;
		Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.AddListener(Check);
		ShowReminder = false;
		Check();
	}

	private void OnDestroy()
	{
		// Each module is null-checked before unsubscribing, so destruction after a module is gone
		// does not throw.
		if (Module<global::ProjectSchoolNs.TechnologyModule>.Instance != null)
		{
			Module<global::ProjectSchoolNs.TechnologyModule>.Instance.OnResearchModuleCountChanged -= Check;
			Module<global::ProjectSchoolNs.TechnologyModule>.Instance.OnResearchStateChanged -= Check;
		}
		if (Module<TimeModule>.Instance != null && Module<TimeModule>.Instance.TaskSubModule != null)
		{
			Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.RemoveListener(Check);
		}
	}

	public override void Check()
	{
		// Both conditions must hold: with a target already set, or with nothing researchable, the
		// reminder hides.
		ShowReminder = !Module<global::ProjectSchoolNs.TechnologyModule>.Instance.HasResearchTarget && Module<global::ProjectSchoolNs.TechnologyModule>.Instance.CanResearch;
	}

	public override void DestoryTipsData(GameObject destoryObject)
	{
		Helpers.DestroySelf(destoryObject);
	}

	public override GameObject GetTipsData()
	{
		return TipsUtility.GetTextTips(Framework.I18nMgr.GetText("没有设置研究课题"));
	}

	public override void OnClick()
	{
		UI_Main.Instance.PopAllStates();
		UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
	}
}
