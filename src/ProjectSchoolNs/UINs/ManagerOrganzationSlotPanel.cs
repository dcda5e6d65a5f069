/*
 * Lets the player assign items to a management widget's slots. SetData stores the widget, opens
 * the panel and hands the widget to the bar. The first opening during the tutorial shows the
 * organization wiki once. Finish closes this panel and returns the UI stack to the organization
 * panel.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.Management;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ManagerOrganzationSlotPanel : UIPanelBase
    {
        public UI_ManagerWidgetBar bar;
        public Button finish;
        [System.NonSerialized]
        public ManagementWidget managementWidget;

        public void SetData(ManagementWidget managementWidget)
        {
            this.managementWidget = managementWidget;
            // The panel is opened before the bar is bound, so the bar fills an already visible
            // panel.
            OpenPanel();
            bar.SetData(managementWidget);
        }

        protected override void Start()
        {
            base.Start();
            finish.onClick.AddListener(Finish);
            if (Module<GlobalVariableModule>.Instance.SVC.GetValue("NeedTutorial", false) &&
                Module<GlobalVariableModule>.Instance.SVC.GetValue("FirstOpenManagerOrganzationSlotPanel", true))
            {
                Module<GlobalVariableModule>.Instance.SVC.SetValue("FirstOpenManagerOrganzationSlotPanel", false);
                // 打开组织模块的百科
                UI_Main.Instance.ShowWiki("组织");
            }
        }

        private void Finish()
        {
            // The panel closes before the state stack is reset, and the organization panel is
            // pushed and opened afterwards.
            ClosePanel();

            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.OrganizationPanel);
            UI_Main.Instance.OrganizationPanel.OpenPanel();
        }
    }
}
