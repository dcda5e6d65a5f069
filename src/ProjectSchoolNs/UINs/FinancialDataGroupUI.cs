/*
 * Header cell for a group of financial entries. It shows the group name and its sum as income or
 * cost, and it hides the expand button when the group has no items. Toggling the button writes the
 * open state back to the bound data.
 */
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ListViewNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FinancialDataGroupUI : ProjectSchoolNs.UINs.ListViewNs.ListViewCell<IViewDataGroup<FinancialData, FinancialDataGroupContext>>
    {
        [SerializeField] private TextMeshProUGUI nameTMP;
        [SerializeField] private TextMeshProUGUI incomeTMP;
        [SerializeField] private TextMeshProUGUI costTMP;
        [SerializeField] private FrameworkNs.UINs.TabTitle expandButton;

        void Awake()
        {
            expandButton.IsOn = true;  //强行刷新
            expandButton.IsOn = false;
            
            expandButton.Events.OnStateChanged.AddListener(OnStateChanged);
        }
        
        void OnStateChanged(bool isOn)
        {
            // The new expanded state is stored on the bound data instead of in this cell.
            GenericData.IsOpen = isOn;
        }

        protected override void OnSetData(IViewDataGroup<FinancialData, FinancialDataGroupContext> data)
        {
            var finacialData = data.Context.FinancialGroupData;
            nameTMP.text = finacialData.Name;
            SetIncome(finacialData.Sum);
            // The same sum goes to both setters, and only one of them shows text: 120 gives "+120"
            // as income, -45 gives "-45" as cost, and 0 shows neither.
            SetCost(finacialData.Sum);
            expandButton.gameObject.SetActive(data.Context.FinancialDatas.Count > 0);  //如果组内为空，那么不显示
            expandButton.IsOn = data.IsOpen;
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
