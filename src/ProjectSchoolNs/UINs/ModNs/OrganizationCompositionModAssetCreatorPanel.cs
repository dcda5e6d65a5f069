/*
 * Edits an organization composition mod asset, reusing the shared mod-asset edit flow and adding
 * one sub-panel for basic facility settings.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using SerializeField = UnityEngine.SerializeField;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 设施定义
    /// </summary>
    public class OrganizationCompositionModAssetCreatorPanel : ModAssetEditPanelBase<OrganizationCompositionModAsset.Creator>,
        IOrganizationCompositionModAssetEditorPanel
    {
        [SerializeField] private FacilityBasicEditPanel facilityBasicEditPanel;

        protected override void OnInit()
        {
            base.OnInit();

            // Added after base.OnInit, so it joins whatever sub-panels the base registers.
            editSubPanels.Add(facilityBasicEditPanel);
        }
    }
}
