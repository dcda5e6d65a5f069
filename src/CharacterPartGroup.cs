/*
 * A GameItem asset that groups several character parts. The parts come from a serialized list, or,
 * for mod content, are built lazily from ModEx part ids on the first GetParts call. partMask ORs
 * together the masks of the serialized parts. CheckAndGenData tests whether all parts share one
 * geometry config and texture offset and together cover a gap-free geometry range. If they do, it
 * points the group's own GeoPartSelecter at that whole range.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.GPUInstanceNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[IgnoreI18nText(IsTrueCondition = "collectI8n")]
[CreateAssetMenu(fileName = "new CharacterPartGroup", menuName = "DataTable/Character/CharacterPartGroup")]
public class CharacterPartGroup : GameItem
{
    public bool HideInModEdit = false;
    public bool collectI8n = false;
    public float warmCool;
    public bool male;
    public bool female;
    public float fashion;

    [UnityEngine.Serialization.FormerlySerializedAs("commonParts")]
    [SerializeField] List<CharacterPart> Parts;
    public GameObject ProfileGO;
    public Sprite ProfileSprite;
    public bool isContinuous;
    public bool SetToSubSlot;
    /// <summary>
    /// Not serialized, so it holds a value only when set at runtime.
    /// </summary>
    [NonSerialized]
    public Optional<ModExtension> ModEx;
    public void SetParts(List<CharacterPart> parts)
    {
        Parts = parts;
    }
    public List<CharacterPart> GetParts()
    {
        // The mod list is built only when no parts exist and ModEx is enabled with ids; otherwise
        // Parts is returned as is, which may be null.
        if (Parts == null || Parts.Count <= 0)
        {
            if (ModEx.Enable)
            {
                if (ModEx.Value.PartIds is {Length: > 0})
                {
                    Parts = new List<CharacterPart>();
                    foreach (var pid in ModEx.Value.PartIds)
                    {
                        if (CharacterPartSubModule.GetPart(pid, out var part))
                        {
                            // Ids with no registered part are skipped, and so are hair parts.
                            if(part.partMask != PartMask.Hair)
                            {
                                Parts.Add(part);
                            }
                        }
                    }
                }
                
            }
        }
        return Parts;
    }

    public struct ModExtension
    {
        public bool IsCompleteCharacter;
        public long[] PartIds;
    }
    public PartMask partMask { get { return GetMask(); } }
    /// <summary>
    /// Reads Parts directly rather than GetParts, so mod parts not yet built give an empty mask.
    /// Null entries are ignored, and, for example, a Head part and a Body part give Head|Body.
    /// </summary>
    public PartMask GetMask()
    {
        int mask = 0;
        if (Parts != null)
        {
            foreach (var part in Parts)
            {
                if (part != null)
                {
                    mask |= (int)part.partMask;
                }
            }
        }
        return (PartMask)mask;
    }
    public void CheckAndGenData()
    {
        isContinuous = true;
        var min = int.MaxValue;
        var max = int.MinValue;
        var minMinString = "";
        var minMaxString = "";
        foreach (var subpart in Parts)
        {
            if (Parts[0].GeoPartSelecter.Config != subpart.GeoPartSelecter.Config)
            {
                isContinuous = false;
                break;
            }
            if (Parts[0].TextureOffset != subpart.TextureOffset)
            {
                isContinuous = false;
                break;
            }
            // Because of <=, a later part with the same start replaces the earlier one as the
            // source of the start label.
            if (subpart.GeoPartSelecter.part.GeoRange.x <= min)
            {
                min = subpart.GeoPartSelecter.part.GeoRange.x;
                minMinString = subpart.GeoPartSelecter.Start;
            }
            if (subpart.GeoPartSelecter.part.GeoRange.y >= max)
            {
                max = subpart.GeoPartSelecter.part.GeoRange.y;
                // The end label comes from End for ranged selectors and from Start for single
                // ones.
                if (subpart.GeoPartSelecter.UseRange)
                {
                    minMaxString = subpart.GeoPartSelecter.End;
                }
                else
                {
                    minMaxString = subpart.GeoPartSelecter.Start;
                }
            }
            // If several parts carry the Head flag, the last one's profile object wins.
            if ((subpart.partMask & PartMask.Head) > 0)
            {
                ProfileGO = subpart.ProfileGO;
            }
        }
        // One cell per geometry index in [min, max), and each part marks its own [x, y) cells. For
        // example, [0,10) and [10,20) fill all 20 cells, while [0,10) and [12,20) leave cells 10
        // and 11 unset, so the group is not continuous.
        bool[] array = new bool[max - min];
        foreach (var subpart in Parts)
        {
            for (int i = 0; i < subpart.GeoPartSelecter.part.GeoRange.y - subpart.GeoPartSelecter.part.GeoRange.x; i++)
            {
                int index = i + subpart.GeoPartSelecter.part.GeoRange.x - min;
                if (index >= 0 && index < array.Length)
                {
                    array[index] = true;
                }
            }
        }
        foreach (var b in array)
        {
            if (!b)
            {
                isContinuous = false;
            }
        }
        // A continuous group takes the shared config and texture offset and spans from the lowest
        // start label to the highest end label.
        if (isContinuous)
        {
            isContinuous = true;
            TextureOffset = Parts[0].TextureOffset;
            GeoPartSelecter.Config = Parts[0].GeoPartSelecter.Config;
            GeoPartSelecter.UseRange = true;
            GeoPartSelecter.Start = minMinString;
            GeoPartSelecter.End = minMaxString;
        }
    }
}
