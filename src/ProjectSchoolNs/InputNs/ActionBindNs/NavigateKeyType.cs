/*
 * Navigation key sets with explicit values; Custom is 0 and the default, then pairs of axes from 3
 * to 8.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public enum NavigateKeyType
    {
        Custom = 0,

        Nav1 = 1,
        Nav2 = 2,

        DPadLR = 3,
        DPadUD = 4,

        LeftStickLR = 5,
        LeftStickUD = 6,

        RightStickLR = 7,
        RightStickUD = 8,
    }
}
