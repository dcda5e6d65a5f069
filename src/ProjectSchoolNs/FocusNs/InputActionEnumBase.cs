/*
 * Names gamepad buttons, sticks and their grouped forms for input lookup, and defines a
 * serializable part pairing a string flag with key display data from action binds.
 */
using System;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine.InputSystem;
using FrameworkNs;
using JetBrains.Annotations;
using ProjectSchoolNs.ArchiveNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// Values are implicit and sequential from ButtonEast at 0, so inserting or reordering a member
    /// changes every later value, which breaks anything that stores them as numbers.
    /// </summary>
    public enum InputName
    {
        ButtonEast,
        ButtonNorth,
        ButtonSouth,
        ButtonWest,
        DPad_Up,
        DPad_Down,
        DPad_Left,
        DPad_Right,

        LeftShoulder,
        RightShoulder,

        LeftTrigger,
        RightTrigger,

        Start,
        Select,

        LeftStick,
        RightStick,

        LeftStickPress,
        RightStickPress,

        /// <summary>
        /// Only the left stick has separate left and right entries in this list.
        /// </summary>
        LeftStick_Left,
        LeftStick_Right,

        LS_DPadall,
        LSall,
        DPad_all,
        RS_all,

        LS_DPad_horizontal,
        LS_horizontal,
        DPad_horizontal,
        RS_horizontal,

        LS_DPadvertical,
        LS_vertical,
        DPad_vertical,
        RS_vertical,

        FCN,
        SCN,

        TCN_D_Pad_horizontal,
        TCN_D_Pad_vertical,
        TCN_LS_horizontal,
        TCN_LS_vertical,
        TCN_RS_horizontal,
        TCN_RS_vertical,
        
    }

    /// <summary>
    /// Serializable, so Unity can edit and store it as part of an asset or component.
    /// </summary>
    [Serializable]
    public struct KeyDisplayPart
    {
        public string Flag;
        public KeyDisplayFromActionBinds KeyDisplayFromActionBinds;
    }

}
