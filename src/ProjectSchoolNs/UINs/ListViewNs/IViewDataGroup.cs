/*
 * View data group that exposes a typed context, which must be an IViewDataGroupContext with a
 * parameterless constructor.
 */
namespace ProjectSchoolNs.UINs.ListViewNs
{
    public interface IViewDataGroup<out TData, out TViewDataGroupContext> : IViewDataGroup<TData>, IViewData<TData>
        where TViewDataGroupContext : IViewDataGroupContext, new()
    {
        TViewDataGroupContext Context { get; }
    }
}
