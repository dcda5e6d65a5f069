/*
 * Mirrors the stress sub-module's crashed organizations. Check copies them into a local list at
 * Start and on every OnChanged event, then sets the counter and visibility. The tooltip reports
 * only the count. Clicks select an organization, open its crew page and focus it in the
 * organization graph.
 */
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

public class OrganizationStressCrashesReminder : ReminderUIBase
{
	public TextMeshProUGUI Counter;

	private List<Organization> organizations;

	private int i;

	public override void Awake()
	{
		base.Awake();
		// The subscription is made in Awake, so a change can arrive before Start; Check creates
		// the list on first use, so such an early call still works.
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
		organizations.AddRange(Module<global::ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OrganizationStressSubModule.CrashOrganization);
		if (organizations.Count > 0)
		{
			ShowReminder = true;
			// The counter is written only when there are organizations; once the list empties it
			// keeps its old text while hidden.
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
		return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("组织管理失控", "{0}组织管理失控，更换管理者或安抚其情绪", organizations.Count));
	}

	public override void OnClick()
	{
		if (!CollectionUtility.IsNullOrEmpty(organizations))
		{
			// The index is incremented before use and clamped, not wrapped. With three
			// organizations, clicks visit 1, 2, 2, 2. With one, every click visits 0.
			i++;
			i = Mathf.Clamp(i, 0, organizations.Count - 1);
			Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(organizations[i]);
			if ((bool)ObjectInspectorPanel.Instance)
			{
				ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
			}
			CommonUIToolKit.AddPromptBox("人员分配页");
			UI_Main.Instance.OrganizationGraph.OpenAndFocus(organizations[i]);
		}
	}
}
