/*
 * Value key naming a key-element prefab and a numeric variant. PrefabPath adds the variant as a
 * suffix only when it is positive. Equals compares both fields and GetHashCode combines them, so
 * equal keys hash alike and work as dictionary keys.
 */
using System;

#pragma warning disable 1591

namespace ProjectSchoolNs.FocusNs
{
    [System.Serializable]
    public struct KeyDisplayType : IEquatable<KeyDisplayType>
    {
        public string PrefabName;
        public int DisplayType;

        public string PrefabPath
        {
            get
            {
                // For example, ("Key", 2) gives "Key_2", while a variant of 0 or below gives just
                // "Key".
                if (DisplayType > 0)
                {
                    return string.Format("{0}_{1}", PrefabName, DisplayType);
                }

                return this.PrefabName;
            }
        }

        public KeyDisplayType(string prefabName, int displayType = 0)
        {
            PrefabName = prefabName;
            DisplayType = displayType;
        }

        public bool Equals(KeyDisplayType other)
        {
            // String equality is ordinal and case-sensitive, so "Key" and "key" are different
            // keys.
            return PrefabName == other.PrefabName && DisplayType == other.DisplayType;
        }

        public override bool Equals(object obj)
        {
            return obj is KeyDisplayType other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(PrefabName, DisplayType);
        }
    }
}
