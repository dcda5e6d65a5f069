/*
 * Stores a character's look as a serializable value and offers by-ref extension methods to dress
 * it. The look is made of body sliders, colours and one part id per clothing or face slot.
 * Dressing a single slot first breaks any active suit back into its individual slots, and applying
 * a suit can spread the suit's parts across those slots. Marker attributes tag the id fields with
 * the kind of part each accepts. Separately, BaseProperty maps stat and course-category enums onto
 * four float properties, and ClothConfig stamps a stored outfit onto an appearance copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Experimental.GlobalIllumination;
using UnityEngine.Serialization;
using UnityEngine.Windows;
using Object = UnityEngine.Object;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using Random = UnityEngine.Random;
using CourseNs = ProjectSchoolNs.CourseNs;

namespace Zennerix.CharacterSystem
{
    [Serializable]
    public struct Appearance
    {
        [Tooltip("体格")]
        [Range(0.00f, 100f)]
        public float Stature;
        [Tooltip("身高")]
        [Range(0f, 0.999f)]
        public float Physique;
        [Range(0f, 0.999f)]
        public float fat;
        public Color SkinColor;

        [CharacterPartSelecter(mask = PartMask.Hair)]
        public long HairID;
        [FormerlySerializedAs("HairColor")]
        public Color hairColor;

        [CharacterSuitSelecterAttribute]
        public long Suit;
        [CharacterPartSelecter(mask = PartMask.upper)]
        public long Upper;
        [CharacterPartSelecter(mask = PartMask.lower)]
        public long Lower;
        [CharacterPartSelecter(mask = PartMask.shoe)]
        public long Shoe;
        [CharacterPartSelecter(mask = PartMask.coat)]
        public long Coat;
        [CharacterPartSelecter(mask = PartMask.hat)]
        public long Hat;
        [CharacterPartSelecter(mask = PartMask.decorate)]
        public List<long> Attachment;

        [CharacterHeadSelecter]
        public long Head;
        [CharacterBrowSelecter]
        public long Brow;
        [CharacterEyeSelecter]
        public long Eye;
        [CharacterNoseSelecter]
        public long Nose;
        [CharacterMouthSelecter]
        public long Mouth;

        /// <summary>
        /// Clears only the clothing slots and drops the attachment list; Suit, hair, head and
        /// face-part ids are kept.
        /// </summary>
        public void CleanBody()
        {
            Upper = 0;
            Lower = 0;
            Shoe = 0;
            Coat = 0;
            Hat = 0;
            Attachment = null;
        }

        /// <summary>
        /// Because this is a struct, the copy already owns its own value fields; only the list
        /// reference would be shared, so it is nulled and the clone starts with no attachments.
        /// </summary>
        public Appearance Clone()
        {
            var copy = this;
            copy.Attachment = null;
            return copy;
        }
    }

    public static class AppearanceUtil
    {
        /// <summary>
        /// Creates the list on first use and ignores a part id that is already present, so each id
        /// appears at most once.
        /// </summary>
        public static void AddAttachment(ref this Appearance appearance, CharacterPart part)
        {
            appearance.Attachment ??= new List<long>();

            if (appearance.Attachment.Contains(part.Id))
                return;

            appearance.Attachment.Add(part.Id);
        }

        public static void RemoveAttachment(ref this Appearance appearance, CharacterPart part)
        {
            appearance.Attachment.Remove(part.Id);
        }

        /// <summary>
        /// Suit &gt; 0 means a suit is active. In that case the suit's parts are written back into
        /// their individual slots before the new part overwrites its own slot, and Suit then stays
        /// -1. A part whose mask matches none of the checks below changes no slot but still clears
        /// the suit.
        /// </summary>
        public static void SetCloth(ref this Appearance appearance, CharacterPart part)
        {
            if (appearance.Suit > 0)
            {
                //销毁上一次的套装配置
                if (CharacterPartSubModule.GetPartGroup(appearance.Suit, out var group))
                {
                    // Suit must be cleared before the recursive calls, otherwise each inner
                    // SetCloth would see Suit > 0 again and recurse without end.
                    appearance.Suit = -1;
                    foreach (var suitpart in group.GetParts())
                    {
                        SetCloth(ref appearance, suitpart);
                    }
                }
                appearance.Suit = -1;
            }

            if (part.partMask == PartMask.Head)
                appearance.Head = part.Id;
            if (part.partMask == PartMask.Hair)
                appearance.HairID = part.Id;
            if (part.partMask == PartMask.upper)
                appearance.Upper = part.Id;
            if (part.partMask == PartMask.lower)
                appearance.Lower = part.Id;
            if (part.partMask == PartMask.shoe)
                appearance.Shoe = part.Id;
            if (part.partMask == PartMask.coat)
                appearance.Coat = part.Id;
            if (part.partMask == PartMask.hat)
                appearance.Hat = part.Id;
            // For decorate parts, the Attachment list is created here when it is still null.
            if (part.partMask == PartMask.decorate)
            {
                appearance.Attachment ??= new List<long>();
                appearance.Attachment.CheckAndAdd(part.Id);
            }
        }

        /// <summary>
        /// With SetToSubSlot false, only the suit id is recorded and the individual slots are left
        /// untouched.
        /// </summary>
        public static void SetSuit(ref this Appearance appearance, CharacterPartGroup group)
        {
            appearance.Suit = group.Id;
            if (group.SetToSubSlot)
            {
                foreach (var part in group.GetParts())
                {
                    appearance.SetCloth(part);
                }
                // Each SetCloth call above resets Suit to -1 when it finds an active suit, so the
                // group id is written again after the loop.
                appearance.Suit = group.Id;
            }
        }

        /// <summary>
        /// An id that GetPartGroup cannot resolve is still stored in Suit, with no slots changed.
        /// </summary>
        public static void SetSuit(ref this Appearance appearance, long suitId)
        {
            appearance.Suit = suitId;
            if (CharacterPartSubModule.GetPartGroup(suitId, out var g))
            {
                if (g.SetToSubSlot)
                {
                    foreach (var part in g.GetParts())
                    {
                        appearance.SetCloth(part);
                    }
                    // Restored for the same reason as in the group overload, since SetCloth clears
                    // Suit.
                    appearance.Suit = suitId;
                }
            }
        }

        public static void UnsetSuit(ref this Appearance appearance)
        {
            // Only marks that no suit is active; the slot ids previously filled from the suit
            // remain.
            appearance.Suit = -1;
        }
    }

    /// <summary>
    /// The mask narrows which parts may be chosen for the tagged field; with no argument it is
    /// PartMask.all. The other selector attributes below carry no data and act as markers only.
    /// </summary>
    public class CharacterPartSelecterAttribute : Attribute
    {
        public PartMask mask;
        public CharacterPartSelecterAttribute(PartMask mask = PartMask.all)
        {
            this.mask = mask;
        }
    }

    public class CharacterSuitSelecterAttribute : Attribute
    {

    }

    public class CharacterHeadSelecterAttribute : Attribute
    {

    }
    public class CharacterEyeSelecterAttribute : Attribute
    {

    }
    public class CharacterBrowSelecterAttribute : Attribute
    {

    }
    public class CharacterNoseSelecterAttribute : Attribute
    {

    }
    public class CharacterMouthSelecterAttribute : Attribute
    {

    }

    /// <summary>
    /// Groups the four base stats. Each lookup returns a sentinel for an enum value it does not
    /// map: null for the property itself, -1 for the numeric getters.
    /// </summary>
    public class BaseProperty
    {
        public Property<float> GetPropertyFromType(BasePropertyType type)
        {
            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    return perceptivity;
                case BasePropertyType.Intelligence:
                    return intelligence;
                case BasePropertyType.Memory:
                    return memory;
                case BasePropertyType.Corporeity:
                    return corporeity;
            }

            return null;
        }
        public float GetValueFromType(BasePropertyType type)
        {
            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    return perceptivity.Value;
                case BasePropertyType.Intelligence:
                    return intelligence.Value;
                case BasePropertyType.Memory:
                    return memory.Value;
                case BasePropertyType.Corporeity:
                    return corporeity.Value;
            }

            return -1;
        }

        /// <summary>
        /// Maps course categories onto stats: science uses intelligence, culture uses memory,
        /// sports uses corporeity and arts uses perceptivity.
        /// </summary>
        public float GetValueFromType(CourseNs.CategoryType type)
        {
            switch (type)
            {
                case CourseNs.CategoryType.science:
                    return intelligence.Value;
                case CourseNs.CategoryType.culture:
                    return memory.Value;
                case CourseNs.CategoryType.sports:
                    return corporeity.Value;
                case CourseNs.CategoryType.arts:
                    return perceptivity.Value;
            }

            return -1;
        }

        /// <summary>
        /// Same mapping as GetValueFromType, but it reads RawValue instead of Value.
        /// </summary>
        public float GetRawValueFromType(BasePropertyType type)
        {
            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    return perceptivity.RawValue;
                case BasePropertyType.Intelligence:
                    return intelligence.RawValue;
                case BasePropertyType.Memory:
                    return memory.RawValue;
                case BasePropertyType.Corporeity:
                    return corporeity.RawValue;
            }

            return -1;
        }

        public Property<float> perceptivity = new Property<float>();
        public Property<float> intelligence = new Property<float>();
        public Property<float> memory = new Property<float>();
        public Property<float> corporeity = new Property<float>();
    }

    [Serializable]
    public struct ClothConfig
    {
        [CharacterPartSelecter(mask = PartMask.hat)]
        public long Hat;
        [CharacterPartSelecter(mask = PartMask.upper)]
        public long Upper;
        [CharacterPartSelecter(mask = PartMask.lower)]
        public long Lower;
        [CharacterPartSelecter(mask = PartMask.shoe)]
        public long Shoe;
        [CharacterPartSelecter(mask = PartMask.decorate)]
        public long decorate;
        [CharacterSuitSelecterAttribute]
        public long suit;

        /// <summary>
        /// The appearance is taken and returned by value, so the caller must use the result. Coat,
        /// hair and face ids pass through unchanged. The Attachment list reference is copied along
        /// with the struct, so adding the decoration also changes the caller's list when that list
        /// already existed.
        /// </summary>
        public Appearance ApplyToAppearance(Appearance appearance)
        {
            appearance.Suit = suit;
            appearance.Hat = Hat;
            appearance.Upper = Upper;
            appearance.Lower = Lower;
            appearance.Shoe = Shoe;
            appearance.Attachment ??= new List<long>();
            appearance.Attachment.CheckAndAdd(decorate);
            return appearance;
        }

        /// <summary>
        /// True when the six ids sum to zero, as with a default-initialised config.
        /// </summary>
        public bool IsEmpty()
        {
            return Hat + Upper + Lower + Shoe + decorate + suit == 0;
        }
    }
}
