/*
 * Vertical list view of financial entries with no added behaviour.
 */
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FinancialDataVerticalView : VerticalView<IViewData<FinancialData>, ListViewCell<IViewData<FinancialData>>>
    {
    }
}
