/*
 * List view that also exposes a GridViewContext next to its ListViewContext.
 */
namespace ProjectSchoolNs.UINs.ListViewNs.GridViewNs
{
    public interface IGridView : IListView
    {
        GridViewContext GridViewContext { get; }
    }
}
