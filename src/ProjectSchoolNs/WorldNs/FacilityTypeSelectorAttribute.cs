/*
 * Marker attribute with no members, usable on fields, properties and parameters.
 */
using System;
using Zennerix;

namespace ProjectSchoolNs.WorldNs
{
        [AttributeUsage(
                AttributeTargets.Field |
                AttributeTargets.Property |
                AttributeTargets.Parameter
        )]
        public class FacilityTypeSelectorAttribute : Attribute
        {
        }
}
