/*
 * Focus cursor modes: None, Area or Point.
 */
namespace ProjectSchoolNs.FocusNs
{
    public enum FocusCursorMode
    {
        None,
        Area,
        Point,
    }
}
