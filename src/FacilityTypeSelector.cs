/*
 * Wraps a facility type ID in small value types. FacilityTypeSelector is the obsolete one and
 * FacilityTypeSelectorV2 is its Serializable replacement. Both compare, hash and convert only by
 * the integer ID. Neither stores the block it names: each read of FacilityTypeBlock looks the ID
 * up in MapModule's FacilityIdDic, so that module's instance must exist before the property is
 * read.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Scripting;

[Obsolete("Use FacilityTypeSelectorV2")]
public struct FacilityTypeSelector
{
    public int FacilityTypeID;

    public int IDShow => FacilityTypeID;

    /// <summary>
    /// Not cached, so each read repeats the lookup. The TryGetValue result is discarded, so an ID
    /// missing from FacilityIdDic yields the default FacilityTypeBlockV2 instead of throwing.
    /// </summary>
    public FacilityTypeBlockV2 FacilityTypeBlock
    {
        get
        {
            Module<MapModule>.Instance.FacilityIdDic.TryGetValue(FacilityTypeID, out var block);
            return block;
        }
    }

    public static bool operator ==(FacilityTypeSelector a, FacilityTypeSelector b)
    {
        return a.FacilityTypeID == b.FacilityTypeID;
    }

    public static bool operator !=(FacilityTypeSelector a, FacilityTypeSelector b)
    {
        return a.FacilityTypeID != b.FacilityTypeID;
    }

    public override bool Equals(object obj)
    {
        if (obj is FacilityTypeSelector selector)
        {
            return FacilityTypeID == selector.FacilityTypeID;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // The hash depends only on the ID plus a fixed constant, so selectors that are equal under
        // == or Equals hash alike.
        return -45645323 + FacilityTypeID.GetHashCode();
    }

    /// <summary>
    /// Lets a plain int such as 5 stand where a selector is expected, giving FacilityTypeID 5.
    /// </summary>
    public static implicit operator FacilityTypeSelector(int index)
    {
        return new FacilityTypeSelector() { FacilityTypeID = index };
    }
}

[Serializable]
public struct FacilityTypeSelectorV2 : IEquatable<FacilityTypeSelectorV2>
{
    public int FacilityTypeID;

    public int IDShow => FacilityTypeID;

    public FacilityTypeBlockV2 FacilityTypeBlock
    {
        get
        {
            Module<MapModule>.Instance.FacilityIdDic.TryGetValue(FacilityTypeID, out var block);
            return block;
        }
    }

    public static bool operator ==(FacilityTypeSelectorV2 a, FacilityTypeSelectorV2 b)
    {
        return a.FacilityTypeID == b.FacilityTypeID;
    }

    public static bool operator !=(FacilityTypeSelectorV2 a, FacilityTypeSelectorV2 b)
    {
        return a.FacilityTypeID != b.FacilityTypeID;
    }

    /// <summary>
    /// These mixed operators compare a V2 with the obsolete selector, in either order, by ID alone.
    /// </summary>
    public static bool operator ==(FacilityTypeSelectorV2 a, FacilityTypeSelector b)
    {
        return a.FacilityTypeID == b.FacilityTypeID;
    }

    public static bool operator !=(FacilityTypeSelectorV2 a, FacilityTypeSelector b)
    {
        return a.FacilityTypeID != b.FacilityTypeID;
    }

    public static bool operator ==(FacilityTypeSelector a, FacilityTypeSelectorV2 b)
    {
        return a.FacilityTypeID == b.FacilityTypeID;
    }

    public static bool operator !=(FacilityTypeSelector a, FacilityTypeSelectorV2 b)
    {
        return a.FacilityTypeID != b.FacilityTypeID;
    }

    public override bool Equals(object obj)
    {
        // Only a boxed FacilityTypeSelectorV2 can match. Any other object returns false here,
        // including an obsolete selector with the same ID, even though == between the two types
        // compares IDs.
        if (obj is FacilityTypeSelectorV2 selector)
        {
            return Equals(selector);
        }

        return false;
    }

    public override int GetHashCode()
    {
        // The ID itself is the hash; for example, ID 12 hashes to 12.
        return FacilityTypeID;
    }

    public static implicit operator FacilityTypeSelectorV2(int index)
    {
        return new FacilityTypeSelectorV2() { FacilityTypeID = index };
    }

    /// <summary>
    /// Copies the ID into the obsolete type for code that is still typed against
    /// FacilityTypeSelector.
    /// </summary>
    public static implicit operator FacilityTypeSelector(FacilityTypeSelectorV2 index)
    {
        return new FacilityTypeSelector() { FacilityTypeID = index.FacilityTypeID };
    }

    public bool Equals(FacilityTypeSelectorV2 other)
    {
        return FacilityTypeID == other.FacilityTypeID;
    }
}
