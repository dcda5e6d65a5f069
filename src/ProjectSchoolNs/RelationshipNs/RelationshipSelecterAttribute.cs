/*
 * Marker attribute with no members; any meaning comes from code that reads it.
 */
using System;

namespace ProjectSchoolNs.RelationshipNs
{
    public class RelationshipSelecterAttribute : Attribute
    {
    }
}
