/*
 * Marker attribute with no members, usable on any target and inherited by derived types.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using System;

    [AttributeUsageAttribute(AttributeTargets.All, Inherited = true)]
    public class NoSerializeFlagAttribute : Attribute
    {
    }
}
