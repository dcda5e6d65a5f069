/*
 * Serializable value type naming a furniture type by integer ID, the replacement for
 * FurnitureTypeSelector. Equality, hashing and the mixed operators all compare only the ID. The
 * block is looked up in MapModule's FurnitureIdDic on each read, and an implicit conversion copies
 * the ID into the obsolete type. The is-properties classify the ID against FurnitureTypeName
 * members.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;

[Serializable]
public struct FurnitureTypeSelectorV2 : IEquatable<FurnitureTypeSelectorV2>
{
    public int FurnitureTypeID;

    public FurnitureTypeBlockV2 furnitureTypeBlock
    {
        get
        {
            // TryGetValue's result is ignored, so an unknown ID returns the default
            // FurnitureTypeBlockV2 instead of throwing.
            Module<MapModule>.Instance.FurnitureIdDic.TryGetValue(FurnitureTypeID, out var block);
            return block;
        }
    }

    public int IDShow => FurnitureTypeID;

    public static bool operator ==(FurnitureTypeSelectorV2 a, FurnitureTypeSelectorV2 b)
    {
        return a.FurnitureTypeID == b.FurnitureTypeID;
    }

    public static bool operator !=(FurnitureTypeSelectorV2 a, FurnitureTypeSelectorV2 b)
    {
        return a.FurnitureTypeID != b.FurnitureTypeID;
    }

    /// <summary>
    /// Accepts the obsolete selector on either side, so old and new values compare by ID without
    /// converting first.
    /// </summary>
    public static bool operator ==(FurnitureTypeSelector a, FurnitureTypeSelectorV2 b)
    {
        return a.FurnitureTypeID == b.FurnitureTypeID;
    }

    public static bool operator !=(FurnitureTypeSelector a, FurnitureTypeSelectorV2 b)
    {
        return a.FurnitureTypeID != b.FurnitureTypeID;
    }

    public static bool operator ==(FurnitureTypeSelectorV2 a, FurnitureTypeSelector b)
    {
        return a.FurnitureTypeID == b.FurnitureTypeID;
    }

    public static bool operator !=(FurnitureTypeSelectorV2 a, FurnitureTypeSelector b)
    {
        return a.FurnitureTypeID != b.FurnitureTypeID;
    }

    public override bool Equals(object obj)
    {
        // Matches only a boxed FurnitureTypeSelectorV2; a boxed obsolete selector with the same ID
        // is not equal here.
        if (obj is FurnitureTypeSelectorV2 selector)
        {
            return FurnitureTypeID == selector.FurnitureTypeID;
        }

        return false;
    }

    public bool Equals(FurnitureTypeSelectorV2 obj)
    {
        return FurnitureTypeID == obj.FurnitureTypeID;
    }

    public override int GetHashCode()
    {
        return FurnitureTypeID;
    }

    public static implicit operator FurnitureTypeSelector(FurnitureTypeSelectorV2 index)
    {
        return new FurnitureTypeSelector() { FurnitureTypeID = index.FurnitureTypeID };
    }

    public bool isDoor => FurnitureTypeID == (int)FurnitureTypeName.透明玻璃门 || FurnitureTypeID == (int)FurnitureTypeName.不透明门;
    /// <summary>
    /// isStair holds for either stair member. Like the other checks, it reads only the ID, not the
    /// looked-up block.
    /// </summary>
    public bool isStair => FurnitureTypeID == (int)FurnitureTypeName.简易折形楼梯 || FurnitureTypeID == (int)FurnitureTypeName.进阶折形楼梯;
    public bool isSmallDoor => FurnitureTypeID == (int)FurnitureTypeName.透明玻璃门;
    public bool isWindow => FurnitureTypeID == (int)FurnitureTypeName.窗;
    public bool isLight => FurnitureTypeID == (int)FurnitureTypeName.灯;
}
