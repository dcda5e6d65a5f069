/*
 * Watches required job slots that are empty in organizations whose facility is open, shows their
 * count, and raises or clears a director event to match. Organization open and remove, job
 * changes, required-slot empty and fill, facility open-state changes and a twenty-minute timer
 * tick all funnel into Check, which rebuilds the list. The tooltip names each slot's organization.
 * Clicks step through the slots, selecting and focusing the organization and opening its crew
 * page.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ReminderNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;

public class JobSlotNoMemberReminder : ReminderUIBase
{
	private readonly List<JobSlot> list = new List<JobSlot>();

	private int index;

	public TextMeshProUGUI Counter;

	public void Start()
	{
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnOrganizationRemove += OnOrganizationChanged;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnJobChanged += Check;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.onNessaryJobSlotEmpty += Check;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.onNessaryJobSlotFill += Check;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnOrganizationOpen += OnOrganizationChanged;
		Module<MapModule>.Instance.FacilitySubModule.OnFacilityOpenStateChanged += OnFacilityOpenStateChanged;
		Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.AddListener(Check);
		ShowReminder = false;
		Check();
	}

	/// <summary>
	/// Adapter that lets the facility event, which passes a facility, call the parameterless Check.
	/// </summary>
	private void OnFacilityOpenStateChanged(MapFacility obj)
	{
		Check();
	}

	/// <summary>
	/// Same adapter for the organization open and remove events; the organization passed in is
	/// ignored.
	/// </summary>
	private void OnOrganizationChanged(global::ProjectSchoolNs.OrganizationalNs.OrganizationBase obj)
	{
		Check();
	}

	private void OnDestroy()
	{
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnOrganizationOpen -= OnOrganizationChanged;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnOrganizationRemove -= OnOrganizationChanged;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnJobChanged -= Check;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.onNessaryJobSlotEmpty -= Check;
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.onNessaryJobSlotFill -= Check;
		Module<MapModule>.Instance.FacilitySubModule.OnFacilityOpenStateChanged -= OnFacilityOpenStateChanged;
		if (!(Module<TimeModule>.Instance == null))
		{
			Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.RemoveListener(Check);
		}
	}

	/// <summary>
	/// Adapter for the job-slot events; the slot passed in is ignored and the whole list is
	/// rebuilt.
	/// </summary>
	private void Check(JobSlot obj)
	{
		Check();
	}

	public override void Check()
	{
		list.Clear();
		if (Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.NessaryEmptyJobSlot.Count > 0)
		{
			foreach (JobSlot item in Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.NessaryEmptyJobSlot)
			{
				// A slot counts only when its organization converts to true and that
				// organization's facility state is OpenState. A missing facility makes the
				// null-conditional yield null, so the slot is skipped.
				if ((bool)item.Organization && item.Organization.MapFacility?.FacilityState is global::ProjectSchoolNs.WorldNs.FacilityNs.OpenState)
				{
					list.Add(item);
				}
			}
		}
		Counter.text = list.Count.ToString();
		ShowReminder = list.Count > 0;
		// The event is added without override while slots stay unfilled and removed once none
		// remain, so it follows the reminder's visibility.
		if (ShowReminder)
		{
			Module<EventDirectorModule>.Instance.AddEvent(Module<EventDirectorModule>.Instance.config.DE_JobSlotNoMember, is_override: false);
		}
		else
		{
			Module<EventDirectorModule>.Instance.RemoveEvent(Module<EventDirectorModule>.Instance.config.DE_JobSlotNoMember);
		}
	}

	public override void DestoryTipsData(GameObject destoryObject)
	{
		Helpers.DestroySelf(destoryObject);
	}

	public override GameObject GetTipsData()
	{
		using StringUtility.Scope scope = StringUtility.NewStringBuilderScope();
		scope.Sb.AppendLine(Framework.I18nMgr.GetText("设施必要职位未分配人员"));
		foreach (JobSlot item in list)
		{
			scope.Sb.Append('\t');
			scope.Sb.AppendLine(item.Organization.GetName());
		}
		return TipsUtility.GetTextTips(scope.Sb.ToString());
	}

	public override void OnClick()
	{
		if (list.Count <= 0)
		{
			return;
		}
		// Wrap before use, so a list that shrank since the last click restarts at index 0.
		index = ((index >= list.Count) ? 0 : index);
		try
		{
			Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(list[index].Organization);
		}
		catch (System.Exception exception)
		{
			Debug.LogException(exception);
		}
		// Focus runs even when the selection threw, acting on whatever target is currently
		// selected.
		Module<MapModule>.Instance.MapSelecterSubModule.selectTarget.Focus(0.1f);
		if ((bool)ObjectInspectorPanel.Instance)
		{
			ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
		}
		CommonUIToolKit.AddPromptBox("人员分配页");
		// Advance every time; the wrap at the top of the next click brings it back into range.
		index++;
	}
}
