/*
 * Bit flags for input devices and player slots, with All and Gamepad as combined values.
 */
using System;
using ProjectSchoolNs.InputNs.ActionBindNs;

namespace ProjectSchoolNs.InputNs
{
    [Flags]
    public enum InputDeviceMask
    {
        /// <summary>
        /// ~Unknown is ~0, meaning -1, so every bit is set, including bits past the named devices.
        /// </summary>
        All = ~Unknown,
        Unknown = 0,
        KeyboardMouse = 1 << 0,
        PlayStation = 1 << 1,
        Switch = 1 << 2,
        Xbox = 1 << 3,
        P1 = 1 << 4,
        P2 = 1 << 5,
        P3 = 1 << 6,
        P4 = 1 << 7,

        /// <summary>
        /// Every named bit except KeyboardMouse, which is 0b11111110.
        /// </summary>
        Gamepad = PlayStation | Switch | Xbox | P1 | P2 | P3 | P4
    }
}
