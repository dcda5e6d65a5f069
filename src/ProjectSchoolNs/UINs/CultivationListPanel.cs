/*
 * Shows every cultivation widget from the cultivation module as a foldable group of its plans in a
 * vertical list view. Opening the panel builds the list. While enabled, the panel listens to the
 * module's state-change event and rebuilds the list on each change. RefreshData rebuilds through a
 * refresh scope: it adds one group per widget, and each group's context carries the widget and its
 * plan list. The scope's applied changes are then passed to the view.
 */
using FrameworkNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class CultivationListPanel:UIPanelBase
    {
        [SerializeField]
        private CultivationPlanVerticalView cultivationPlanVerticalView;
        [SerializeField]
        private CultivationPlanListViewCell listViewCell;
        
        private ViewDataList<CultivationPlan, CultivationPlanGroupContext>
            cultivationPlans = new ViewDataList<CultivationPlan, CultivationPlanGroupContext>();

        protected override void OnEnable()
        {
            base.OnEnable();
            Module<CultivationModule>.Instance.OnCultivationStateChanged += Refresh;
        }

        protected override void OnDisable()
        {
            Module<CultivationModule>.Instance.OnCultivationStateChanged -= Refresh;
            base.OnDisable();
        }

        public override void OpenPanel()
        {
            base.OpenPanel();
       
            RefreshData();
        }

        private void Refresh(CultivationPlan arg2)
        {
            // Returns when this component has been destroyed, as reported by Unity's overloaded
            // bool conversion.
            if (!this)
            {
                return;
            }
            RefreshData();
        }
        
        private void RefreshData()
        {
            cultivationPlanVerticalView.SetCellComponentPrefab(listViewCell);
     
            using (var scope = cultivationPlans.NewRefreshScope(cultivationPlanVerticalView))
            {
                foreach (var info in Module<CultivationModule>.Instance.cultivationWidgets)
                {
                    // Group contexts are keyed by the organization id string, so each organization
                    // maps to one group.
                    var groupContext = cultivationPlans.TakeViewDataGroupContext(info.organization.Id.ToString());
                    groupContext.CultivationWidget = info;
                    groupContext.CultivationPlans = info.CultivationPlans;
                    scope.AddGroup(info.CultivationPlans,groupContext);
                }
                cultivationPlanVerticalView.UpdateContents(scope.ApplyChanged());
            }
        }
    }
}
