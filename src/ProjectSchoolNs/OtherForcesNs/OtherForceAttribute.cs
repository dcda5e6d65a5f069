/*
 * Two empty marker attributes for fields, properties and parameters, tagging members that select a
 * friendly school or another force.
 */
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Parameter)]
    public class FriendlySchoolSelectorAttribute : System.Attribute
    {
    }
    
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Parameter)]
    public class OtherForceSelectorAttribute : System.Attribute
    {
    }
}
