/*
 * Obsolete holder of raw float property values; its attribute points to ExtendedPropertyPO
 * instead.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    [Obsolete("use ExtendedPropertyPO")]
    public struct OtherProperty_PO
    {
        public float[] values;
    }
}
