/*
 * Read-only action description: text, display type and device mask.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public interface IActionDescriptionInfo
    {
        string Desc { get; }
        DisplayType DisplayType { get; }
        InputDeviceMask DeviceMask { get; }
    }
}
