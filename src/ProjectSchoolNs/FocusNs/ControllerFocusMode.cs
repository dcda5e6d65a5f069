/*
 * Controller focus modes; KeepOrFirst is 0 and so is the default.
 */
namespace ProjectSchoolNs.FocusNs
{
    public enum ControllerFocusMode
    {
        KeepOrFirst,
        KeepLast,
        First,
        Last,
        None,
    }
}
