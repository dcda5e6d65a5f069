/*
 * Panel for a school store module. SetData stores the module, opens the panel and fills the bar.
 * Finish closes the panel and selects the module's organization on the map. On Start, a wiki page
 * is shown once if tutorials are enabled.
 */
using FrameworkNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs
{
    public class SchoolStoreModuleSlotPanel : UIPanelBase
    {
        public SchoolStoreBar bar;
        public Button finish;
        public SchoolStoreModule schoolStoreModule;
        public void SetData(SchoolStoreModule schoolStoreModule)
        {
            this.schoolStoreModule = schoolStoreModule;
            OpenPanel();
            bar.SetData(schoolStoreModule);
        }

        protected override void Start()
        {
            base.Start();
            finish.onClick.AddListener(Finish);
            // Missing keys default to NeedTutorial false and first-open true, so the wiki appears
            // only when tutorials were turned on.
            if (Module<GlobalVariableModule>.Instance.SVC.GetValue("NeedTutorial", false) && Module<GlobalVariableModule>.Instance.SVC.GetValue("FirstOpenManagerOrganzationCreatePanel", true))
            {
                // The flag is cleared before the wiki is shown, so later panel starts skip it.
                Module<GlobalVariableModule>.Instance.SVC.SetValue("FirstOpenManagerOrganzationCreatePanel", false);
                UI_Main.Instance.ShowWiki("售卖品",false);
            }
        }

        void Finish()
        {
            ClosePanel();
            Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SetSelectObject(schoolStoreModule.organization);
        }
    }
}
