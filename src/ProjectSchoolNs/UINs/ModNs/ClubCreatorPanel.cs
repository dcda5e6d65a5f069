/*
 * Edit panel for club creator mod assets. On init it reloads the furniture tables, then registers
 * the basic facility and club widget sub-panels; on reset it pushes the serialized data into them.
 * The back action closes an open court editor before doing anything else.
 */
using FrameworkNs;
using static ProjectSchoolNs.OrganizationalNs.ClubModAsset;
using ProjectSchoolNs.UINs.DataEditNs;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubCreatorPanel : ModAssetEditPanelBase<Creator>, IOrganizationCompositionModAssetEditorPanel, IDataEditPanel
    {
        [SerializeField]
        private FacilityBasicEditPanel facilityBasicEditPanel;

        [SerializeField]
        private ClubWidgetEditPanel clubWidgetEditPanel;

        [SerializeField]
        private ClubCourtEditPanel clubCourtEditPanel;

        protected override void OnInit()
        {
            // The furniture tables are remapped and reloaded before base.OnInit runs.
            Singleton<FurnitureAssetTable>.Instance.RemapDlcFurnitures();
            Singleton<FurnitureAssetTable>.Instance.ReloadFurnitureModAssets();
            base.OnInit();
            // Only these two sub-panels join editSubPanels; the court panel is handled separately,
            // through BigBack.
            editSubPanels.Add(facilityBasicEditPanel);
            editSubPanels.Add(clubWidgetEditPanel);
        }

        protected override void OnResetEdit()
        {
            base.OnResetEdit();
            facilityBasicEditPanel.SetData(new FacilityBasicEditContext
            {
                SerializeData = data.SerializeData
            });
            clubWidgetEditPanel.SetData(data.SerializeData.Club);
        }

        /// <summary>
        /// If the court editor is open, back closes just that panel and returns true; otherwise the
        /// base handling runs.
        /// </summary>
        public override bool BigBack()
        {
            if ((bool)clubCourtEditPanel && clubCourtEditPanel.isOpen)
            {
                clubCourtEditPanel.ClosePanel();
                return true;
            }
            return base.BigBack();
        }
    }
}
