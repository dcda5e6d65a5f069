/*
 * Obsolete value type naming an interactive slot type by integer ID. Equality, hashing and the
 * nested comparer all use only the ID. interactiveSlotBlock looks the ID up in MapModule's
 * InteractiveSlotIdDic on every read.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Scripting;

[Obsolete("Use InteractiveSlotSelectorV2")]
public struct InteractiveSlotSelector : IEquatable<InteractiveSlotSelector>
{
    public int InteractiveSlotTypeID;

    public int IDShow
    {
        get { return InteractiveSlotTypeID; }
        set { }
    }

    public InteractiveSlotBlockV2 interactiveSlotBlock
    {
        get
        {
            // The TryGetValue result is dropped, so an ID absent from the dictionary yields the
            // default InteractiveSlotBlockV2.
            Module<MapModule>.Instance.InteractiveSlotIdDic.TryGetValue(InteractiveSlotTypeID, out var block);
            return block;
        }
    }

    public static bool operator ==(InteractiveSlotSelector a, InteractiveSlotSelector b)
    {
        return a.InteractiveSlotTypeID == b.InteractiveSlotTypeID;
    }

    public static bool operator !=(InteractiveSlotSelector a, InteractiveSlotSelector b)
    {
        return a.InteractiveSlotTypeID != b.InteractiveSlotTypeID;
    }

    public override bool Equals(object obj)
    {
        // Routes through the typed Equals, so only a boxed InteractiveSlotSelector can compare
        // equal.
        if (obj is InteractiveSlotSelector selector)
        {
            return Equals(selector);
        }

        return false;
    }

    public override int GetHashCode()
    {
        return InteractiveSlotTypeID;
    }

    public bool Equals(InteractiveSlotSelector other)
    {
        return InteractiveSlotTypeID == other.InteractiveSlotTypeID;
    }

    /// <summary>
    /// Comparer following the struct's own rules: equal IDs are equal, and the ID is the hash, so
    /// ID 7 hashes to 7.
    /// </summary>
    private sealed class InteractiveSlotTypeIDEqualityComparer : EqualityComparer<InteractiveSlotSelector>
    {
        public override bool Equals(InteractiveSlotSelector x, InteractiveSlotSelector y)
        {
            return x.InteractiveSlotTypeID == y.InteractiveSlotTypeID;
        }

        public override int GetHashCode(InteractiveSlotSelector obj)
        {
            return obj.InteractiveSlotTypeID;
        }
    }
}
