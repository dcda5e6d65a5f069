/*
 * Direction kinds; None is 0 and the default.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public enum DirectionType
    {
        None, Up, Down, Left, Right, LeftUp, DownLeft,
    }
}
