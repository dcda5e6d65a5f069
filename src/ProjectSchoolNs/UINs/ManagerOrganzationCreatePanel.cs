/*
 * Sets up a newly created organization: SetData binds the organization, gives it a random icon
 * name and fills the name fields from the organization and its "主任" job slot. Typed names go
 * through the dirty-word filter before being written to the organization or to the management
 * widget's job name. Finish checks the management widget's slots and then closes this panel. If
 * any slot is unlocked, it opens the slot panel for that widget. Otherwise it returns to the
 * organization panel.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.Management;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class ManagerOrganzationCreatePanel : UIPanelBase
	{
		public Image icon;
		public Button ChangeIcon;
		public Organization organization;
		public TMP_InputField organizationName;
		public TMP_InputField jobName;
		public UI_JobSlotSingleV2 managerSlot;
		public Button finish;
		private SingleJobSlot jobSlot;
		[System.NonSerialized]
		public ManagementWidget _managementWidget;

		/// <summary>
		/// Finds the first ManagementWidget among the organization's modules on first use and
		/// caches it. If there is none, it returns null and scans again on the next call.
		/// </summary>
		public ManagementWidget managementWidget
		{
			get
			{
				if (_managementWidget == null)
				{
					foreach (OrganizationWidget widget in organization.modules)
						if (widget is ManagementWidget temp)
						{
							_managementWidget = temp;
							break;
						}
				}

				return _managementWidget;
			}
		}
		
		

		private void Start()
		{
			ChangeIcon.onClick.AddListener(SetIcon);
			organizationName.onValueChanged.AddListener(OrganizationNameChanged);
			jobName.onValueChanged.AddListener(OnJobSlotNameChanged);
			jobSlot = null;
			organization.TryGetJobSlot("主任", out jobSlot);
			managerSlot.SetData(jobSlot);
			finish.onClick.AddListener(Finish);
			// The wiki opens only while the tutorial flag is on and the first-open flag is still
			// true. The flag is cleared first, so this happens once per saved state.
			if (Module<GlobalVariableModule>.Instance.SVC.GetValue("NeedTutorial", false) && Module<GlobalVariableModule>.Instance.SVC.GetValue("FirstOpenManagerOrganzationCreatePanel", true))
			{
				Module<GlobalVariableModule>.Instance.SVC.SetValue("FirstOpenManagerOrganzationCreatePanel", false);
				// 打开组织模块的百科
				UI_Main.Instance.ShowWiki("组织");
			}
		}
		
		private void Update()
		{
			// The icon is polled every frame, so changes made elsewhere show up without a
			// callback.
			icon.sprite = organization.GetIcon();
		}

		private void OrganizationNameChanged(string arg0)
		{

			// The filter rewrites arg0 in place, so only the filtered text reaches the
			// organization.
			Singleton<GreenGameManager>.Instance.TryReplaceDirtyWord(ref arg0);
			organization.SetCustomName(arg0);
		}
		
		private void OnJobSlotNameChanged(string arg0)
		{
			Singleton<GreenGameManager>.Instance.TryReplaceDirtyWord(ref arg0);
			managementWidget.JobName = arg0;
		}

		private void SetIcon()
		{
			var panel = ObjectTable.GetUIDataInstanceComponment<IconSelectPanel>("IconSelectPanel", UILayer.TopUI);

			panel.SetData(organization);
			panel.OnClose.AddListener(SetIconWindowClose);
		}
		
		private void SetIconWindowClose()
		{
			icon.sprite = organization.GetIcon();
		}
		
		public void SetData(Organization curOrganization)
		{
			organization = curOrganization;
			string iconName = Module<OrganizationModule>.Instance.GetRandomIconName();
			organization.SetCustomSetIconName(iconName);
			organizationName.text = organization.GetName();
			organization.TryGetJobSlot("主任",out jobSlot);
			managerSlot.SetData(jobSlot);
			// Assigning text fires onValueChanged if Start has already added the listeners, so the
			// name then passes through OnJobSlotNameChanged too.
			jobName.text = jobSlot.GetJobSlotName();
			icon.sprite = organization.GetIcon();
		}
		
		private void Finish()
		{
			bool needSendToSelectSlot = false;
			foreach (var managementCoreSlot in managementWidget.slots)
			{
				if (!managementCoreSlot.isLock())
				{
					needSendToSelectSlot = true;
					break;
				}
			}

			if (needSendToSelectSlot)
			{
				UI_Main.Instance.PopAllStates();
				var managerOrganzationSlotPanel = ObjectTable.GetUIDataInstanceComponment<ManagerOrganzationSlotPanel>("ManagerOrganzationSlotPanel", UILayer.TopUI);
				UI_Main.Instance.PushState(managerOrganzationSlotPanel);
				// _managementWidget is already filled here because the slot loop above read the
				// lazy property.
				managerOrganzationSlotPanel.SetData(_managementWidget);
			}
			else
			{
				UI_Main.Instance.PopAllStates();
				UI_Main.Instance.PushState(UI_Main.Instance.OrganizationPanel);
				UI_Main.Instance.OrganizationPanel.OpenPanel();
			}
			ClosePanel();
		}
	}
}
