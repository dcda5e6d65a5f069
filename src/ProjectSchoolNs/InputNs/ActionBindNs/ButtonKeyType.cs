/*
 * Logical button keys with None at 0; the listed keys run sequentially from Confirm at 1 to
 * RS_Right at 25, mouse buttons restart at 100, and Custom sits at 999.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public enum ButtonKeyType
    {
        None,

        //4大
        Confirm,
        Cancel,
        Back,
        Special1,

        //中间
        Special2,
        Select,
        Start,

        //特殊按键
        LeftStickPress,
        RightStickPress,
        LeftShoulder,
        RightShoulder,
        LeftTrigger,
        RightTrigger,

        D_Down,
        D_Up,
        D_Left,
        D_Right,

        LS_Down,
        LS_Up,
        LS_Left,
        LS_Right,
        RS_Down,
        RS_Up,
        RS_Left,
        RS_Right,

        //鼠标
        LeftMouseButton = 100,
        /// <summary>
        /// Implicitly 101 after the explicit 100 above, so MiddleMouseButton becomes 102.
        /// </summary>
        RightMouseButton,
        MiddleMouseButton,

        /// <summary>
        /// Pinned at 999, well clear of both numbered ranges.
        /// </summary>
        Custom = 999
    }
}
