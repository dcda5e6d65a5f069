/*
 * Obsolete value type naming a furniture type by integer ID. Equality and hashing use only the ID.
 * furnitureTypeBlock resolves the block through MapModule's FurnitureIdDic on every read, and the
 * is-properties test the ID against specific FurnitureTypeName members.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Scripting;

[Obsolete("Use FurnitureTypeSelectorV2")]
public struct FurnitureTypeSelector : IEquatable<FurnitureTypeSelector>
{
    public int FurnitureTypeID;

    public FurnitureTypeBlockV2 furnitureTypeBlock
    {
        get
        {
            // An ID absent from the dictionary returns the default FurnitureTypeBlockV2.
            Module<MapModule>.Instance.FurnitureIdDic.TryGetValue(FurnitureTypeID, out var block);
            return block;
        }
    }

    public int IDShow => FurnitureTypeID;

    public static bool operator ==(FurnitureTypeSelector a, FurnitureTypeSelector b)
    {
        return a.FurnitureTypeID == b.FurnitureTypeID;
    }

    public static bool operator !=(FurnitureTypeSelector a, FurnitureTypeSelector b)
    {
        return a.FurnitureTypeID != b.FurnitureTypeID;
    }

    public override bool Equals(object obj)
    {
        if (obj is FurnitureTypeSelector selector)
        {
            return FurnitureTypeID == selector.FurnitureTypeID;
        }

        return false;
    }

    public bool Equals(FurnitureTypeSelector obj)
    {
        return FurnitureTypeID == obj.FurnitureTypeID;
    }

    public override int GetHashCode()
    {
        return FurnitureTypeID;
    }

    /// <summary>
    /// isDoor holds for either of the two door members, while isSmallDoor holds only for 透明玻璃门, so
    /// every small door is also a door.
    /// </summary>
    public bool isDoor => FurnitureTypeID == (int)FurnitureTypeName.透明玻璃门 || FurnitureTypeID == (int)FurnitureTypeName.不透明门;
    public bool isSmallDoor => FurnitureTypeID == (int)FurnitureTypeName.透明玻璃门;
    public bool isWindow => FurnitureTypeID == (int)FurnitureTypeName.窗;
    public bool isLight => FurnitureTypeID == (int)FurnitureTypeName.灯;
}
