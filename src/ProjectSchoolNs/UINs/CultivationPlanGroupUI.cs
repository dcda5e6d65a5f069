/*
 * Renders the header cell for one organization's group in the cultivation list: its big icon, its
 * name and a count of plans in progress. OnSetData fills these from the group context's widget and
 * sets the fold toggle to the group's open state. The fold toggle writes back into the bound group
 * data and flips an arrow graphic, so the fold state is kept in the data rather than in the cell.
 */
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs.ListViewNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CultivationPlanGroupUI: ListViewCell<IViewDataGroup<CultivationPlan, CultivationPlanGroupContext>>
    {
        [SerializeField]
        private TextMeshProUGUI counter;
        [SerializeField]
        private GameObject baseGroup;
        [SerializeField]
        private GameObject facilityTitleGroup;
        [SerializeField]
        private TextMeshProUGUI facilityName;
        [SerializeField]
        private Image image;
        [SerializeField]
        private Toggle foldedButton;
        [SerializeField]
        private Image toggleArrow;

        private void Awake()
        {
            if (foldedButton)
            {
                foldedButton.onValueChanged.AddListener(Folded);
            }
        }
        
        private void Folded(bool isOn)
        {
            // The fold state is written to the bound group data, not kept in the cell.
            GenericData.IsOpen = isOn;
            UpdateToggleArrow(isOn);
        }
        private void UpdateToggleArrow(bool isOn)
        {
            if (!toggleArrow)
            {
                return;
            }

            // Syncing without notify keeps this call from re-entering Folded through
            // onValueChanged.
            foldedButton.SetIsOnWithoutNotify(isOn);
            var baseScale = toggleArrow.rectTransform.localScale;

            // Mirrors the arrow vertically: open shows it flipped (y = -1) and closed shows it
            // upright (y = 1); x and z are kept.
            baseScale.y = isOn ? -1 : 1;
            toggleArrow.rectTransform.localScale = baseScale;
        }
        
        private void ShowName(CultivationWidget data)
        {
            baseGroup.SetActive(false);
            facilityTitleGroup.gameObject.SetActive(true);
      
            image.sprite = data.organization.GetBigIcon();
            facilityName.text = data.organization.GetName();
            
        }
        
        private void RefreshCounter(CultivationWidget data)
        {
            int count = 0;
            foreach (var plan in  data.CultivationPlans)
            {
                if (plan.State == CultivationPlanState.cultivating)
                {
                    count++;
                }
            }
            
            // Shows the number of cultivating plans against the widget's plan count; e.g. 2
            // cultivating plans with CultivationPlansCount 5 gives "2/5".
            counter.text = $"{count}/{data.CultivationPlansCount}";
        }

        protected override void OnSetData(IViewDataGroup<CultivationPlan, CultivationPlanGroupContext> data)
        {
            ShowName(data.Context.CultivationWidget);
            RefreshCounter(data.Context.CultivationWidget);
            foldedButton.isOn = data.IsOpen;
        }
    }
}
