/*
 * Marker attribute with no members, for fields, properties and parameters.
 */
using System;

namespace ProjectSchoolNs
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class FurnitureResourceLayerSelectorAttribute : Attribute
    {

    }
}
