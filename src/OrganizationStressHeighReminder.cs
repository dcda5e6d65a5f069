/*
 * Tracks the stress sub-module's overflowing organizations. Check copies them into a local list at
 * Start and on each OnChanged event, then updates the counter and visibility. The tooltip puts a
 * formatted count line above the organizations' names. Clicks cycle through the list, selecting
 * each organization, focusing it in the organization graph and opening its crew page.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ReminderNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;

public class OrganizationStressHeighReminder : ReminderUIBase
{
	public TextMeshProUGUI Counter;

	private int index;

	private List<Organization> organizations;

	private int i;

	public override void Awake()
	{
		base.Awake();
		// Subscribed in Awake, ahead of Start; Check creates the list on first use, so an early
		// event is still handled.
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OrganizationStressSubModule.OnChanged += Check;
	}

	private void OnDestroy()
	{
		Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OrganizationStressSubModule.OnChanged -= Check;
	}

	public void Start()
	{
		ShowReminder = false;
		Check();
	}

	public override void Check()
	{
		if (organizations == null)
		{
			organizations = new List<Organization>();
		}
		organizations.Clear();
		organizations.AddRange(Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OrganizationStressSubModule.OverflowOrganization);
		if (organizations.Count > 0)
		{
			ShowReminder = true;
			// The counter is left untouched when the list empties, since the reminder is hidden
			// then.
			Counter.text = organizations.Count.ToString();
		}
		else
		{
			ShowReminder = false;
		}
	}

	public override void DestoryTipsData(GameObject destoryObject)
	{
		Helpers.DestroySelf(destoryObject);
	}

	public override GameObject GetTipsData()
	{
		if (CollectionUtility.IsNullOrEmpty(organizations))
		{
			return null;
		}
		using StringUtility.Scope scope = StringUtility.NewStringBuilderScope();
		scope.Sb.AppendLine(Framework.I18nMgr.GetFormartText("组织压力超负荷", "{0}个组织压力超负荷，尝试调整组织结构或更换管理者", organizations.Count));
		foreach (Organization organization in organizations)
		{
			scope.Sb.Append('\t');
			scope.Sb.AppendLine(organization.GetName());
		}
		return TipsUtility.GetTextTips(scope.Sb.ToString());
	}

	public override void OnClick()
	{
		if (CollectionUtility.IsNullOrEmpty(organizations))
		{
			return;
		}
		// Wrap before use: after the last organization the next click returns to index 0, and a
		// shrunk list also restarts at 0.
		index = ((index >= organizations.Count) ? 0 : index);
		try
		{
			Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(organizations[index]);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			// When selection fails, the graph, inspector page and prompt are skipped and the index
			// does not advance, so the next click tries the same organization again.
			return;
		}
		UI_Main.Instance.OrganizationGraph.OpenAndFocus(organizations[index]);
		if ((bool)ObjectInspectorPanel.Instance)
		{
			ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
		}
		CommonUIToolKit.AddPromptBox("人员分配页");
		index++;
	}
}
