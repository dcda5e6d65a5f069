/*
 * Attribute carrying an optional Prefix string, allowed on fields, properties and parameters; it
 * holds no logic.
 */
using System;

namespace ProjectSchoolNs.InputNs
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class InputActionReferencesAttribute : Attribute
    {
        public string Prefix { set; get; }
    }
}
