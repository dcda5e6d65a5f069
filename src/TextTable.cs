/*
 * Central lookup for display strings. One TextTable asset is loaded lazily from Resources and
 * holds inspector-edited dictionaries that map game enums to I18nText entries; static helpers read
 * those through GlobalTable and return the current-language text, usually null when a key is
 * missing. Other helpers build strings without the asset: switches that pass Chinese keys to
 * FrameworkNs.Framework.I18nMgr, rich-text colour and icon tags, and number formatting for money,
 * currency and time. Settings-page option lists and mod asset names are built on first request
 * through I18nMgr.TakeTextArray or TakeTextDict and kept in static fields.
 */
using FrameworkNs;
using MathfGraph;
using ProjectSchoolNs.ModNs;
using Newtonsoft.Json;
using ProjectSchoolNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RelationshipNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FrameworkNs.LocalizationNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.ExamNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using System;
using ProjectSchoolNs.CourseNs;
using Fenbemex;
using ProjectSchoolNs.SchoolNs;
using Zennerix.GameItemSystem;

/// <summary>
/// 基础文本表
/// 文本表（文本、i18n文本、富文本）
/// </summary>
[CreateAssetMenu(fileName = "TextTable", menuName = "DataTable/System/TextTable")]
public class TextTable : SerializedScriptableObject, FrameworkNs.ConfigNs.IConfig
{
    #region GetValue
    //文本表的全局表
    private static Lazy<TextTable> globalTable = new Lazy<TextTable>(() =>
    {
        // Runs once, on the first read of GlobalTable. Resources.Load returns null when no
        // TextTable asset sits at this path, and Lazy keeps that null, so every static lookup that
        // goes through GlobalTable would then throw NullReferenceException.
        return Resources.Load<TextTable>("DataTable/TextTable");
    });

    /// <summary>
    /// Every static dictionary lookup below reads this one shared asset instance, so an entry added
    /// to the asset in the inspector is seen by all callers.
    /// </summary>
    public static TextTable GlobalTable => globalTable.Value;

    //年级
    private static II18nTextArray gradeLevelText;

    #region Public
    //见课程定义表
    [I18nText]
    public Dictionary<CategoryType, I18nText> CategoryDicI18n;
    //课程类型对应属性名
    [I18nText]
    public Dictionary<CategoryType, I18nText> CategoryPropertyDicI18n;
    //课程类型对应属性说明
    [I18nText]
    public Dictionary<CategoryType, I18nText> CategoryPropertyDesDicI18n;
    //见数值定义表
    [I18nText]
    public Dictionary<BasePropertyType, I18nText> BasePropertyDicI18n;
    //基础对性说明
    [I18nText]
    public Dictionary<BasePropertyType, I18nText> BasePropertyDesDicI18n;
    //见学生属性定义表
    [I18nText]
    public Dictionary<StaffAbilityType, I18nText> TeacherAbilityTypeDicI18n;
    /// <summary>
    /// Pairs with TeacherAbilityTypeDicI18n: that table gives the ability name, this one its
    /// description, read by StaffAbilityTypeDicText and StaffAbilityTypeDesDicText respectively.
    /// </summary>
    [I18nText]
    public Dictionary<StaffAbilityType, I18nText> TeacherAbilityTypeDesDicI18n;

    /// <summary>
    /// Two tables share the LevelRank key: this one feeds LevelRankText, the next feeds
    /// QualityLevelRankText, so the same rank can be labelled differently for quality ratings.
    /// </summary>
    [I18nText]
    public Dictionary<LevelRank, I18nText> LevelRankDicI18n;
    [I18nText]
    public Dictionary<LevelRank, I18nText> QualityLevelRankDicI18n;
    [I18nText]
    public Dictionary<OrganizationPorpertyType, I18nText> OrganizationPorpertyTypeDicI18n;
    [I18nText]
    public Dictionary<CharacterCustomPropertyType, I18nText> CustomPropertyTypeDicI18n;
    [I18nText]
    public Dictionary<CertificateType, I18nText> certificateTypeDicI18n;
    [I18nText]
    public Dictionary<CertificateSourceType, I18nText> CertificateSourceTypeDictI18n;
    /// <summary>
    /// Keyed by BasePropertyType like BasePropertyDicI18n but kept as a separate table, read only
    /// by AmbitionTypeText.
    /// </summary>
    [I18nText]
    public Dictionary<BasePropertyType, I18nText> ambitionTypeDicI18n;
    [I18nText]
    public Dictionary<FacilityOpenConditionType, I18nText> FacilityOpenConditionTypeDictI18n;
    /// <summary>
    /// Can be filled in the inspector or rebuilt from the enum by InitSchoolTimeIntervalModule,
    /// which replaces whatever is stored here.
    /// </summary>
    [I18nText]
    public Dictionary<SchoolTimeInterval, I18nText> SchoolTimeIntervalTextMapI18n;
    [I18nText]
    public Dictionary<SubjectType, I18nText> SubjectTypeDicI18n;
    [I18nText]
    public Dictionary<CurrencyType, I18nText> CurrencyTypeDicI18n;
    /// <summary>
    /// Values are WorkEfficiencyText rather than I18nText; no accessor in this class reads this
    /// dictionary.
    /// </summary>
    [I18nText]
    public Dictionary<OrganizationEfficiencyType, WorkEfficiencyText> organizationEfficiencyTextDict;
    /// <summary>
    /// Templates for GetRichText, each expected to contain the literal marker "[content]". They are
    /// plain strings without the I18nText attribute.
    /// </summary>
    public Dictionary<string, string> RichTextDic;

    [I18nText] public I18nText[] levelNamesI18n;
    [I18nText] public I18nText[] EffectCountI18n;
    #endregion
    public Dictionary<GetCharacterData.ValueType, I18nText> characterDataTypeDictI18n;
    [I18nText]
    public Dictionary<FamilyCircumstancesType, I18nText> familyCircumstancesTypeDicI18n;
    [I18nText]
    public Dictionary<GameItemSelfUseFuncationType, I18nText> gameItemSaleTypeDicI18n;
    /// <summary>
    /// Name the game uses for the president as a child: a gendered form when PresidentModule is
    /// running, otherwise the neutral "小家伙" text.
    /// </summary>
    public string PresidentChildCall
    {
        get
        {
            // Without a localization manager no text can be fetched, so a fixed marker string
            // beginning with '#' is returned instead of throwing.
            if (FrameworkNs.Framework.I18nMgr == null)
            {
                return "#校长儿时称谓";
            }

            // The module instance is null outside a running game; in that case, or for any Sex
            // other than male or female, the neutral fallback below is used.
            if (Module<PresidentModule>.Instance != null)
            {
                switch (Module<PresidentModule>.Instance.President.CharacterInfo.Sex)
                {
                    case Sex.male:
                        return FrameworkNs.Framework.I18nMgr.GetText("校长儿时称谓_男", ("小伙子"));
                    case Sex.female:
                        return FrameworkNs.Framework.I18nMgr.GetText("校长儿时称谓_女", ("小姑娘"));
                }
            }
                
                
            return FrameworkNs.Framework.I18nMgr.GetText("小家伙");
        }
    }
    /// <summary>
    /// Same gendered choice as PresidentChildCall for the adult form of address. Unlike that
    /// property, it reads I18nMgr without first checking it for null.
    /// </summary>
    public string PresidentCall
    {
        get
        {
            if (Module<PresidentModule>.Instance != null)
            {
                switch (Module<PresidentModule>.Instance.President.CharacterInfo.Sex)
                {
                    case Sex.male:
                        return FrameworkNs.Framework.I18nMgr.GetText("校长称谓_男", ("校长先生"));
                    case Sex.female:
                        return FrameworkNs.Framework.I18nMgr.GetText("校长称谓_女", ("校长女士"));
                }
            }
            return FrameworkNs.Framework.I18nMgr.GetText("校长先生");
        }
    }
    /// <summary>
    /// Returns a rich-text style tag with a fixed value per currency for embedding an icon in text.
    /// Currencies not listed give an empty string, so concatenating the result adds nothing.
    /// </summary>
    public string CurrencyIconText(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.Gold:
                return "<style=Emoji>7</style>";
            case CurrencyType.ArtsScore:
                return "<style=Emoji>11</style>";
            case CurrencyType.ScienceScore:
                return "<style=Emoji>10</style>";
            case CurrencyType.CultureScore:
                return "<style=Emoji>9</style>";
            case CurrencyType.SportsScore:
                return "<style=Emoji>12</style>";
            case CurrencyType.PTAPoints:
                return "<style=Emoji>28</style>";
        }
        return "";
    }
    /// <summary>
    /// Only these four base properties have an icon tag; every other value yields an empty string.
    /// </summary>
    public string BasePropertyIconText(BasePropertyType type)
    {
        switch (type)
        {
            case BasePropertyType.Perceptivity:
                return "<style=Emoji>15</style>";
            case BasePropertyType.Intelligence:
                return "<style=Emoji>14</style>";
            case BasePropertyType.Memory:
                return "<style=Emoji>13</style>";
            case BasePropertyType.Corporeity:
                return "<style=Emoji>16</style>";
        }
        return "";
    }
    /// <summary>
    /// Built once on first read and reused afterwards. Index 0 is null so that grade n sits at
    /// index n: GradeLevelText[1] is the first-grade label and [3] the third.
    /// </summary>
    public static string[] GradeLevelText
    {
        get
        {
            // 维持引用
            if (gradeLevelText == null)
            {
                gradeLevelText = FrameworkNs.Framework.I18nMgr.TakeTextArray(() =>
                {
                    return new string[]
                    {
                        null,
                        FrameworkNs.Framework.I18nMgr.GetText("一年级"),
                        FrameworkNs.Framework.I18nMgr.GetText("二年级"),
                        FrameworkNs.Framework.I18nMgr.GetText("三年级"),
                    };
                });
            }
            return gradeLevelText.RawArray;
        }
    }

    /// <summary>
    /// Hard-coded teacher titles per category. CategoryType.other and any unlisted value fall to
    /// the generic "教师" text.
    /// </summary>
    public static string GetCategoryTypeText(CategoryType CategoryType)
    {
        switch (CategoryType)
        {
            case CategoryType.science:
                return FrameworkNs.Framework.I18nMgr.GetText("理科教师", ("理科教师"));
            case CategoryType.culture:
                return FrameworkNs.Framework.I18nMgr.GetText("文科教师", ("文科教师"));
            case CategoryType.sports:
                return FrameworkNs.Framework.I18nMgr.GetText("体育教师", ("体育教师"));
            case CategoryType.arts:
                return FrameworkNs.Framework.I18nMgr.GetText("美术教师", ("美术教师"));
            default:
                return FrameworkNs.Framework.I18nMgr.GetText("教师", ("教师"));
        }
    }public static string GetCategoryTypeCourseText(CategoryType CategoryType)
    {
        // Course labels, unlike GetCategoryTypeText, give CategoryType.other its own text; only
        // values not listed fall to the generic "课程".
        switch (CategoryType)
        {
            case CategoryType.science:
                return FrameworkNs.Framework.I18nMgr.GetText("理科课程", ("理科课程"));
            case CategoryType.culture:
                return FrameworkNs.Framework.I18nMgr.GetText("文科课程", ("文科课程"));
            case CategoryType.sports:
                return FrameworkNs.Framework.I18nMgr.GetText("体育课程", ("体育课程"));
            case CategoryType.arts:
                return FrameworkNs.Framework.I18nMgr.GetText("美术课程", ("美术课程"));
            case CategoryType.other:
                return FrameworkNs.Framework.I18nMgr.GetText("其它课程", ("其它课程"));
            default:
                return FrameworkNs.Framework.I18nMgr.GetText("课程", ("课程"));
        }
    }

    //SchoolTimeIntervalModule
    private void InitSchoolTimeIntervalModule()
    {
        // Creates a fresh dictionary, so any inspector-edited entries are discarded before one
        // entry per enum value is added.
        SchoolTimeIntervalTextMapI18n = new Dictionary<SchoolTimeInterval, I18nText>();
        
        var enums = EnumUtility.GetEnumValues<SchoolTimeInterval>();
        for (int i = 0; i < enums.Length; i++)
        {
            // The text key for each entry is the enum member's name, passed to
            // I18nText.NewUniqueText.
            SchoolTimeIntervalTextMapI18n[enums[i]] = I18nText.NewUniqueText(enums[i].ToString());
        }
    }
    /// <summary>
    /// 创建时间段标题
    /// </summary>
    /// <param name="schoolTimeInterval"></param>
    /// <returns></returns>
    [PostI18nText]
    public static string GetSchoolTimeIntervalName(SchoolTimeInterval schoolTimeInterval)
    {
        // Reads the table first; an interval missing from it still gets a name, found below by
        // using the enum name as the localization key.
        if (GlobalTable.SchoolTimeIntervalTextMapI18n.TryGetValue(schoolTimeInterval, out var i18nText))
        {
            return i18nText.GetText();
        }
      
        return FrameworkNs.Framework.I18nMgr.GetText(schoolTimeInterval.ToString());
    }


    //富文本
    public string GetRichText(string key, string Data)
    {
        // Dictionary indexer: an unknown key throws KeyNotFoundException. Every "[content]" in the
        // template is replaced by Data; for a template "<b>[content]</b>" and Data "5", the result
        // is "<b>5</b>".
        return RichTextDic[key].Replace("[content]", Data);
    }

    public static string CategoryTypeText(CategoryType type)
    {
        // Returns null when the category has no entry, so callers must handle null.
        if (GlobalTable.CategoryDicI18n.TryGetValue(type, out var i18nText))
        {
            return i18nText.GetText();
        }
        return null;
    }
    public static string CategoryTypeKnowledgeText(CategoryType type)
    {
        if (GlobalTable.CategoryDicI18n.TryGetValue(type, out var i18nText))
        {
            // Wraps the localized category name in the "keyX学识点" pattern, whose default form is
            // "{0}学识点"; a category with no entry gives null instead.
            return FrameworkNs.Framework.I18nMgr.GetFormartText("keyX学识点", "{0}学识点", i18nText.GetText());
        }
        return null;
    }

    public static string CategoryTypePerpertyText(CategoryType type)
    {
        // Like most lookups below: TryGetValue on one of the asset's tables, the entry's
        // current-language text on a hit, and null on a miss.
        return GlobalTable.CategoryPropertyDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }    public static string GetCategoryTypePropertyDes(CategoryType type)
    {
        return GlobalTable.CategoryPropertyDesDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }


    public static string BasePropertyDicText(BasePropertyType type)
    {
        return GlobalTable.BasePropertyDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }
    public static string GetBasePropertyDes(BasePropertyType type)
    {
        return GlobalTable.BasePropertyDesDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }

    public static string StaffAbilityTypeDicText(StaffAbilityType type)
    {
        return GlobalTable.TeacherAbilityTypeDicI18n.TryGetValue(type, out var abilityName) ? abilityName.GetText() : null;
    }
    public static string StaffAbilityTypeDesDicText(StaffAbilityType type)
    {
        return GlobalTable.TeacherAbilityTypeDesDicI18n.TryGetValue(type, out var description) ? description.GetText() : null;
    }


    public static string SubjectTypeDicText(SubjectType type)
    {
        return GlobalTable.SubjectTypeDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }
    public static string LevelRankText(LevelRank type)
    {
        return GlobalTable.LevelRankDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }
    //品质评级
    public static string QualityLevelRankText(LevelRank type)
    {
        return GlobalTable.QualityLevelRankDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }

    public static string GetOrganizationPorpertyTypeText(OrganizationPorpertyType type)
    {
        return GlobalTable.OrganizationPorpertyTypeDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }
    public static string GetSatisfactionText(float Satisfaction)
    {
        // Looks up the satisfaction config that matches the given value in the school loop config
        // and returns that config's title text. No null check is done on the config returned.
        return Zennerix.ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(Satisfaction).titleI18n.GetText();
    }

    public static string CustomPropertyTypeText(CharacterCustomPropertyType type)
    {
        return GlobalTable.CustomPropertyTypeDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }

    public static string CertificateTypeText(CertificateType type)
    {
        // Unlike the neighbouring lookups, a missing entry does not yield null: the enum member's
        // name is returned, so the UI always gets some text.
        if (GlobalTable.certificateTypeDicI18n.TryGetValue(type, out var i18nText))
        {
            return i18nText.GetText();
        }
        return type.ToString();
    }

    public static string CertificateSourceTypeText(CertificateSourceType type)
    {
        if (GlobalTable.CertificateSourceTypeDictI18n.TryGetValue(type, out var i18nText))
        {
            return i18nText.GetText();
        }
        return type.ToString();
    }

    public static string AmbitionTypeText(BasePropertyType type)
    {
        return GlobalTable.ambitionTypeDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }

    public static string FacilityOpenConditionTypeText(FacilityOpenConditionType type)
    {
        return GlobalTable.FacilityOpenConditionTypeDictI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }

    //货币类型
    public static string CurrencyTypeText(CurrencyType type)
    {
        return GlobalTable.CurrencyTypeDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }
    public static string CurrencyTypeAmountText(CurrencyType type, int amount)
    {
        // Fills "key贡献度增减" (default "{0}{1}") with the currency name and the amount passed through
        // AddOrMinus. If the currency has no table entry, the first slot receives null.
        return FrameworkNs.Framework.I18nMgr.GetFormartText("key贡献度增减", "{0}{1}", CurrencyTypeText(type), amount.AddOrMinus());
    }

    //家庭环境
    public static string familyCircumstancesTypeText(FamilyCircumstancesType type)
    {
        return GlobalTable.familyCircumstancesTypeDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }

    public static string gameItemSaleTypeText(GameItemSelfUseFuncationType type)
    {
        return GlobalTable.gameItemSaleTypeDicI18n.TryGetValue(type, out var i18nText) ? i18nText.GetText() : null;
    }

    /// <summary>
    /// 考试评价
    /// (评估文本，颜色)
    /// </summary>
    /// <param name="examAssess"></param>
    /// <returns></returns>
    [PostI18nText]
    public static (string text, Color color) GetExamAssess(ExamAssess examAssess)
    {
        // Pairs each assessment with its label and a colour from the palette table, so callers can
        // tint the text to match the grade.
        switch (examAssess)
        {
            case ExamAssess.perfect:
                return (FrameworkNs.Framework.I18nMgr.GetText("优秀"), ColorPlatteUtil.GlobalTable.KeyColor_awesome);
            case ExamAssess.great:
                return (FrameworkNs.Framework.I18nMgr.GetText("良好"), ColorPlatteUtil.GlobalTable.KeyColor_good);
            case ExamAssess.normal:
                return (FrameworkNs.Framework.I18nMgr.GetText("中等"), ColorPlatteUtil.GlobalTable.KeyColor_normal);
            case ExamAssess.bad:
                return (FrameworkNs.Framework.I18nMgr.GetText("差劲"), ColorPlatteUtil.GlobalTable.KeyColor_notgood);
            case ExamAssess.horrible:
                return (FrameworkNs.Framework.I18nMgr.GetText("糟糕"), ColorPlatteUtil.GlobalTable.KeyColor_bad);
        }
        // Values not listed give a null text and default(Color), whose components are all zero.
        return (null, default);
    }

    [PostI18nText]
    public static string GetSpecialRelationRankText(Relationship.SpecialRelation specialRelation, CharacterEntity current, CharacterEntity target)
    {
        // A missing target gets a placeholder label rather than a null dereference.
        if (target == null)
            return FrameworkNs.Framework.I18nMgr.GetText("？？？");

        switch (specialRelation)
        {
            // The gendered word is chosen by the target's sex only, and any sex other than male
            // gets the female form. For example, a parent relation with a female target yields
            // "母亲".
            case Relationship.SpecialRelation.eldestbrotherSister:
                if (target.CharacterInfo.Sex == Sex.male)
                {
                    return FrameworkNs.Framework.I18nMgr.GetText("哥哥");
                }
                return FrameworkNs.Framework.I18nMgr.GetText("姐姐");
            case Relationship.SpecialRelation.youngerbrotherSister:
                if (target.CharacterInfo.Sex == Sex.male)
                    return FrameworkNs.Framework.I18nMgr.GetText("弟弟");
                return FrameworkNs.Framework.I18nMgr.GetText("妹妹");
            case Relationship.SpecialRelation.parent:
                if (target.CharacterInfo.Sex == Sex.male)
                    return FrameworkNs.Framework.I18nMgr.GetText("父亲");
                return FrameworkNs.Framework.I18nMgr.GetText("母亲");
            case Relationship.SpecialRelation.child:
                if (target.CharacterInfo.Sex == Sex.male)
                    return FrameworkNs.Framework.I18nMgr.GetText("儿子");
                return FrameworkNs.Framework.I18nMgr.GetText("女儿");
            case Relationship.SpecialRelation.familyFeud:
                return FrameworkNs.Framework.I18nMgr.GetText("世仇");
            case Relationship.SpecialRelation.benefactor:
                return FrameworkNs.Framework.I18nMgr.GetText("恩人");
            case Relationship.SpecialRelation.childhood:
                return FrameworkNs.Framework.I18nMgr.GetText("青梅竹马");
            // No special relation gives an empty string, so the label can be concatenated without
            // a null check.
            case Relationship.SpecialRelation.none:
            default:
                return "";
        }
    }

    [PostI18nText]
    public static string GetProcessStateText(ProcesserWidget.State state)
    {
        // One label per widget state; a state not listed returns null.
        switch (state)
        {
            case ProcesserWidget.State.idle:
                return FrameworkNs.Framework.I18nMgr.GetText("空闲");
            case ProcesserWidget.State.process:
                return FrameworkNs.Framework.I18nMgr.GetText("处理中");
            case ProcesserWidget.State.pausing:
                return FrameworkNs.Framework.I18nMgr.GetText("暂停中");
            case ProcesserWidget.State.pause:
                return FrameworkNs.Framework.I18nMgr.GetText("暂停");
            case ProcesserWidget.State.resuming:
                return FrameworkNs.Framework.I18nMgr.GetText("恢复中");
            case ProcesserWidget.State.finish:
                return FrameworkNs.Framework.I18nMgr.GetText("完成");
            case ProcesserWidget.State.canceling:
                return FrameworkNs.Framework.I18nMgr.GetText("取消中");
            case ProcesserWidget.State.reseting:
                return FrameworkNs.Framework.I18nMgr.GetText("重置中");
        }
        // Callers that show this result directly must handle null for unlisted states.
        return null;
    }

    [PostI18nText]
    public static string GetSeasonShortText(int month)
    {
        // Uses the month as a 1-based index into the four-entry seasonText. Only months 1 to 4
        // work; any other value throws IndexOutOfRangeException.
        return seasonText[month - 1].GetText();
    }

    [PostI18nText]
    public static string GetSeasonText(int month)
    {
        // Same 1-based indexing as GetSeasonShortText but with the longer names from seasonText2,
        // so month must be 1 to 4.
        return seasonText2[month - 1].GetText();
    }

    [PostI18nText]
    public static string FormatGameDateTimeYMD(GameDateTime gameDateTime)
    {
        // GameDateTime.Month therefore has to be 1 to 4 here. For example, year 2, month 3, day 15
        // gives "第2年 秋季 15日" with the default pattern.
        var season = TextTable.GetSeasonText(gameDateTime.Month);
        return string.Format(FrameworkNs.Framework.I18nMgr.GetText("GameTimeFormart", "第{0}年 {1} {2}日"), gameDateTime.Year.ToString(), season, gameDateTime.Day.ToString());
    }

    [PostI18nText]
    public static string GetMoneyText(int value)
    {
        // Three-section custom format: positive; negative; zero. 12500 gives "￥12,500", -2500
        // gives "-￥2,500" (the second section supplies the only minus sign), and 0 gives "￥0".
        return value.ToString("￥#,#;-￥#,#;￥0");
    }
    [PostI18nText]
    public static string GetShortMoneyText(int money, bool sign = false)
    {
        // Zero returns early, because the "#,#" sections would otherwise print nothing for it.
        if (money == 0)
        {
            return "￥0";
        }

        var moneyAbsoluteValue = Math.Abs(money);
        string returnString;
        // 超出上限
        if (moneyAbsoluteValue >= 10000000)
        {
            // Absolute values of 10,000,000 or more are capped at a fixed ">￥1000w" or "<-￥1000w"
            // label, with "+" in front when sign is set.
            returnString = (sign ? "+" : "") + (money > 0 ? ">" : "<-") + "￥1000w";
        }
        // 以千为单位处理
        else if (moneyAbsoluteValue >= 100000)
        {
            // Shown in thousands with one decimal. For 123456: 123456/100 = 1234.56, floor 1234,
            // /10 = 123.4, giving "￥123.4k". For -123456 the floor goes to -1235, so the result is
            // "-￥123.5k".
            returnString = $"{(sign ? "+" : "")}{(money > 0 ? "" : "-")}￥{Mathf.Abs(Mathf.FloorToInt(money / 100f)) / 10f:0.0}k";
        }
        // 默认处理
        else
        {
            // The " + " prefix is only in the first (positive) section, so with sign set 1500
            // gives " + ￥1,500" while -1500 still gives "-￥1,500".
            returnString = money.ToString((sign ? " + " : "")+"￥#,#;-￥#,#;￥0");
        }
        
        return returnString;
    }
    [PostI18nText]
    public static string GetShortCurrencyText(int money, bool sign = false)
    {
        // Same three bands and formats as GetShortMoneyText, without the ￥ symbol; zero gives "0".
        if (money == 0)
        {
            return "0";
        }
        
        var moneyAbsoluteValue = Math.Abs(money);
        string returnString;
        // 超出上限
        if (moneyAbsoluteValue >= 10000000)
        {
            returnString = (sign ? "+" : "") + (money > 0 ? ">" : "<-") + "1000w";
        }
        // 以千为单位处理
        else if (moneyAbsoluteValue >= 100000)
        {
            // Same thousands rounding as the money version: 250000 gives "250.0k".
            returnString = $"{(sign ? "+" : "")}{(money > 0 ? "" : "-")}{Mathf.Abs(Mathf.FloorToInt(money / 100f)) / 10f:0.0}k";
        }
        // 默认处理
        else
        {
            returnString = money.ToString((sign ? " + " : "")+"#,#;-#,#;0");
        }
        
        return returnString;
    }

    [PostI18nText]
    public static string GetTimeByRealSecond(float time)
    {
        // Divides by 720, clamps to at least 0.1, and prints at most one decimal: 1800 gives
        // "2.5", while 10 or any negative value gives "0.1", followed by a space and the localized
        // day word.
        return (Mathf.Max(time / 720f, 0.1f)).ToString("0.#") + " " + FrameworkNs.Framework.I18nMgr.GetText("天");
    }
    [PostI18nText]
    public static string GetTimeByRealFullTime(float time)
    {
        // Same as GetTimeByRealSecond with a divisor of 1440: 2160 gives "1.5"; results never go
        // below "0.1".
        return Mathf.Max(time / 1440f, 0.1f).ToString("0.#") + " " + FrameworkNs.Framework.I18nMgr.GetText("天");
    }

    #endregion
    #region Setting
    //设置页参数表
    private static II18nTextArray graphicPresetTypeNames;
    private static II18nTextArray shadowQualityTypeNames;
    private static II18nTextArray vegetationQualityTypeNames;
    private static II18nTextArray vsyncTypeNames;
    private static II18nTextArray frameRateLockTypeNames;
    private static II18nTextArray UIScaleTypeTypeNames;
    private static II18nTextArray fullScreenTypeNames;
    private static II18nTextArray gitfReminderLevelNames;
    //图形质量描述集合
    public static string[] GetGraphicPresetTypeNames()
    {
        // 维持引用
        if (graphicPresetTypeNames == null)
        {
            // Each settings list is created on the first call and reused afterwards. The lambda is
            // handed to TakeTextArray rather than an array, and entry order decides which index
            // maps to which label.
            graphicPresetTypeNames = FrameworkNs.Framework.I18nMgr.TakeTextArray(() =>
            {
                return new string[]{
                    FrameworkNs.Framework.I18nMgr.GetText("自定义"),
                    FrameworkNs.Framework.I18nMgr.GetText("非常低"),
                    FrameworkNs.Framework.I18nMgr.GetText("低"),
                    FrameworkNs.Framework.I18nMgr.GetText("中"),
                    FrameworkNs.Framework.I18nMgr.GetText("高"),
                    FrameworkNs.Framework.I18nMgr.GetText("非常高")
                };
            });
        }
        return graphicPresetTypeNames.RawArray;
    }
    //阴影质量描述集合
    public static string[] GetShadowQualityTypeNames()
    {
        // 维持引用
        if (shadowQualityTypeNames == null)
        {
            shadowQualityTypeNames = FrameworkNs.Framework.I18nMgr.TakeTextArray(() =>
            {
                return new string[]{
                    FrameworkNs.Framework.I18nMgr.GetText("关闭"),
                    FrameworkNs.Framework.I18nMgr.GetText("非常低"),
                    FrameworkNs.Framework.I18nMgr.GetText("低"),
                    FrameworkNs.Framework.I18nMgr.GetText("中"),
                    FrameworkNs.Framework.I18nMgr.GetText("高"),
                    FrameworkNs.Framework.I18nMgr.GetText("非常高")
                };
            });
        }
        return shadowQualityTypeNames.RawArray;
    }
    //植被质量描述集合
    public static string[] GetVegetationQualityTypeNames()
    {
        if (vegetationQualityTypeNames == null)
        {
            vegetationQualityTypeNames = FrameworkNs.Framework.I18nMgr.TakeTextArray(() =>
            {
                return new string[]{
                    FrameworkNs.Framework.I18nMgr.GetText("关闭"),
                    FrameworkNs.Framework.I18nMgr.GetText("非常低"),
                    FrameworkNs.Framework.I18nMgr.GetText("低"),
                    FrameworkNs.Framework.I18nMgr.GetText("中"),
                    FrameworkNs.Framework.I18nMgr.GetText("高"),
                    FrameworkNs.Framework.I18nMgr.GetText("非常高")
                };
            });
        }
        return vegetationQualityTypeNames.RawArray;
    }
    //垂直同步描述集合
    public static string[] GetVsyncTypeNames()
    {
        if (vsyncTypeNames == null)
        {
            vsyncTypeNames = FrameworkNs.Framework.I18nMgr.TakeTextArray(() =>
            {
                return new string[]{
                    FrameworkNs.Framework.I18nMgr.GetText("关闭"),
                    FrameworkNs.Framework.I18nMgr.GetText("开启"),
                    FrameworkNs.Framework.I18nMgr.GetText("半刷新率")
                };
            });
        }
        return vsyncTypeNames.RawArray;
    }
    //帧率锁集合
    public static string[] GetFrameRateLockTypeNames()
    {
        if (frameRateLockTypeNames == null)
        {
            frameRateLockTypeNames = FrameworkNs.Framework.I18nMgr.TakeTextArray(() =>
            {
                // Ten entries: the nine frame-rate labels are literal digits and are not
                // localized, and only the last one, "关闭", goes through I18nMgr.
                return new string[]{
                    "30",
                    "45",
                    "60",
                    "75",
                    "90",
                    "120",
                    "144",
                    "165",
                    "240",
                    FrameworkNs.Framework.I18nMgr.GetText("关闭"),
                };
            });
        }
        return frameRateLockTypeNames.RawArray;
    }
    //UI缩放集合
    public static string[] GetUIScaleTypeNames()
    {
        if (UIScaleTypeTypeNames == null)
        {
            // Three scale labels in ascending order, created once like the other settings lists.
            UIScaleTypeTypeNames = FrameworkNs.Framework.I18nMgr.TakeTextArray(() => new string[]{
                FrameworkNs.Framework.I18nMgr.GetText("小"),

                FrameworkNs.Framework.I18nMgr.GetText("中"),

                FrameworkNs.Framework.I18nMgr.GetText("大"),
            });
        }
        return UIScaleTypeTypeNames.RawArray;
    }
    //全屏选项
    public static string[] GetFullScreenTypeNames()
    {
        if (fullScreenTypeNames == null)
        {
            // Two entries, windowed then full screen, at indexes 0 and 1.
            fullScreenTypeNames = FrameworkNs.Framework.I18nMgr.TakeTextArray(() => new string[]{
                FrameworkNs.Framework.I18nMgr.GetText("窗口"),
                FrameworkNs.Framework.I18nMgr.GetText("全屏"),
            });
        }
        return fullScreenTypeNames.RawArray;
    }
    //网络提醒
    public static string[] GetGitfReminderLevelNames()
    {
        if (gitfReminderLevelNames == null)
        {
            // Five entries: "不显示" at index 0 and "无限制" at index 1, followed by three levels from
            // low to high.
            gitfReminderLevelNames = FrameworkNs.Framework.I18nMgr.TakeTextArray(() => new string[]{
                      FrameworkNs.Framework.I18nMgr.GetText("不显示"),
                      FrameworkNs.Framework.I18nMgr.GetText("无限制"),
                      FrameworkNs.Framework.I18nMgr.GetText("低"),
                      FrameworkNs.Framework.I18nMgr.GetText("中"),
                      FrameworkNs.Framework.I18nMgr.GetText("高"),
                });
        }
        return gitfReminderLevelNames.RawArray;
    }
    #endregion

    #region Feel
    //我真的只是把颜色表写上富文本格式便于简化逻辑。。。
    public const string infiniteSign = "<size=32>∞</size>";
    /// <summary>
    /// Bare infinity sign for tight layouts; infiniteSign above wraps the same character in a size
    /// tag.
    /// </summary>
    public const string infiniteSignSmall = "∞";

    /// <summary>
    /// 文本键，按 nameof 取用
    /// </summary>
    public const string 全部 = nameof(全部);
    /// <summary>
    /// Wraps the number in a colour tag, using the palette's good colour for zero and above and the
    /// bad colour for negatives. For example, -2 gives "&lt;color=#RRGGBBAA&gt;-2&lt;/color&gt;",
    /// with the bad colour's hex in place of RRGGBBAA.
    /// </summary>
    public static string GetTwoColorNumber(float modifyValue)
    {
        string round = null;
        // Zero counts as non-negative and is shown in the good colour.
        if (modifyValue >= 0)
        {
           string HexCode= ColorUtility.ToHtmlStringRGBA(ColorPlatteUtil.GlobalTable.KeyColor_good);
            round=  $"<color=#{HexCode}>{modifyValue}</color>";
        }
        else
        {
           string HexCode= ColorUtility.ToHtmlStringRGBA(ColorPlatteUtil.GlobalTable.KeyColor_bad);
            round = $"<color=#{HexCode}>{modifyValue}</color>";
        }
        return round;
    }


    #endregion

    #region GameData


    /// <summary>
    /// Labels for the four difficulty settings; an unlisted value gives an empty string.
    /// </summary>
    public static string GetGameDifficultyText(GameDifficultyType gameDifficultyType)
    {
        switch (gameDifficultyType)
        {
            case GameDifficultyType.Simple:
                return FrameworkNs.Framework.I18nMgr.GetText("简单");
            case GameDifficultyType.Normal:
                return FrameworkNs.Framework.I18nMgr.GetText("普通");
            case GameDifficultyType.Difficulty:
                return FrameworkNs.Framework.I18nMgr.GetText("困难");
            case GameDifficultyType.Custom:
                return FrameworkNs.Framework.I18nMgr.GetText("自定义");
        }
        return "";
    }

    public static string GetGameLoopSpeedText(GameLoopSpeed GameLoopSpeedtype)
    {
        // Three views of the same speed setting: this long label with the grade-up interval, a
        // short name in GetGameLoopSpeedTextShot, and a description in GetGameLoopSpeedTextDes.
        // Each returns an empty string for unlisted values.
        switch (GameLoopSpeedtype)
        {
            case GameLoopSpeed.fast:
                return FrameworkNs.Framework.I18nMgr.GetText("快速（一周一次年级提升）");
            case GameLoopSpeed.Normal:
                return FrameworkNs.Framework.I18nMgr.GetText("一般（两周一次年级提升）");
            case GameLoopSpeed.slow:
                return FrameworkNs.Framework.I18nMgr.GetText("漫长（四周一次年级提升）");
        }
        return "";
    }
    public static string GetGameLoopSpeedTextShot(GameLoopSpeed GameLoopSpeedtype)
    {
        switch (GameLoopSpeedtype)
        {
            case GameLoopSpeed.fast:
                return FrameworkNs.Framework.I18nMgr.GetText("快速");
            case GameLoopSpeed.Normal:
                return FrameworkNs.Framework.I18nMgr.GetText("一般");
            case GameLoopSpeed.slow:
                return FrameworkNs.Framework.I18nMgr.GetText("漫长");
        }
        return "";
    }
    public static string GetGameLoopSpeedTextDes(GameLoopSpeed GameLoopSpeedtype)
    {
        switch (GameLoopSpeedtype)
        {
            case GameLoopSpeed.fast:
                return FrameworkNs.Framework.I18nMgr.GetText("快速的时间节奏，适合希望使用较短的时间体验游戏的玩家。");
            case GameLoopSpeed.Normal:
                return FrameworkNs.Framework.I18nMgr.GetText("普通的时间节奏，适合希望可以体验到方方面面的玩家。");
            case GameLoopSpeed.slow:
                return FrameworkNs.Framework.I18nMgr.GetText("比较写实的时间节奏，适合希望慢节奏体验游戏的玩家。");
        }
        return "";
    }
    /// <summary>
    /// Low, normal and high disaster frequency labels; any other value yields an empty string.
    /// </summary>
    public static string GetGameDisasterFrequencyText(GameDisasterFrequencyType gameDisasterFrequency)
    {
        switch (gameDisasterFrequency)
        {
            case GameDisasterFrequencyType.Low:
                return FrameworkNs.Framework.I18nMgr.GetText("低");
            case GameDisasterFrequencyType.Normal:
                return FrameworkNs.Framework.I18nMgr.GetText("一般");
            case GameDisasterFrequencyType.Hight:
                return FrameworkNs.Framework.I18nMgr.GetText("高");
        }
        return "";
    }

    /// <summary>
    /// One label per emote; an emote not listed returns an empty string.
    /// </summary>
    public static string GetEmoteText(Emote emote)
    {
        switch (emote)
        {
            case Emote.Normal:
                return FrameworkNs.Framework.I18nMgr.GetText("无表情");
            case Emote.Happy:
                return FrameworkNs.Framework.I18nMgr.GetText("快乐表情");
            case Emote.Fun:
                return FrameworkNs.Framework.I18nMgr.GetText("开心表情");
            case Emote.Unhappy:
                return FrameworkNs.Framework.I18nMgr.GetText("不悦表情");
            case Emote.Sad:
                return FrameworkNs.Framework.I18nMgr.GetText("悲伤表情");
            case Emote.Angry:
                return FrameworkNs.Framework.I18nMgr.GetText("愤怒表情");
            case Emote.Surprised:
                return FrameworkNs.Framework.I18nMgr.GetText("震惊表情");
            case Emote.Fear:
                return FrameworkNs.Framework.I18nMgr.GetText("恐惧表情");
            case Emote.Amazing:
                return FrameworkNs.Framework.I18nMgr.GetText("惊喜表情");
            case Emote.Dizziness:
                return FrameworkNs.Framework.I18nMgr.GetText("眩晕表情");
            case Emote.Numb:
                return FrameworkNs.Framework.I18nMgr.GetText("麻木表情");
            case Emote.Love:
                return FrameworkNs.Framework.I18nMgr.GetText("喜爱表情");
            case Emote.shy:
                return FrameworkNs.Framework.I18nMgr.GetText("害羞表情");
            case Emote.die:
                return FrameworkNs.Framework.I18nMgr.GetText("挂了表情");
            case Emote.confused:
                return FrameworkNs.Framework.I18nMgr.GetText("迷惑表情");
        }
        return "";
    }

    /// <summary>
    /// 获取其它势力关系等级文本
    /// </summary>
    /// <param name="getRelationRank"></param>
    /// <returns></returns>
    [PostI18nText]
    public static string GetOtherForcesRelationRankText(OtherForcesRelationRank getRelationRank)
    {
        // Labels for the five relation ranks with other forces; unlisted ranks give an empty
        // string.
        switch (getRelationRank)
        {
            case OtherForcesRelationRank.breakOff:
                return FrameworkNs.Framework.I18nMgr.GetText("断交");
            case OtherForcesRelationRank.discontented:
                return FrameworkNs.Framework.I18nMgr.GetText("不满");
            case OtherForcesRelationRank.general:
                return FrameworkNs.Framework.I18nMgr.GetText("一般");
            case OtherForcesRelationRank.friendly:
                return FrameworkNs.Framework.I18nMgr.GetText("友善");
            case OtherForcesRelationRank.cooperativePartner:
                return FrameworkNs.Framework.I18nMgr.GetText("合作伙伴");
        }
        return "";
    }
    /// <summary>
    /// Fills the "人数" pattern (default "{0}人") with the count; NumberOfItem below does the same
    /// with "个数" and "{0}个".
    /// </summary>
    public static string NumberOfPeople(int Count)
    {
        return FrameworkNs.Framework.I18nMgr.GetFormartText("人数", "{0}人", Count);
    }
    public static string NumberOfItem(int Count)
    {
        return FrameworkNs.Framework.I18nMgr.GetFormartText("个数", "{0}个", Count);
    }

    /// <summary>
    /// 设置富文本颜色
    /// </summary>
    /// <param name="color"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public static string SetRichTextColor(Color color, string data)
    {
        // Uses the form "<color=#RRGGBBAA>".
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + data + "</color>";
    }
    #endregion

    /// <summary>
    /// Seven fixed weekday names, Monday at index 0 and Sunday at index 6.
    /// </summary>
    [I18nText]
    public readonly static I18nText[] weekDayText = new I18nText[] { new I18nText("周一", "周一"), new I18nText("周二", "周二"), new I18nText("周三", "周三"), new I18nText("周四", "周四"), new I18nText("周五", "周五"), new I18nText("周六", "周六"), new I18nText("周日", "周日") };
    /// <summary>
    /// Short season names indexed 0 to 3, read by GetSeasonShortText as month - 1.
    /// </summary>
    [I18nText]
    private readonly static I18nText[] seasonText = new I18nText[] { new I18nText("春", "春"), new I18nText("夏", "夏"), new I18nText("秋", "秋"), new I18nText("冬", "冬") };
    /// <summary>
    /// Long season names, read by GetSeasonText and so by FormatGameDateTimeYMD.
    /// </summary>
    [I18nText]
    private readonly static I18nText[] seasonText2 = new I18nText[] { new I18nText("春季", "春季"), new I18nText("夏季", "夏季"), new I18nText("秋季", "秋季"), new I18nText("冬季", "冬季") };

    /// <summary>
    /// Indexes numberOrderWords directly with rank, so rank must be between 0 and the length of the
    /// array filled in the asset, minus one.
    /// </summary>
    public static string GetRankText(int rank) => GlobalTable.numberOrderWords[rank].GetText();


    //I18n text
    [I18nText]
    public I18nText[] numberWords;
    [I18nText]
    public I18nText[] numberOrderWords;
    /// <summary>
    /// Static table with four ModifyType entries only. Any other type is absent, so its indexer
    /// throws and TryGetValue returns false.
    /// </summary>
    [I18nText]
    public static readonly Dictionary<ModifyValue.ModifyType, I18nText> ModifyValueTypeI18n = new Dictionary<ModifyValue.ModifyType, I18nText>()
    {
        {ModifyValue.ModifyType.EffectMoney, new I18nText("金钱", "金钱")},
        {ModifyValue.ModifyType.EffectReputation, new I18nText("声誉", "声誉")},
        {ModifyValue.ModifyType.ExamPreparation, new I18nText("考试准备", "考试准备")},
        {ModifyValue.ModifyType.Score, new I18nText("学园评分", "学园评分")},
    };




    #region ModAsset

    /// <summary>
    /// Filled by TakeTextDict on the first call to GetModAssetType(ModAssetType) and reused
    /// afterwards.
    /// </summary>
    private static II18nTextDict<ModAssetType> modAssetNameDict;

    /// <summary>
    /// Parses the type name case-insensitively, so "furniture" and "Furniture" both match; any
    /// string that does not parse gets the "未知" label.
    /// </summary>
    public static string GetModAssetType(string type)
    {
        if (Enum.TryParse<ModAssetType>(type, true, out var result))
        {
            return GetModAssetType(result);
        }

        return GetModAssetType(ModAssetType.Unknown);
    }
    /// <summary>
    /// Same parsing, but a string that does not parse is returned unchanged instead of being
    /// labelled unknown.
    /// </summary>
    public static string GetModAssetTypeOrDefault(string type)
    {
        if (Enum.TryParse<ModAssetType>(type, true, out var result))
        {
            return GetModAssetType(result);
        }

        return type;
    }
    
    public static string GetModAssetType(ModAssetType type)
    {
        // 维持引用
        if (modAssetNameDict == null)
        {
            modAssetNameDict = FrameworkNs.Framework.I18nMgr.TakeTextDict<ModAssetType>(() =>
            {
                return new Dictionary<ModAssetType, string>
                {
                    {ModAssetType.Unknown, FrameworkNs.Framework.I18nMgr.GetText("未知")},
                    {ModAssetType.Script, FrameworkNs.Framework.I18nMgr.GetText("脚本")},
                    {ModAssetType.Wall, FrameworkNs.Framework.I18nMgr.GetText("墙面")},
                    {ModAssetType.Ground, FrameworkNs.Framework.I18nMgr.GetText("地面")},
                    {ModAssetType.Furniture, FrameworkNs.Framework.I18nMgr.GetText("家具")},
                    {ModAssetType.BuildingStyle, FrameworkNs.Framework.I18nMgr.GetText("建筑样式")},
                    {ModAssetType.Organization, FrameworkNs.Framework.I18nMgr.GetText("组织")},
                    {ModAssetType.Club, FrameworkNs.Framework.I18nMgr.GetText("社团")},
                    {ModAssetType.GameItem, FrameworkNs.Framework.I18nMgr.GetText("游戏物品")},
                    {ModAssetType.CharacterPart, FrameworkNs.Framework.I18nMgr.GetText("角色部件")},
                    {ModAssetType.CharacterPartGroup, FrameworkNs.Framework.I18nMgr.GetText("角色套装")},
                    {ModAssetType.CharacterStature, FrameworkNs.Framework.I18nMgr.GetText("角色体格配置")},
                    {ModAssetType.Character, FrameworkNs.Framework.I18nMgr.GetText("角色")},
                    {ModAssetType.CharacterBehaviour, FrameworkNs.Framework.I18nMgr.GetText("角色行为")},
                    {ModAssetType.Mission, FrameworkNs.Framework.I18nMgr.GetText("任务")},
                    {ModAssetType.MusicScore, FrameworkNs.Framework.I18nMgr.GetText("音乐")},
                    {ModAssetType.DynamicIcon, FrameworkNs.Framework.I18nMgr.GetText("图标")},
                };
            });
        }

        // Uses the dictionary's indexer; only the seventeen types listed above have an entry.
        return modAssetNameDict[type];
    }
    #endregion

    /// <summary>
    /// 判断公式
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static string ComparisionDicText(Comparision type)
    {
        // Operator symbols padded with spaces so that condition text can be joined directly, e.g.
        // "Score" + " ≥ " + "60"; unlisted comparisons give an empty string.
        switch (type)
        {
            case Comparision.Equal:
                return " = ";
            case Comparision.NotEqual:
                return " ≠ ";
            case Comparision.Greater:
                return " > ";
            case Comparision.GreaterOrEqual:
                return " ≥ ";
            case Comparision.Less:
                return " < ";
            case Comparision.LessOrEqual:
                return " ≤ ";
        }
        return "";
    }


    /// <summary>
    /// Hard-coded switch over the five family levels, separate from the asset-driven
    /// familyCircumstancesTypeText; an unlisted value returns null.
    /// </summary>
    public static string GetFamilyText(FamilyCircumstancesType familyCircumstancesType)
    {
        switch (familyCircumstancesType)
        {
            case FamilyCircumstancesType.SuperPoor:
                return FrameworkNs.Framework.I18nMgr.GetText("超级贫穷");
            case FamilyCircumstancesType.Poor:
                return FrameworkNs.Framework.I18nMgr.GetText("贫穷");
            case FamilyCircumstancesType.Normal:
                return FrameworkNs.Framework.I18nMgr.GetText("普通");
            case FamilyCircumstancesType.Rich:
                return FrameworkNs.Framework.I18nMgr.GetText("富有");
            case FamilyCircumstancesType.SuperRich:
                return FrameworkNs.Framework.I18nMgr.GetText("超级富有");
  
        }

        return null;
    }


}
