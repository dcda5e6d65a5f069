/*
 * Action prompt display modes; ShowDetails is 0 and the default.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public enum DisplayType
    {
        ShowDetails,
        Hide,
        OnlyKey,
        OnlyText,
    }
}
