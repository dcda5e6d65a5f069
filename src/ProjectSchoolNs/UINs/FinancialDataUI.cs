/*
 * List cell for one financial entry. It shows the name, the value as income when positive or cost
 * when negative, and the icon only if an icon Image is assigned.
 */
using ProjectSchoolNs.UINs.ListViewNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class FinancialDataUI : ListViewCell<FinancialData>
    {
        [SerializeField] private TextMeshProUGUI nameTMP;
        [SerializeField] private TextMeshProUGUI incomeTMP;
        [SerializeField] private TextMeshProUGUI costTMP;
        [SerializeField] private Image icon;
        
        protected override void OnSetData(FinancialData data)
        {
            nameTMP.text = data.Name;
            SetIncome(data.Value);
            SetCost(data.Value);

            if (icon)
            {
                icon.sprite = data.Icon;
            }
        }

        private void SetIncome(int value)
        {
            incomeTMP.text = value > 0 ? $"+{value}" : null;
        }

        private void SetCost(int value)
        {
            costTMP.text = value < 0 ? value.ToString() : null;
        }
    }
} //end of namespace
