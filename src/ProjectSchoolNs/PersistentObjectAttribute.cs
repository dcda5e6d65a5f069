/*
 * Marker attribute with no members for classes, structs and interfaces, inherited by derived
 * types.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [AttributeUsage(AttributeTargets.Interface
                    | AttributeTargets.Struct
                    | AttributeTargets.Class, Inherited = true)]
    public class PersistentObjectAttribute : Attribute
    {
        
    }
}
