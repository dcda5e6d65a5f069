/*
 * Marker attribute with no members, allowed on any target at most once.
 */
using System;

namespace ProjectSchoolNs.TechnologyNs
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class TechnologySelecterAttribute : Attribute
    {
    }
}
