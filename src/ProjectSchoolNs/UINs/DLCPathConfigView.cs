/*
 * Grid view type for DLC path configs, adding nothing to GridView.
 */
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;

namespace ProjectSchoolNs.UINs
{
    public class DLCPathConfigView : GridView
    {
    }
}
