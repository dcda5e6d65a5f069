/*
 * List cell that pairs FinancialDataGroupUI headers with FinancialDataUI rows for financial
 * entries.
 */
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FinancialDataListViewCell : ViewDataListViewCell<FinancialDataGroupUI, FinancialDataUI, FinancialData, FinancialDataGroupContext>
    {
    }
}
