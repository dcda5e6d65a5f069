/*
 * Data definitions for a student source. The main asset covers where the source appears, its texts
 * and images, and the students, tags, families and appearance it produces. It also covers the
 * investment, exam, fee and relation settings tied to it. Serializable helper classes describe its
 * levels, its simulated investment and the rewards granted at relation values. The types hold
 * values only; their one computed member is the private flag in FakeInvestment.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(fileName = "StudentSourceConfigV2", menuName = "DataTable/Character/StudentSourceConfigV2")]
    public class StudentSourceConfigV2 : ScriptableObject
    {
        [UniqueId] public long id;

        public I18nText siteNameI18n;

        [Multiline(3)]
        public I18nText descriptionI18n;

        public Sprite characterPost;
        public Sprite BGPost;

        [Tooltip("决定出现在地图的哪一层")]
        public int layer;



        public AnimationCurve feeCurve;
        public RandomListItem<MoralityType>[] moralities;

        [Tooltip("通用")]
        public StudentRandomTag[] randomTags;
        public RandomTagGroup[] randomTagGroups;
        public RandomListItem<FamilyDetailConfig>[] families;
        public int initialScore = 100;
        public CurrencyPacket additionalReward;
        public Vector2 localInvestRange;

        [Tooltip("每1点资源加多少分")]
        public CurrencyPacketFloat investmentPreference = new CurrencyPacketFloat { Gold = 0.1f };

        /// <summary>
        /// Obsolete only raises compiler warnings where the field is used; the field is still
        /// serialized, so existing assets keep their values.
        /// </summary>
        [Tooltip("每1点资源加多少分")]
        [HideInInspector]
        [System.Obsolete]
        public CurrencyPacketFloat studentDevelopmentPreference;


        public StudentSourceExamLevel[] examLevels;

        public FakeInvestment fakeInvestment;

        public CurrencyPacketFloat initialInvestmentProportion = new CurrencyPacketFloat { Gold = 1 };
        /// <summary>
        /// New assets start with three default slots; the field is hidden from the inspector, so it
        /// is filled only from existing asset data or from code.
        /// </summary>
        [HideInInspector]
        public CurrencyPacket[] weeklyInvestment = new CurrencyPacket[3];

        public float quitSchoolStakePunishment = 0.01f;
        public Vector2 fatRange = new Vector2(0.5f, 0.5f);

        public enum StudentRaceAppearanceConfig
        {
            Default,
            Static,
            GenConfig,
            CharacterPart,
        }

        public StudentSourceRelationReward[] relationRewards;
        public StudentSourceLevel[] levels;

        public StudentSourceConfigV2.StudentRaceAppearanceConfig studentRaceAppearanceConfig;
        public Appearance appearance;
        public CharacterAppearanceGenerationConfig maleAppearanceGenerationConfig;
        public CharacterAppearanceGenerationConfig femaleAppearanceGenerationConfig;

        [CharacterPartSelecter(PartMask.all)] public List<long> characterPartList;


        [Tooltip("生源点伴随的任务，生源点开启招募时打开的剧情任务")]
        public MissionGrph dramaMission;

        /// <summary>
        /// FormerlySerializedAs lets assets saved under the old field name load their data into
        /// this field.
        /// </summary>
        [FormerlySerializedAs("tradeInterestingness")]
        [Tooltip("友方学校对生源点的兴趣计算要素")]
        public InterestingnessConfig Interestingness;
    }

    [Serializable]
    public class StudentSourceLevel
    {
        public StudentRaceConfig race;
        public ProjectSchoolNs.MajorNs.TargetMajorSelector targetMajor;

        public int totalCount;
        public int dayNeeded;
        public CurrencyPacket price;
        public int majorDifficulty = 1;
    }

    [Serializable]
    public class FakeInvestment
    {
        public int fakeInvestmentCount;
        public CurrencyPacket baseFakeInvestment;
        public AnimationCurve fakeMoneyFactors;
        public AnimationCurve fakeContributionFactors;
        public AnimationCurve fakeInvestmentStakes;
        /// <summary>
        /// True only when fakeInvestmentCount is positive, so a zero or negative count turns it
        /// off.
        /// </summary>
        bool useFakeInvestment => fakeInvestmentCount > 0;
    }

    [Serializable]
    [I18nText]
    public class StudentSourceRelationReward
    {
        public float relation;

        // 投资/出血
        public I18nText investText;

        // 考试作弊
        public I18nText examText;

        /// <summary>
        /// SerializeReference stores each array element with its concrete type, so the array can
        /// hold instances of different GameEvent subclasses.
        /// </summary>
        [SerializeReference]
        public GameEvent[] rewards;
    }
}
