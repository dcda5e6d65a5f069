/*
 * Bit flags for lesson slot kinds; All is 0b111, the union of all three.
 */
using System;

namespace ProjectSchoolNs.CourseNs
{
    [Flags]
    public enum ClassLessonSlotMask
    {
        Normal = 0b0001,
        Matin = 0b0010,
        Club = 0b0100,

        All = 0b111,
    }
}
