/*
 * Per-group state for the cultivation list: the fold settings that the list view reads, plus the
 * widget and plans that a group header shows.
 */
using System.Collections.Generic;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs.ListViewNs;

namespace ProjectSchoolNs.UINs
{
    public class CultivationPlanGroupContext:IViewDataGroupContext
    {
        public GroupDisplayMode DisplayMode { get; set; }
        public bool IsOpen { get; set; }
        public CultivationWidget CultivationWidget;
        public List<CultivationPlan> CultivationPlans;
    }
}
