/*
 * Axis sources for actions: LeftAll, LeftStick, LeftDPad and RightStick, numbered 0 to 3; LeftAll
 * is the default.
 */
using ProjectSchoolNs.EventNs;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public enum AxisActionType
    {
        LeftAll,
        LeftStick,
        LeftDPad,
        RightStick,
    }
}
