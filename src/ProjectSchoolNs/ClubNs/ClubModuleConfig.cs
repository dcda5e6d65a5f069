using System;
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using EventCircle;
using Zennerix.CharacterSystem;
using UnityEngine.Serialization;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs.ClubNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.ClubNs
{
    [CreateAssetMenu(fileName = "ClubModuleConfig", menuName = "DataTable/Organization/ClubModuleConfig")]
    public class ClubModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        /// <summary>
        /// Declared const, so this value is fixed at compile time and cannot be tuned per asset
        /// like the fields below.
        /// </summary>
        public const float maxStrategyProficiency = 100f;
        public float autoJoinProportionPerDay = 0.1f;
        public int autoJoinTime = 12;
        public int lessonRewardCount = 2;
        public SimpleDefinition talentDefinition;
        public SimpleDefinition powerDefinition;
        public Sprite[] levelIcons;

        public StrategyProficiencyTrainParameters strategyProficiencyTrainParameters;
        public AnimationCurve strategyProficiencyEffectCurve;

        public FurnitureTrainParameters furnitureTrainParameters;
        public EventCircleInstanceV2 furnitureTrainEventCircle;

        public ClubStrategyPointWidget ballGamePointPrefab;

        public PowerSceneIconParameters powerSceneIconParameters;

        public ClubStrategyTrainingRating TrainingRating;
        
        public AnimationCurve winRateCurve;
        public MatchProficiencyRewardParameters matchProficiencyRewardParameters;

        [I18nText]
        public MatchSpotConfig[] matchSpots;
        public ClubFakeSchoolConfig[] clubFakeSchools;

        public Sprite betterThanIcon;
        public Sprite worseThanIcon;
        public Sprite equalIcon;

        public int matchFee = 5000;
        public float[] MatchCoolDown;

        /// <summary>
        /// These start as empty lists, so code reading a freshly constructed config never finds
        /// them null.
        /// </summary>
        public List<ClubConfig> ClubConfigs = new();

        public List<ClubCourtConfig> ClubCourtConfigs = new();

        public List<FurnitureIdGroup> RecommendFurniture;

        public FurnitureIdGroup FacilityFurniture;

        public FurnitureIdGroup FacilityWindow;

        public FurnitureIdGroup FacilityDoor;

        /// <summary>
        /// Shared fallback thresholds, returned by ClubPropertyUsage.GetRatingList for every usage
        /// type that does not override it.
        /// </summary>
        public float[] RatingList;
        public float trainpowerRate = 10f;

    }

    [Serializable]
    public class MatchSpotConfig
    {
        public I18nText nameI18n;
        public Sprite icon;
        public Sprite cupIcon;
        public Vector2Int[] scoreRanges;
        public ClubMatchReward[] winRewards;
        public ClubMatchReward[] loseRewards;

        public DispatchNs.ItemPoolConfig rewardItemConfig;

        public DispatchNs.ItemPoolConfig rewardUnlockItemConfig;

    }

    [Serializable]
    public class ClubMatchReward
    {
        public bool isProportionalRank;
        public float rank;

        public int money;
        public int contribution;
        public int recommendPoint;

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every field here is a bool, float or int, so
        /// the clone is fully independent of the original.
        /// </summary>
        public ClubMatchReward Clone()
        {
            return (ClubMatchReward)MemberwiseClone();
        }
    }

    [Serializable]
    public class StrategyProficiencyTrainParameters
    {
        public float teamScoreFactor = 0.001f;
        public float teacherAbilityFactor = 0.002f;
        public float talentFactor = 1.4f;
        public float finalFactor = 0.2f;
        public float peilianFactor = 1f;
    }

    [Serializable]
    public class FurnitureTrainParameters
    {
        public AnimationCurve cotchAbilityToTrainEffectCurve;
    }

    [Serializable]
    public class MatchProficiencyRewardParameters
    {
        public float maxWinReward = 5f;
        public float param1 = 500f;
        public float param2 = 250f;
        public float param3 = 0.02f;
        public float loseReward = 0.5f;
    }

    [Serializable]
    public class PowerSceneIconParameters
    {
        public string iconName;
        public float changeInterval = 0.02f;
        public Vector2 startEndWaitTime = new Vector2(0.5f,1f);
    }

    [Serializable]
    [I18nText]
    public class ClubFakeSchoolConfig : ISchoolConfig
    {
        [UniqueId] public long id;
        public I18nText nameI18n;
        public Sprite icon;

        /// <summary>
        /// The explicit interface members expose this entry as an ISchoolConfig, and the name is
        /// resolved through GetText on every read rather than cached.
        /// </summary>
        long ISchoolConfig.id => id;
        string ISchoolConfig.name => nameI18n.GetText();
        Sprite ISchoolConfig.icon => icon;
    }

    [Serializable]
    [I18nText]
    public class SimpleDefinition
    {
        public I18nText nameI18n;
        public Sprite icon;

        /// <summary>
        /// This resolves the localized text on each access, so it follows the current language.
        /// </summary>
        public string name => nameI18n.GetText();
    }

    [Serializable]
    public class ClubStrategyTrainingRating
    {
        public float[] FurnitureTrainLevel;

        public float[] TeacherAbilityLevel;

        [Tooltip("天赋来源的分档在各自社团配置中")]
        public float[] TalentLevel;

        public float[] FacilityEfficiencyLevel;

        public float[] ManagementFuncLevel;

        public float[] TeacherSlotLevel;

        public float[] ScoreLevel;

        /// <summary>
        /// Returns (level, maxLevel), where level is 1 plus the number of leading thresholds that v
        /// strictly exceeds. The thresholds are assumed to be ascending. For example, with levels
        /// {10, 20, 30} and v = 25, v passes 10 and 20 and stops at 30, giving (3, 3). With v = 10
        /// the result is (1, 3), because the test is &lt;=.
        /// </summary>
        public ValueTuple<int, int> GetLevel(float v, float[] levels)
        {
            // At most five tiers, as many as the level ranks and colours show; a longer table
            // still rates the value, and a value past its fourth threshold gets the fifth tier.
            int maxLevel = Mathf.Min(levels.Length, 5);
            // A table with zero or one threshold always yields (1, 1), whatever v is.
            if (maxLevel <= 1)
            {
                return new ValueTuple<int, int>(1, 1);
            }
            int level = 1;
            for(int i = 0; i < levels.Length; i++)
            {
                if (v<=levels[i])
                {
                    break;
                }
                // v is above this threshold, so it moves up one tier and the next threshold is
                // checked.
                level++;
            }
            // This caps the tier. With seven thresholds and v above all of them, level reaches 8
            // and is returned as 5.
            return new ValueTuple<int, int>(Mathf.Min(level, maxLevel), maxLevel);
        }

        /// <summary>
        /// Integer twin of the float overload with identical logic, so a change to one should be
        /// mirrored in the other.
        /// </summary>
        public ValueTuple<int, int> GetLevel(int v, int[] levels)
        {
            int maxLevel = Mathf.Min(levels.Length, 5);
            if (maxLevel <= 1)
            {
                return new ValueTuple<int, int>(1, 1);
            }
            int level = 1;
            for (int i = 0; i < levels.Length; i++)
            {
                if (v <= levels[i])
                {
                    break;
                }
                level++;
            }
            return new ValueTuple<int, int>(Mathf.Min(level, maxLevel), maxLevel);
        }
    }

    [Serializable]
    public abstract class ClubPropertyUsage
    {
        public abstract string GetPropertyName();
        public abstract Sprite GetSprite();
        public abstract float GetRawValue(Character character);
        public abstract float GetFinalValue(Character character);
        public abstract CharacterCompare GetCompare();

        /// <summary>
        /// The default reads the live ClubModule config, so it needs that module instance to exist.
        /// Subclasses with their own threshold table override it.
        /// </summary>
        public virtual float[] GetRatingList()
        {
            return Module<ClubModule>.Instance.config.RatingList;
        }

        public virtual string GetRawValueText(Character character)
        {
            // The value is floored before formatting, so a raw 42.7 is shown as "42".
            return Mathf.Floor(GetRawValue(character)).ToString();
        }

        /// <summary>
        /// Gives a sort key for members. A member with no Student sorts as 0, the same as a student
        /// whose raw value is 0.
        /// </summary>
        public float SortFuncmember(ClubMember arg)
        {
            if (arg.Student!=null)
            {
                return GetRawValue(arg.Student.CharacterEntity.CharacterInfo);
            }
            return 0;
        }
    }

    [Serializable]
    public class BasePropertyUsage : ClubPropertyUsage
    {
        public BasePropertyType basePropertyType;
        /// <summary>
        /// Maps the raw base property value to the final value used by GetFinalValue.
        /// </summary>
        public AnimationCurve basePropertyToTalent;

        public float[] ratingList;

        public override float[] GetRatingList()
        {
            return ratingList;
        }

        public override string GetPropertyName()
        {
            return TextTable.BasePropertyDicText(basePropertyType);
        }

        public override Sprite GetSprite()
        {
            return SpriteTable.GetBasePropertyIcon(basePropertyType,SpriteTable.Size.small);
        }

        public override float GetRawValue(Character character)
        {
            return character.baseProperty.GetValueFromType(basePropertyType);
        }

        public override float GetFinalValue(Character character)
        {
            return basePropertyToTalent.Evaluate(GetRawValue(character));
        }

        public override CharacterCompare GetCompare()
        {
            return new CharacterCompare_BaseProperty
            {
                type = basePropertyType,
                Reverse = false,
            };
        }
    }

    

    [Serializable]
    public class SecondPropertyUsage : ClubPropertyUsage
    {
        public CategoryType secondPropertyType;
        public AnimationCurve secondPropertyToTalent;
        public float[] ratingList;
        public override float[] GetRatingList()
        {
            return ratingList;
        }

        public override string GetPropertyName()
        {
            return TextTable.CategoryTypeKnowledgeText(secondPropertyType);
        }

        public override Sprite GetSprite()
        {
            return SpriteTable.GetCatgoryIcon(secondPropertyType,SpriteTable.Size.small);
        }

        /// <summary>
        /// The direct cast requires the character's Job to be a Student, and it throws for any
        /// other job.
        /// </summary>
        public override float GetRawValue(Character character)
        {
            return ((Student)character.Job).SecondProperty.GetValueFromType(secondPropertyType);
        }

        public override float GetFinalValue(Character character)
        {
            return secondPropertyToTalent.Evaluate(GetRawValue(character));
        }

        public override CharacterCompare GetCompare()
        {
            return new CharacterCompare_SecondProperty
            {
                type = secondPropertyType,
                Reverse = false,
            };
        }
    }

    /// <summary>
    /// The Obsolete attribute points to InternalExtendedPropertyUsage. That class reads the same
    /// ExtendedProperty slot but has no rating list of its own, so it uses the shared RatingList.
    /// </summary>
    [Serializable]
    [Obsolete("use InternalExtendedPropertyUsage")]
    public class OtherPropertyUsage : ClubPropertyUsage
    {
        public ProjectSchoolNs.CharacterNs.PropertyNs.InternalExtendedPropertyType otherPropertyType;
        public AnimationCurve otherPropertyToTalent;

        public float[] ratingList;

        public override float[] GetRatingList()
        {
            return ratingList;
        }

        public override string GetPropertyName()
        {
            // If no extended definition is registered for the type, the name is an empty string
            // and the icon below is null.
            return Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(otherPropertyType, out IExtendedPropertyDefinition definition) ? definition.Name : "";
        }

        public override Sprite GetSprite()
        {
            return Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(otherPropertyType, out IExtendedPropertyDefinition definition) ? definition.Icon : null;
        }


        public override float GetRawValue(Character character)
        {
            return character.ExtendedProperty[otherPropertyType];
        }

        public override float GetFinalValue(Character character)
        {
            return otherPropertyToTalent.Evaluate(GetRawValue(character));
        }

        public override CharacterCompare GetCompare()
        {
            return new CharacterCompare_OtherProperty {
                type = otherPropertyType,
                Reverse = false,
            };
        }
    }
    /// <summary>
    /// There is no ratingList field here, so ratings fall back to ClubModuleConfig.RatingList.
    /// </summary>
    [Serializable]
    public class InternalExtendedPropertyUsage : ClubPropertyUsage
    {
        public ProjectSchoolNs.CharacterNs.PropertyNs.InternalExtendedPropertyType Type;
        public AnimationCurve InternalExtendedPropertyTypeToTalent;


        public override string GetPropertyName()
        {
            return Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(Type, out IExtendedPropertyDefinition definition) ? definition.Name : "";
        }

        public override Sprite GetSprite()
        {
            return Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(Type, out IExtendedPropertyDefinition definition) ? definition.Icon : null;
        }


        public override float GetRawValue(Character character)
        {
            return character.ExtendedProperty[Type];
        }

        public override float GetFinalValue(Character character)
        {
            return InternalExtendedPropertyTypeToTalent.Evaluate(GetRawValue(character));
        }

        public override CharacterCompare GetCompare()
        {
            return new CharacterCompare_InternalExtendedProperty
            {
                Type = Type,
                Reverse = false,
            };
        }
    }

    /// <summary>
    /// A single usage that picks its property source from UsageType. Only the field that matches
    /// UsageType is read; the other two are ignored.
    /// </summary>
    [Serializable]
    public class InternalPropertyUsage : ClubPropertyUsage
    {
        public enum Type
        {
            Base,
            Second,
            Extended,
        }

        public Type UsageType;

        public BasePropertyType BasePropertyType;
        public CategoryType SecondPropertyType;
        public ProjectSchoolNs.CharacterNs.PropertyNs.InternalExtendedPropertyType InternalExtendedPropertyType;

        /// <summary>
        /// For Extended properties with no CharacterModule instance yet, the name is looked up
        /// directly in the InternalExtendedPropertyConfig definitions, and the ?. yields null when
        /// no definition matches. With the module present, a failed lookup gives an empty string
        /// instead.
        /// </summary>
        public override string GetPropertyName()
        {
            return UsageType switch
            {
                InternalPropertyUsage.Type.Base => TextTable.BasePropertyDicText(BasePropertyType),
                InternalPropertyUsage.Type.Second => TextTable.CategoryTypeKnowledgeText(SecondPropertyType),
                InternalPropertyUsage.Type.Extended => Module<CharacterModule>.Instance == null
                    ? Framework.ConfigMgr.GetConfig<ProjectSchoolNs.CharacterNs.PropertyNs.InternalExtendedPropertyConfig>().definitions.Find(t => t.type == InternalExtendedPropertyType)?.nameI18n.GetText()
                    : Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(InternalExtendedPropertyType, out IExtendedPropertyDefinition definition) ? definition.Name : "",
                _ => ""
            };
        }

        /// <summary>
        /// Icons here use the middle size, whereas the single-source usages above request small
        /// icons.
        /// </summary>
        public override Sprite GetSprite()
        {
            return UsageType switch
            {
                InternalPropertyUsage.Type.Base => SpriteTable.GetBasePropertyIcon(BasePropertyType,SpriteTable.Size.middle),
                InternalPropertyUsage.Type.Second => SpriteTable.GetCatgoryIcon(SecondPropertyType,SpriteTable.Size.middle),
                InternalPropertyUsage.Type.Extended => Module<CharacterModule>.Instance == null
                    ? Framework.ConfigMgr.GetConfig<ProjectSchoolNs.CharacterNs.PropertyNs.InternalExtendedPropertyConfig>().definitions.Find(t => t.type == InternalExtendedPropertyType)?.icon
                    : Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(InternalExtendedPropertyType, out IExtendedPropertyDefinition definition) ? definition.Icon : null,
                _ => null
            };
        }

        /// <summary>
        /// The Second branch uses as, so a non-Student job gives null and the following member
        /// access throws. It therefore also needs a Student.
        /// </summary>
        public override float GetRawValue(Character character)
        {
            return UsageType switch
            {
                InternalPropertyUsage.Type.Base => character.baseProperty.GetValueFromType(BasePropertyType),
                InternalPropertyUsage.Type.Second => (character.Job as Student).SecondProperty.GetValueFromType(SecondPropertyType),
                InternalPropertyUsage.Type.Extended => character.ExtendedProperty[InternalExtendedPropertyType],
                _ => 0
            };
        }

        /// <summary>
        /// Maps the raw value linearly from the property's range onto 0 to 0.6. Base and Second use
        /// fixed maxima from CharacterProperty. Extended uses the definition's Range, or Vector2.up
        /// (0 to 1) when no definition is found. Unlike GetPropertyName, this branch has no
        /// fallback for a missing CharacterModule instance.
        /// </summary>
        public override float GetFinalValue(Character character)
        {
            var range = UsageType switch
            {
                InternalPropertyUsage.Type.Base => new Vector2(0f, CharacterProperty.BasePropertyMax),
                InternalPropertyUsage.Type.Second => new Vector2(0f, CharacterProperty.CourseTypePropertyMax),
                InternalPropertyUsage.Type.Extended => Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(InternalExtendedPropertyType, out IExtendedPropertyDefinition definition) ? definition.Range : Vector2.up,
                _ => Vector2.up
            };
            // For example, with a range of (0, 100) a raw value of 50 evaluates to 0.3. With the
            // Vector2.up fallback, a raw value of 0.5 also gives 0.3.
            return AnimationCurve.Linear(range.x, 0f, range.y, 0.6f).Evaluate(GetRawValue(character));
        }

        public override CharacterCompare GetCompare()
        {
            // An unrecognized UsageType yields a null comparer, so callers sorting with it must
            // handle null.
            return UsageType switch
            {
                InternalPropertyUsage.Type.Base => new CharacterCompare_BaseProperty {type = BasePropertyType, Reverse = false},
                InternalPropertyUsage.Type.Second => new CharacterCompare_SecondProperty { type = SecondPropertyType, Reverse = false},
                InternalPropertyUsage.Type.Extended => new CharacterCompare_InternalExtendedProperty { Type = InternalExtendedPropertyType, Reverse = false },
                _ => null
            };
        }
    }
    
    /// <summary>
    /// Acts both as a usage and as the extended property definition itself. It exposes its Id,
    /// localized name, value range, initial random range and grow value to the character system
    /// through explicit interface members. Raw values are read from ExtendedProperty by Id.
    /// </summary>
    [Serializable]
    public class ExtendedPropertyDefinitionUsage : ClubPropertyUsage, IInitializeExtendedPropertyDefinition, IExtendedPropertyDefinition, IGrowExtendedPropertyDefinition
    {
        public long Id;
        public I18nText Name;
        public int GrowValue = 1;

        public Sprite Icon { get; set; }

        [ModFrameworkNs.Publish.UsedByCreatorOnly]
        public string IconPath { get; set; }

        public string IconName;

        public Vector2Int ValueRange;
        public Vector2Int RandomValueRange;
        float IGrowExtendedPropertyDefinition.GrowValue => GrowValue;
        long IExtendedPropertyDefinition.Id => Id;
        string IExtendedPropertyDefinition.Name => Name.GetText();
        Vector2 IExtendedPropertyDefinition.Range => ValueRange;
        bool IExtendedPropertyDefinition.IsInt => false;
        /// <summary>
        /// RandomValueRange converts implicitly from Vector2Int to Vector2 and serves as the range
        /// for initial values.
        /// </summary>
        Vector2 IInitializeExtendedPropertyDefinition.InitRange => RandomValueRange;

        public override string GetPropertyName()
        {
            return Name.GetText();
        }

        public override Sprite GetSprite()
        {
            return Icon;
        }

        public override float GetRawValue(Character character)
        {
            return character.ExtendedProperty[Id];
        }

        public override float GetFinalValue(Character character)
        {
            // Same 0 to 0.6 linear scale as InternalPropertyUsage. For example, with ValueRange
            // (0, 200) a raw value of 100 gives 0.3.
            return AnimationCurve.Linear(ValueRange.x, 0f, ValueRange.y, 0.6f).Evaluate(GetRawValue(character));
        }

        public override CharacterCompare GetCompare()
        {
            return new CharacterCompare_ExtendedProperty
            {
                Id = Id,
                Reverse = false,
            };
        }
    }
}
