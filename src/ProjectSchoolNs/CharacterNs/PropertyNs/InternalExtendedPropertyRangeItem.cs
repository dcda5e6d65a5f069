/*
 * Lists internal extended property kinds and pairs one kind with a Vector2 range for serialized
 * configuration.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.PropertyNs
{
    public enum InternalExtendedPropertyType
    {
        Undefined,
        Height,
        Attractive,
        Weight,
        Muscle,
        Management,
        /// <summary>
        /// Max is pinned at 999, so values 6 through 998 have no named member.
        /// </summary>
        Max = 999,
    }

    [Serializable]
    public struct InternalExtendedPropertyRangeItem
    {
        public InternalExtendedPropertyType Type;
        public Vector2 Range;
    }
}
