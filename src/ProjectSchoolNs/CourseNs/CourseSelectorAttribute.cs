/*
 * Marker attribute with no members, placed on course id fields.
 */
using System;

namespace ProjectSchoolNs.CourseNs
{
    public class CourseSelectorAttribute : Attribute
    {
    }
}
