/*
 * List view that also exposes a VerticalViewContext.
 */
namespace ProjectSchoolNs.UINs.ListViewNs.VerticalViewNs
{
    public interface IVerticalView : IListView
    {
        VerticalViewContext VerticalViewContext { get; }
    }
}
