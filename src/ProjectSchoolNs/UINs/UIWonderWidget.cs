/*
 * Shows a wonder organization's efficiency and facility description, hiding itself for
 * organizations that are not wonders.
 */
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class UIWonderWidget : DataUIBase<Organization>
    {
        public TextMeshProUGUI efficiencyTitleText;
        public TextMeshProUGUI efficiencyText;
        public TextMeshProUGUI descriptionText;

        protected override void RefreshUI(Organization data)
        {
            if (!data)
            {
                return;
            }
            // The texts are still filled while the widget is hidden.
            gameObject.SetActive(data.isWonder);
            // The title always uses the Classroom efficiency type's text.
            efficiencyTitleText.text = TextTable.GlobalTable.organizationEfficiencyTextDict[Zennerix.OrganizationSystem.OrganizationEfficiencyType.Classroom].titleI18n.GetText();
            efficiencyText.text = TextUtil.Percent(data.efficiency);
            // The description is read through MapFacility, which must be non-null here.
            descriptionText.text = data.MapFacility.Facility.GetFacilityDescription();
        }
    }
}
