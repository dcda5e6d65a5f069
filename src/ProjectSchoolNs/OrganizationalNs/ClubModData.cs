/*
 * Holds the serializable settings for a club mod: the club id, the base property type and the
 * match assets, plus arrays of proxy records for member jobs, strategy categories, property
 * usages, opposing schools and recommended schools. Every array field starts as an empty array, so
 * a fresh instance never holds null collections. The creator-only path members are
 * auto-properties, which Unity's serializer skips, so they stay out of the saved data.
 */
using System;
using System.Linq;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public class ClubModData
    {
        public long ClubId;
        public BasePropertyType BasePropertyType;
        public string MatchImageName;
        public string MatchFileName;

        [UsedByCreatorOnly] public string MatchImagePath { get; set; }
        [UsedByCreatorOnly] public string MatchFilePath { get; set; }

        #region 社团相关
        [Serializable]
        public class MemberJobDefinitionProxy
        {
            public I18nText NameI18n;
            public I18nText DescI18n;
            public int AnimationId;
            public Color Color;
            public InternalPropertyCompareCondition[] PAC = Array.Empty<InternalPropertyCompareCondition>();
        }

        [Serializable]
        public class ClubStrategyCategoryProxy
        {
            public long Id;
            public long DependFurnitureId;
            /// <summary>
            /// Both training factors default to 1f when a category is created without explicit
            /// values.
            /// </summary>
            public float AbilityTrainEffect = 1f;
            public float StrategyTrainProficiencyFactor = 1f;
            public StrategyPosition[] Positions = Array.Empty<StrategyPosition>();
        }

        public MemberJobDefinitionProxy[] MemberJobDefinitionProxies = Array.Empty<MemberJobDefinitionProxy>();
        public ClubStrategyCategoryProxy[] StrategyCategoryProxies = Array.Empty<ClubStrategyCategoryProxy>();

        /// <summary>
        /// SerializeReference stores each element by its concrete subclass, so this array can hold
        /// different ClubPropertyUsage types as well as null entries.
        /// </summary>
        [SerializeReference] public ClubPropertyUsage[] ClubPropertyUsages = Array.Empty<ClubPropertyUsage>();

        #endregion

        #region 报道相关
        [Serializable]
        public class ClubEnemySchoolProxy : ISchoolConfig
        {
            public long Id;
            public I18nText Name;
            public string IconName;
            public int Spot;
            public int Power;

            /// <summary>
            /// This field is private and has no SerializeField attribute, so Unity does not save
            /// it; it only caches the result built by Icon.
            /// </summary>
            private Sprite icon;
            public int Rank { get; set; }
            public Func<Sprite> InitIcon { get; set; }

            [UsedByCreatorOnly] public string IconPath { get; set; }

            /// <summary>
            /// The explicit ISchoolConfig members map the interface onto this proxy's fields, and
            /// name is resolved through I18nText on every read.
            /// </summary>
            Sprite ISchoolConfig.icon => Icon;
            public Sprite Icon
            {
                get
                {
                    // Unity object truthiness is false for both null and a destroyed sprite, so a
                    // destroyed cache is rebuilt. If InitIcon is unset, the result stays null and
                    // the next read tries again.
                    if (icon)
                    {
                        return icon;
                    }
                    icon = InitIcon?.Invoke();
                    return icon;
                }
            }

            long ISchoolConfig.id => Id;

            string ISchoolConfig.name => Name.GetText();
        }

        public ClubEnemySchoolProxy[] ClubEnemySchoolProxies = Array.Empty<ClubEnemySchoolProxy>();
        #endregion

        #region 社团推荐

        [Serializable]
        public class ClubRecommendSchoolProxy
        {
            public I18nText NameI18n;
            public int PointNeeded;
            public Currency[] Rewards;
            public string Icon;
            public string SmallIcon;
            [UsedByCreatorOnly] public string IconPath { get; set; }
            [UsedByCreatorOnly] public string SmallIconPath { get; set; }

            public ClubRecommendSchoolProxy(ClubRecommendSchool school)
            {
                NameI18n = school.nameI18n;
                PointNeeded = school.pointNeeded;
                // Only the entries returned by GetValidItems are kept, and each tuple becomes a
                // Currency; for example, a tuple (type, 100) becomes Currency { Type = type,
                // Amount = 100 }.
                Rewards = school.reward.GetValidItems().Select(t => new Currency { Type = t.Item1, Amount = t.Item2 }).ToArray();
                // Icons are stored as sprite path strings rather than as Sprite references, so the
                // proxy carries no Unity object links.
                Icon = TextureUtility.ToSpritePathString(school.icon);
                SmallIcon = TextureUtility.ToSpritePathString(school.smallIcon);
            }
        }

        public ClubRecommendSchoolProxy[] ClubRecommendSchoolProxies = Array.Empty<ClubRecommendSchoolProxy>();
        #endregion

    }
}
