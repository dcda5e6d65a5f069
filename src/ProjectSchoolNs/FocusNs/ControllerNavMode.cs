/*
 * Controller navigation axes: Free, Vertical, Horizontal, or None.
 */
namespace ProjectSchoolNs.FocusNs
{
    public enum ControllerNavMode
    {
        Free,
        Vertical,
        Horizontal,
        None,
    }
}
