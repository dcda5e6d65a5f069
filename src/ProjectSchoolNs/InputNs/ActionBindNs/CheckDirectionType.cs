/*
 * Which direction to check: horizontal, vertical or both.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public enum CheckDirectionType
    {
        Horizontal,
        Vertical,
        Full,
    }
}
