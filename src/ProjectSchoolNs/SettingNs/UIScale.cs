/*
 * UI scale options Small, Middle and Large.
 */
namespace ProjectSchoolNs.SettingNs
{
    public enum UIScale
    {
        Small,
        Middle,
        Large
    }
}
