/*
 * Vertical list view specialised for cultivation plan view data and their list cells.
 */
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs;

namespace ProjectSchoolNs.UINs
{
    public class CultivationPlanVerticalView:VerticalView<IViewData<CultivationPlan>,ListViewCell<IViewData<CultivationPlan>>>
    {
        
    }
}
