/*
 * Per-group state: a GroupDisplayMode and an open flag, both settable.
 */
namespace ProjectSchoolNs.UINs.ListViewNs
{
    public interface IViewDataGroupContext
    {
        GroupDisplayMode DisplayMode { get; set; }
        bool IsOpen { get; set; }
    }
}
