/*
 * Defines the serializable records used to save characters. Character_PO lists one
 * CharacterItem_PO per character. Each record holds identity, appearance, state flags, properties,
 * buffs, tags, item and owner ids, and the job record. Two structs each snapshot four property
 * values: their constructor copies from the live object, and SetTo writes the same four fields
 * back.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.Serializtion;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using UnityEngine;

using Object = UnityEngine.Object;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable]
    public class Character_PO
    {
        /// <summary>
        /// Starts as an empty list with zero capacity rather than null.
        /// </summary>
        public List<CharacterItem_PO> CharacterItemPOs = new List<CharacterItem_PO>(0);
    }

    [System.Serializable]
    public class CharacterItem_PO
    {
        public long UniqueId;
        public bool IsSpecial;
        public bool IsModCharacter;
        public I18nText Name;
        public byte Age;
        /// <summary>
        /// These arrays are created with fixed lengths of two and four, so a new record has zeroed
        /// slots rather than null.
        /// </summary>
        public byte[] Sex = new byte[2];
        public Appearance Appearance;
        public float[] NatureMatrix = new float[4];
        public long jobSuitID;
        public float[] Location = new float[4];
        public int Money;
        public MoralityType MoralityType;
        public bool IsVisable;
        public bool IsGreat;
        public string platformUserID;
        public float Satisfaction;
        public float ManagementDifficulty;
        public bool IsSleep;
        public bool IsGoOut;
        public bool WantGoHome;
        public bool IsAttendance;
        public FamilyCircumstancesType FamilyCircumstancesType;
        public CommutingType CommutingType;

        /// <summary>
        /// 基础属性配置
        /// 在 20251008_Update_v4.0.0 后，不再使用 otherProperty，改为 BaseProperty.
        /// 由于旧版本兼容性的原因，该字段保持原样.
        /// </summary>
        public BasePropertyConfig BaseProperty;

        /// <summary>
        /// 自定义properties
        /// </summary>
        public CustomProperty_PO[] CustomProperties =
            System.Array.Empty<CustomProperty_PO>();

        /// <summary>
        /// 已废弃，使用ExtendedProperty
        /// </summary>
        [System.Obsolete("use ExtendedProperty")]
        public OtherProperty_PO otherProperty;

        public ExtendedProperty_PO ExtendedProperty;

        /// <summary>
        /// The id arrays and Buffs start empty rather than null. statueBuff has no initializer.
        /// </summary>
        public long[] TagsData = System.Array.Empty<long>();

        public float[] statueBuff;
        public BuffInstance_PO[] Buffs = System.Array.Empty<BuffInstance_PO>();

        public long[] bagData = System.Array.Empty<long>();
        public long[] ownerData = System.Array.Empty<long>();

        public JobInstance_PO Job;

        public int loseFriendCounter;
        public int confessFailCounter;
        public int selectCount;
    }

    [System.Serializable]
    public struct BasePropertyConfig
    {
        public float Perceptivity;
        public float Intelligence;
        public float Memory;
        public float Corporeity;

        /// <summary>
        /// Copies RawValue from each of the four sub-properties, so the snapshot holds raw values
        /// rather than any derived value.
        /// </summary>
        public BasePropertyConfig(BaseProperty baseProperty)
        {
            Perceptivity = baseProperty.perceptivity.RawValue;
            Intelligence = baseProperty.intelligence.RawValue;
            Memory = baseProperty.memory.RawValue;
            Corporeity = baseProperty.corporeity.RawValue;
        }

        /// <summary>
        /// This is the inverse of the constructor: it writes each stored float back into the
        /// matching RawValue.
        /// </summary>
        public void SetTo(BaseProperty baseProperty)
        {
            baseProperty.perceptivity.RawValue = Perceptivity;
            baseProperty.intelligence.RawValue = Intelligence;
            baseProperty.memory.RawValue = Memory;
            baseProperty.corporeity.RawValue = Corporeity;
        }
    }

    [System.Serializable]
    public struct SecondPropertyConfig
    {
        public float Culture;
        public float Science;
        public float Arts;
        public float Sports;
        /// <summary>
        /// Unlike BasePropertyConfig, this reads and writes the SecondProperty members directly,
        /// with no RawValue layer.
        /// </summary>
        public SecondPropertyConfig(SecondProperty secondProperty)
        {
            Culture = secondProperty.Culture;
            Science = secondProperty.Science;
            Arts = secondProperty.Arts;
            Sports = secondProperty.Sports;
        }
        public void SetTo(SecondProperty secondProperty)
        {
            secondProperty.Culture = Culture;
            secondProperty.Science = Science;
            secondProperty.Arts = Arts;
            secondProperty.Sports = Sports;
        }
    }
}
