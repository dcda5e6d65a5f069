/*
 * Concrete list cell that pairs the group header and plan cell types for cultivation plans.
 */
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.UINs.ListViewNs;

namespace ProjectSchoolNs.UINs
{
    public class CultivationPlanListViewCell:ViewDataListViewCell<CultivationPlanGroupUI,CultivationPlanUI,CultivationPlan,CultivationPlanGroupContext>
    {
        
    }
}
