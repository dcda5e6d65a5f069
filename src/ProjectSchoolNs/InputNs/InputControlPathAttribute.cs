/*
 * Unity PropertyAttribute marker with no data, allowed on fields, properties and parameters for
 * editor drawers to pick up.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// 输入控件路径Attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class InputControlPathAttribute : PropertyAttribute
    {
        public InputControlPathAttribute()
        {
        }
    }
}
