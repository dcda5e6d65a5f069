/*
 * Holds the game's UI sprites as serialized lists, arrays and enum-keyed tuples, and exposes
 * static getters that pick a sprite by enum value, index or composed name. The static getters
 * reach the table through the GameAssetManager singleton, so they work only after that manager has
 * loaded it. Index-based getters cast an enum or number straight to a list or array position.
 * Name-based getters build a key string and resolve it through GetSprite, which delegates to the
 * manager's combined auto-collect and manual lookup. Two icon getters map stage enums to fixed
 * sprite keys with switch statements.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.Serializtion;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs.AssetNs
{
    /// <summary>
    /// 获取各类型的Sprite, 参考《UI Sprite管理》
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/System/SpriteTable", fileName = "SpriteTable")]
    public class SpriteTable : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        /// <summary>
        /// Reads the table instance held by the manager rather than this object, so every static
        /// getter depends on the table the manager loaded in InitAsync.
        /// </summary>
        private static SpriteTable instance => Singleton<GameAssetManager>.Instance.SpriteTable;
        public List<SpriteItem> SpriteItems;
        public List<SpritePathItem> AutoCollectSpritePaths;
        public List<SpriteItem> AutoCollectSprites;
        
        public Sprite[] CurrencySprites;
        public Sprite[] TeacherBGs;
        
        [SerializeField] private Sprite[] starIcons;
        /// <summary>
        /// Indexes the array directly, so level must be a valid position in starIcons.
        /// </summary>
        public Sprite GetStar(int level) => starIcons[level];
        
        public Sprite[] gradeIcons;

        [Tooltip("[1, 5]")] public Sprite[] majorLevelIcons;
        [Tooltip("[1, 5]")] public Sprite[] majorLevelSmallIcons;
        //大规模使用该Icon后判断是否要用NameToSprite
        public Sprite bigYes; 
        public Sprite bigNo;

        // 图集中的Sprite名，用法同 TextTable 的键
        public const string ToggleDefault = nameof(ToggleDefault);
        
        public Sprite GetTeacherBGDict(CategoryType categoryType) => TeacherBGs.GetValueSafe((int)categoryType);
        
        public List<Sprite> LevelRankEmote;
        
        public static Sprite GetLevelRankEmote(LevelRank rank) => instance.LevelRankEmote[(int)rank];
        
        public List<Sprite> LevelRank;
        public List<Sprite> LevelMarkSpriteList;
        public List<Sprite> LevelMarkSpriteList_cn;
        public List<Sprite> CourseDifficutySpriteList;
        public List<Sprite> MothSpriteList;
        public List<Sprite> FamilySpriteList;
        public List<Sprite> StudentGradeSpriteList;
        public List<Sprite> StudentGradeSmallSpriteList;
        public List<Sprite> StudentGradeBackGroundSpriteList;
        public Sprite[] SchoolTimeIntervalSprites;

        public Sprite[] ModFieldConfigState;
        public SerializableTuple<OrganizationPorpertyType, Sprite>[] OrganizationPorpertyTypes;

        public SerializableTuple<GameItemSelfUseFuncationType, Sprite>[] GameItemSaleTypeSprites;
        

        /// <summary>
        /// Two steps: the satisfaction config maps the value to an icon key, and GetSprite then
        /// resolves that key.
        /// </summary>
        public static Sprite GetSatisfactionIcon(float Satisfaction) =>
            GetSprite(ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(Satisfaction).icon);
        
        /// <summary>
        /// Null or empty keys return null before the manager is touched; a name found by neither
        /// lookup in the manager also gives null.
        /// </summary>
        public static Sprite GetSprite(string Key)
        {
            if (string.IsNullOrEmpty(Key))
            {
                return null;
            }
            if (Singleton<GameAssetManager>.Instance.TryGetAoMSprite(Key, out Sprite sprite))
            {
                return sprite;
            }
            return null;
        }

        public static Sprite GetLevelMarkSprite(LevelRank level)
        {
            // The current language picks the list, and both lists are indexed by the same rank
            // position.
            if (LanguageUtility.ToDefineLanguage(Framework.I18nMgr.CurrentLanguage) == DefineLanguage.CN)
            {
                return instance.LevelMarkSpriteList_cn[(int)level];
            }
            
            return instance.LevelMarkSpriteList[(int)level];
        }
        
        public static Sprite GetLevelMarkSprite(ExamAssess level)
        {
            if (LanguageUtility.ToDefineLanguage(Framework.I18nMgr.CurrentLanguage) == DefineLanguage.CN)
            {
                // The index is reversed: ExamAssess value 0 reads position 4 and value 4 reads
                // position 0, so the lists need at least five entries.
                return instance.LevelMarkSpriteList_cn[4 - (int)level];
            }
            
            return instance.LevelMarkSpriteList[4 - (int)level];
        }
        public static Sprite GetLevelRank(LevelRank levelRank) => instance.LevelRank[(int)levelRank];
        
        
        public static Sprite GetCourseDifficutyIcon(LevelRank rank) => instance.CourseDifficutySpriteList[(int)rank];
        
        
        
        public enum Size
        {
            small,
            middle,
            big,
        }
        

        /// <summary>
        /// The enum names form the key, e.g. CategoryType value X with Size.middle gives
        /// "I_icon_CategoryType_X_middle".
        /// </summary>
        public static Sprite GetCatgoryIcon(CategoryType type, Size size = Size.small)
        {
            return GetSprite("I_icon_CategoryType_" + type + "_" + size);
        }

        public static Sprite GetBasePropertyIcon(BasePropertyType type, Size size = Size.small) =>
            GetSprite("I_icon_BasePropertyType_" + type + "_" + size);
        
        /// <summary>
        /// Unlike the neighbouring getters, size has no default here and must be passed.
        /// </summary>
        public static Sprite GetTeacherPropertyIcon(BasePropertyType type, Size size) =>
            GetSprite("I_icon_TeacherProperty_" + type + "_" + size);
        
        /// <summary>
        /// Uses the same "I_icon_TeacherProperty_" prefix as GetTeacherPropertyIcon, so
        /// StaffAbilityType and BasePropertyType names share one key space.
        /// </summary>
        public static Sprite GetStaffAbilityIcon(StaffAbilityType type, Size size = Size.small) =>
            GetSprite("I_icon_TeacherProperty_" + type + "_" + size);

        public static Sprite GetSexIcon(Sex type, Size size = Size.small)=>
            GetSprite("I_icon_SexType_" + type + "_" + size);
        
        /// <summary>
        /// 获取月份图片
        /// </summary>
        public static Sprite GetMonthSprite(int index) => instance.MothSpriteList[index];

        /// <summary>
        /// 获取家庭图片
        /// </summary>
        public static Sprite GetFamilySprite(int index) => instance.FamilySpriteList[index];

        /// <summary>
        /// 学生年级图片
        /// </summary>
        public static Sprite GetStudentGradeSprite(int grade) =>
            instance.StudentGradeSpriteList.TryGet(grade);

        /// <summary>
        /// 学生年级图片 小
        /// </summary>
        public static Sprite GetStudentGradeSmallSprite(int gradeIndex) =>
            instance.StudentGradeSmallSpriteList.TryGet(gradeIndex);

        /// <summary>
        /// 学生年级图片，背景
        /// </summary>
        public static Sprite GetStudentGradeBackGroundSprite(int gradeIndex) =>
            instance.StudentGradeBackGroundSpriteList.TryGet(gradeIndex);

        /// <summary>
        /// 货币icon
        /// </summary>
        public static Sprite GetCurrenyTypeIcon(CurrencyType currencyType) =>
            instance.CurrencySprites.GetValueSafe((int)currencyType);


        /// <summary>
        /// 时间间隔icon
        /// </summary>
        public static Sprite GetTimeIntervalIcon(SchoolTimeInterval schoolTimeInterval) =>
            instance.SchoolTimeIntervalSprites.GetValueSafe((int)schoolTimeInterval);

        /// <summary>
        /// 获取产业类型Icon
        /// </summary>
        public static Sprite GetOrganizationPorpertyTypeIcon(OrganizationPorpertyType organizationPorpertyType) => Singleton<GameAssetManager>.Instance.OrganizationPorpertyTypeSpriteDict.GetValueSafe(organizationPorpertyType);

        public static Sprite GetItemSaleTypeIcon(GameItemSelfUseFuncationType ItemSaleType) => Singleton<GameAssetManager>.Instance.GameItemSelfUseFuncationTypeSpriteDict.GetValueSafe(ItemSaleType);

        /// <summary>
        /// 获取纪律Icon
        /// </summary>
        public static Sprite GetDisplineIcon(DisciplineStageEnum discipline)
        {
            string spirteKey;
            // Numbering runs opposite to the stage: VeryGood maps to suffix 00 and VeryBad to 04.
            // Unlisted values give a null key, which GetSprite turns into null.
            switch (discipline)
            {
                case DisciplineStageEnum.VeryBad:
                    spirteKey = "I_icon_Discipline_04";
                    break;
                case DisciplineStageEnum.Bad:
                    spirteKey = "I_icon_Discipline_03";
                    break;
                case DisciplineStageEnum.Normal:
                    spirteKey = "I_icon_Discipline_02";
                    break;
                case DisciplineStageEnum.Good:
                    spirteKey = "I_icon_Discipline_01";
                    break;
                case DisciplineStageEnum.VeryGood:
                    spirteKey = "I_icon_Discipline_00";
                    break;
                default:
                    spirteKey = null;
                    break;
            }
            return GetSprite(spirteKey);
        }

        /// <summary>
        /// 获取压力Icon
        /// </summary>
        public static Sprite GetPressureIcon(WorkStressStageEnum pressure)
        {
            string spirteKey;
            switch (pressure)
            {
                // VeryGood and Good share the "00" sprite, and Crash alone uses "04".
                case WorkStressStageEnum.VeryGood:
                    spirteKey = "I_icon_stress_00";
                    break;
                case WorkStressStageEnum.Good:
                    spirteKey = "I_icon_stress_00";
                    break;
                case WorkStressStageEnum.Normal:
                    spirteKey = "I_icon_stress_01";
                    break;
                case WorkStressStageEnum.Bad:
                    spirteKey = "I_icon_stress_02";
                    break;
                case WorkStressStageEnum.VeryBad:
                    spirteKey = "I_icon_stress_03";
                    break;
                case WorkStressStageEnum.Crash:
                    spirteKey = "I_icon_stress_04";
                    break;
                default:
                    spirteKey = null;
                    break;
            }
            return GetSprite(spirteKey);
        }
    }
    
}
