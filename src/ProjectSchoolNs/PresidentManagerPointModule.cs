/*
 * Organization info widget holding Inspector references to a text field and a tips block.
 */
using FrameworkNs.UINs;
using TMPro;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs
{
    public class PresidentManagerPointModule : UIInfoWidget<Organization>
    {
        public TextMeshProUGUI managePointAddCount;
        public TipsBlock       tips;
    }
}
