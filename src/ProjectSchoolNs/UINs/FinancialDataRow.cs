/*
 * Row that writes one value into either the income or the cost text. Positive values get a plus
 * sign, negative values go to cost, and zero leaves both blank.
 */
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FinancialDataRow : MonoBehaviour
    {
        public TextMeshProUGUI nameTMP;
        [SerializeField] private TextMeshProUGUI incomeTMP;
        [SerializeField] private TextMeshProUGUI costTMP;

        public void SetValue(int value)
        {
            SetIncome(value);
            SetCost(value);
        }
        
        public void SetIncome(int value)
        {
            incomeTMP.text = value > 0 ? $"+{value}" : null;
        }

        public void SetCost(int value)
        {
            costTMP.text = value < 0 ? value.ToString() : null;
        }
    }
} //end of namespace
