/*
 * Binds the generic vertical list view to archive infos rendered by ArchiveElementUI cells.
 */
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs;

namespace ProjectSchoolNs.UINs
{
    public class ArchiveVerticalView : VerticalView<IArchiveInfo,
        ArchiveElementUI>
    {

    }
}
