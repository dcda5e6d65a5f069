/*
 * Empty marker attribute, allowed on any target and at most once per target.
 */
using System;

namespace ProjectSchoolNs.TagBuffNs
{
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public class BuffSelecterAttribute : Attribute
    { }
}
