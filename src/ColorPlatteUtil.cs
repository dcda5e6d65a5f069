/*
 * Holds the game's UI color palette as one ScriptableObject asset and turns game values into
 * colors from it. Static lookups go through GlobalTable, which loads the asset from Resources on
 * first use and caches it in a static field, so the asset must exist at that resource path before
 * any static method is called. Enum lookups either switch to a named field or use the enum's
 * integer value as an index into a list or array, so those collections must be filled in enum
 * order. Numeric lookups bucket a level, ratio or signed amount into a fixed set of colors.
 */
using System;
using System.Collections.Generic;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.SchoolNs;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// This menu entry creates new palette assets, but the one read at runtime must be saved as
/// DataTable/ColorPlatteUtil inside a Resources folder.
/// </summary>
[CreateAssetMenu(fileName = "new ColorPlatteUtil", menuName = "DataTable/System/ColorPlatteUtil")]
public class ColorPlatteUtil : SerializedScriptableObject
{
	public Color ModUIBlockColor;

	public Texture2D colorPlatte;

	/// <summary>
	/// Five-step text scale read by GetLevelKeyColor and GetKeyColorText; the KeyColorImage_ set
	/// below is its image counterpart, read by GetLevelKeyColorImage and GetDisciplineColor.
	/// </summary>
	public Color KeyColor_awesome;

	public Color KeyColor_good;

	public Color KeyColor_normal;

	public Color KeyColor_notgood;

	public Color KeyColor_bad;

	public Color KeyColorImage_awesome;

	public Color KeyColorImage_good;

	public Color KeyColorImage_normal;

	public Color KeyColorImage_notgood;

	public Color KeyColorImage_bad;

	/// <summary>
	/// Also reused by GetColorByBasePropertyType, so changing a category color recolors the
	/// matching base property too.
	/// </summary>
	public Color CategoryColor_science;

	public Color CategoryColor_culture;

	public Color CategoryColor_arts;

	public Color CategoryColor_sports;

	public Color CategoryColor_other;

	public Color CourseColor_comprehensive;

	public Color CourseColor_matin;

	public Color CourseColor_Activities;

	public Color GenderColor_male;

	public Color GenderColor_female;

	public Color GenderColor_othergender;

	public Color Grade1;

	public Color Grade2;

	public Color Grade3;

	public Color ConstructionPoint;

	public Color Disable;

	public Color ButtonBG;

	public Color ModuleBG;

	public Color FacilityTitleBG;

	public Color FacilityTitleWarningBG;

	public Color ManagementDifficulty;

	public Color ManagementAbility;

	public Color ManagementCrash;

	public Color ItemTypeColor_other;

	public Color ItemTypeColor_value;

	public Color ItemTypeColor_contraband;

	public Color ItemTypeColor_exhibition;

	public Color ItemTypeColor_goods;

	public Color ItemTypeColor_managementModule;

	public Color BlockTypeColor_organization;

	public Color BlockTypeColor_buildingStyle;

	public Color BlockTypeColor_furniture;

	public Color BlockTypeColor_course;

	public Color BlockTypeTextColor_organization;

	public Color BlockTypeTextColor_buildingStyle;

	public Color BlockTypeTextColor_furniture;

	public Color BlockTypeTextColor_course;

	public Color ButtonStatusColor_Highlighted;

	public Color ButtonStatusColor_Pressed;

	public Color ButtonStatusColor_Selected;

	public Color ButtonStatusColor_Disabled;

	/// <summary>
	/// Read by GetLevelBlockBGColor, where the common color takes the middle step that the key
	/// scales give to normal.
	/// </summary>
	public Color BlockBGColor_awesomeColor;

	public Color BlockBGColor_goodColor;

	public Color BlockBGColor_badColor;

	public Color BlockBGColor_commonColor;

	public Color BlockBGColor_notgoodColor;

	/// <summary>
	/// Each add, reduce and nochange trio is picked by the sign of an amount in the matching
	/// GetColorBy...Count method.
	/// </summary>
	public Color MoneyCountColor_addColor;

	public Color MoneyCountColor_reduceColor;

	public Color MoneyCountColor_nochangeColor;

	public Color AbilityCountColor_addColor;

	public Color AbilityCountColor_reduceColor;

	public Color AbilityCountColor_nochangeColor;

	public Color PhysicalPropertyCountColor_addColor;

	public Color PhysicalPropertyCountColor_reduceColor;

	public Color PhysicalPropertyCountColor_nochangeColor;

	/// <summary>
	/// GetCertificateTypeColor returns one of these per named CertificateType; a certificate type
	/// it does not list shows as gray.
	/// </summary>
	public Color CertificateColor_cultureHigh;

	public Color CertificateColor_cultureMiddle;

	public Color CertificateColor_scienceHigh;

	public Color CertificateColor_scienceMiddle;

	public Color CertificateColor_artsHigh;

	public Color CertificateColor_artsMiddle;

	public Color CertificateColor_sportsHigh;

	public Color CertificateColor_sportsMiddle;

	public Color CertificateColor_managementHigh;

	public Color CertificateColor_other;

	public Color CertificateColor_managementMiddle;

	public Color CertificateColor_service;

	public Color CertificateColor_research;

	public Color CertificateColor_president;

	public Color CertificateColor_managementLow;

	public Color CertificateColor_cultureLow;

	public Color CertificateColor_scienceLow;

	public Color CertificateColor_artsLow;

	public Color CertificateColor_sportsLow;

	[SerializeField]
	[HideInInspector]
	[Obsolete]
	private Color RelationshipColor_enemey;

	[SerializeField]
	[HideInInspector]
	[Obsolete]
	private Color RelationshipColor_hate;

	[SerializeField]
	[HideInInspector]
	[Obsolete]
	private Color RelationshipColor_normal;

	[SerializeField]
	[HideInInspector]
	[Obsolete]
	private Color RelationshipColor_friend;

	[SerializeField]
	[HideInInspector]
	[Obsolete]
	private Color RelationshipColor_crony;

	[SerializeField]
	[HideInInspector]
	[Obsolete]
	private Color RelationshipColor_hiddenLove;

	[SerializeField]
	[HideInInspector]
	[Obsolete]
	private Color RelationshipColor_lover;

	/// <summary>
	/// Read by GetDepartmentTypeColor; organization types it does not list get gray.
	/// </summary>
	public Color DepartmentColor_GeneralAffairsDepartment;

	public Color DepartmentColor_AcademicAffairsDepartment;

	public Color DepartmentColor_LifeDepartment;

	public Color DepartmentColor_ResearchDepartment;

	public Color DepartmentColor_ConstructionDepartment;

	public Color DepartmentColor_StudentUnion;

	public Color DepartmentColor_investmentCommittee;

	public Color DepartmentColor_RearServiceDepartment;

	public Color DepartmentColor_PresidentsOffice;

	public Color DepartmentColor_Wonder;

	public Color DialogueColor_characterColor;

	public Color DialogueColor_facilityColor;

	public Color DialogueColor_furnitureColor;

	public Color DialogueColor_otherSchoolColor;

	public Color DialogueColor_dispatchPointColor;

	public Color DialogueColor_playerColor;

	public Color DialogueColor_LCCColor;

	public Color DialogueColor_moneyColor;

	public Material badMat;

	public Material goodMat;

	public Material awesomeMat;

	public Material badMatBig;

	public Material goodMatBig;

	public Material awesomeMatBig;

	/// <summary>
	/// Dictionaries are stored through the Odin serialized base class, since Unity's own serializer
	/// does not store them.
	/// </summary>
	public Dictionary<ProjectSchoolNs.SchoolTimeInterval, Color> SchoolTimeIntervalColorDic;

	public Dictionary<Zennerix.ScheduleSystem.ScheduleType, Color> ScheduleBlockColorDic;

	/// <summary>
	/// Indexed by the integer value of CategoryType, as is subjectColorsInLightBG, so entry order
	/// must follow the enum.
	/// </summary>
	public List<Color> SubjectColor;

	public List<Color> subjectColorsInLightBG;

	/// <summary>
	/// Indexed by the integer value of CurrencyType.
	/// </summary>
	public List<Color> currencyColors;

	/// <summary>
	/// Needs at least five entries, because GetSliderColor picks an index from 0 to 4.
	/// </summary>
	public List<Color> SliderColor;

	/// <summary>
	/// Indexed by the integer value of LevelRank with no clamp, as are MainColor and
	/// MainColorAllBad.
	/// </summary>
	public Color[] LevelRankColor;

	public Color[] TeachingStrategiesColor;

	/// <summary>
	/// Besides rank lookups, the float overload of GetSatisfactionRankColor buckets a score into
	/// this array, clamped to its last entry.
	/// </summary>
	public Color[] MainColor;

	public Color[] MainColorAllBad;

	/// <summary>
	/// This array and the two below are read with a 1-based level clamped into range.
	/// </summary>
	public Color[] FurnitureLevelColor;

	public Color[] TeacherLevelColor;

	/// <summary>
	/// Needs six entries: five for the named family circumstances and a sixth for any other value.
	/// </summary>
	public Color[] FamilyCircumstancesColor;

	public Color[] SchoolLevelBgColor;

	/// <summary>
	/// Needs at least five entries, because GetSalaryColor picks an index from 0 to 4.
	/// </summary>
	public List<Color> SalaryColor;

	/// <summary>
	/// Cached palette asset shared by every static lookup; it is filled lazily by GlobalTable.
	/// </summary>
	private static ColorPlatteUtil globalTable;

	public static ColorPlatteUtil GlobalTable
	{
		get
		{
			// Unity's overloaded bool check also treats a destroyed asset as missing, so it is
			// loaded again instead of being used. If loading finds nothing, null is cached, the
			// next access tries again, and callers fail on member access.
			if (!globalTable)
			{
				// The cast throws if the object found at this path is not a ColorPlatteUtil.
				globalTable = (ColorPlatteUtil)Resources.Load("DataTable/ColorPlatteUtil");
			}
			return globalTable;
		}
	}

	/// <summary>
	/// Maps a level from 1 to maxLevel onto the five key colors. Level 1 or below gives bad, and a
	/// level at or above maxLevel gives awesome, tested in that order, so level 1 with maxLevel 1
	/// gives bad. Levels between them are spread only when maxLevel is 3, 4 or 5: with 5, levels 2,
	/// 3 and 4 give notgood, normal and good; with 4, levels 2 and 3 give notgood and good; with 3,
	/// level 2 gives normal.
	/// </summary>
	public static Color GetLevelKeyColor(int level, int maxLevel)
	{
		if (level <= 1)
		{
			return GlobalTable.KeyColor_bad;
		}
		if (level >= maxLevel)
		{
			return GlobalTable.KeyColor_awesome;
		}
		Color result;
		switch (maxLevel)
		{
		// Any other maxLevel has no middle steps, so for example level 3 of 6 gives bad.
		default:
			return GlobalTable.KeyColor_bad;
		case 3:
			if (level == 2)
			{
				return GlobalTable.KeyColor_normal;
			}
			return GlobalTable.KeyColor_awesome;
		case 4:
			switch (level)
			{
			case 3:
				result = GlobalTable.KeyColor_good;
				break;
			default:
				result = GlobalTable.KeyColor_awesome;
				break;
			case 2:
				result = GlobalTable.KeyColor_notgood;
				break;
			}
			return result;
		case 5:
			switch (level)
			{
			case 3:
				result = GlobalTable.KeyColor_normal;
				break;
			case 4:
				result = GlobalTable.KeyColor_good;
				break;
			default:
				result = GlobalTable.KeyColor_awesome;
				break;
			case 2:
				result = GlobalTable.KeyColor_notgood;
				break;
			}
			return result;
		}
	}

	/// <summary>
	/// Uses the same thresholds as GetLevelKeyColor but draws from the KeyColorImage_ set.
	/// </summary>
	public static Color GetLevelKeyColorImage(int level, int maxLevel)
	{
		if (level <= 1)
		{
			return GlobalTable.KeyColorImage_bad;
		}
		if (level >= maxLevel)
		{
			return GlobalTable.KeyColorImage_awesome;
		}
		Color result;
		switch (maxLevel)
		{
		default:
			return GlobalTable.KeyColorImage_bad;
		case 3:
			if (level == 2)
			{
				return GlobalTable.KeyColorImage_normal;
			}
			return GlobalTable.KeyColorImage_awesome;
		case 4:
			switch (level)
			{
			case 3:
				result = GlobalTable.KeyColorImage_good;
				break;
			default:
				result = GlobalTable.KeyColorImage_awesome;
				break;
			case 2:
				result = GlobalTable.KeyColorImage_notgood;
				break;
			}
			return result;
		case 5:
			switch (level)
			{
			case 3:
				result = GlobalTable.KeyColorImage_normal;
				break;
			case 4:
				result = GlobalTable.KeyColorImage_good;
				break;
			default:
				result = GlobalTable.KeyColorImage_awesome;
				break;
			case 2:
				result = GlobalTable.KeyColorImage_notgood;
				break;
			}
			return result;
		}
	}

	/// <summary>
	/// Uses the same thresholds as GetLevelKeyColor with the block background colors, where common
	/// stands in for normal.
	/// </summary>
	public static Color GetLevelBlockBGColor(int level, int maxLevel)
	{
		if (level <= 1)
		{
			return GlobalTable.BlockBGColor_badColor;
		}
		if (level >= maxLevel)
		{
			return GlobalTable.BlockBGColor_awesomeColor;
		}
		Color result;
		switch (maxLevel)
		{
		default:
			return GlobalTable.BlockBGColor_badColor;
		case 3:
			if (level == 2)
			{
				return GlobalTable.BlockBGColor_commonColor;
			}
			return GlobalTable.BlockBGColor_awesomeColor;
		case 4:
			switch (level)
			{
			case 3:
				result = GlobalTable.BlockBGColor_goodColor;
				break;
			default:
				result = GlobalTable.BlockBGColor_awesomeColor;
				break;
			case 2:
				result = GlobalTable.BlockBGColor_notgoodColor;
				break;
			}
			return result;
		case 5:
			switch (level)
			{
			case 3:
				result = GlobalTable.BlockBGColor_commonColor;
				break;
			case 4:
				result = GlobalTable.BlockBGColor_goodColor;
				break;
			default:
				result = GlobalTable.BlockBGColor_awesomeColor;
				break;
			case 2:
				result = GlobalTable.BlockBGColor_notgoodColor;
				break;
			}
			return result;
		}
	}

	/// <summary>
	/// Category types not listed get gray.
	/// </summary>
	public static Color GetColorByCatgory(CategoryType type)
	{
		switch (type)
		{
		default:
			return Color.gray;
		case CategoryType.culture:
			return GlobalTable.CategoryColor_culture;
		case CategoryType.science:
			return GlobalTable.CategoryColor_science;
		case CategoryType.arts:
			return GlobalTable.CategoryColor_arts;
		case CategoryType.sports:
			return GlobalTable.CategoryColor_sports;
		case CategoryType.other:
			return GlobalTable.CategoryColor_other;
		}
	}

	/// <summary>
	/// Maps the same way as GetColorByGender, except that an unmatched value gets white instead of
	/// gray.
	/// </summary>
	public static Color GetSexColor(Sex sex)
	{
		switch (sex)
		{
		default:
			return Color.white;
		case Sex.male:
			return GlobalTable.GenderColor_male;
		case Sex.female:
			return GlobalTable.GenderColor_female;
		case Sex.other:
			return GlobalTable.GenderColor_othergender;
		}
	}

	/// <summary>
	/// Maps each base property onto a category color; any property not listed shares the other
	/// color.
	/// </summary>
	public static Color GetColorByBasePropertyType(BasePropertyType type)
	{
		return type switch
		{
			BasePropertyType.Intelligence => GlobalTable.CategoryColor_science, 
			BasePropertyType.Memory => GlobalTable.CategoryColor_culture, 
			BasePropertyType.Corporeity => GlobalTable.CategoryColor_sports, 
			BasePropertyType.Perceptivity => GlobalTable.CategoryColor_arts, 
			_ => GlobalTable.CategoryColor_other, 
		};
	}

	/// <summary>
	/// Throws KeyNotFoundException when the interval has no entry in the dictionary.
	/// </summary>
	public static Color GetTimeIntervalColor(ProjectSchoolNs.SchoolTimeInterval schoolTimeInterval)
	{
		return GlobalTable.SchoolTimeIntervalColorDic[schoolTimeInterval];
	}

	/// <summary>
	/// Throws KeyNotFoundException when the schedule type has no entry in the dictionary.
	/// </summary>
	public static Color GetScheduleBlockColor(Zennerix.ScheduleSystem.ScheduleType ScheduleBlockColor)
	{
		return GlobalTable.ScheduleBlockColorDic[ScheduleBlockColor];
	}

	public static Color GetColorByCourse(CourseType type)
	{
		return type switch
		{
			CourseType.Comprehensive => GlobalTable.CourseColor_comprehensive, 
			CourseType.Matin => GlobalTable.CourseColor_matin, 
			CourseType.Activities => GlobalTable.CourseColor_Activities, 
			_ => Color.gray, 
		};
	}

	public static Color GetColorByGender(Sex type)
	{
		return type switch
		{
			Sex.male => GlobalTable.GenderColor_male, 
			Sex.female => GlobalTable.GenderColor_female, 
			Sex.other => GlobalTable.GenderColor_othergender, 
			_ => Color.gray, 
		};
	}

	/// <summary>
	/// A rank whose integer value is past the end of the array throws.
	/// </summary>
	public static Color GetLevelRankColor(LevelRank rank)
	{
		return GlobalTable.LevelRankColor[(int)rank];
	}

	/// <summary>
	/// Shifts the score by 100 and splits it into bands 40 wide. For example, -100 gives index 0, 0
	/// gives floor(100 / 40) = 2, and 100 gives 5, which is then clamped to the last index of
	/// MainColor.
	/// </summary>
	public static Color GetSatisfactionRankColor(float value)
	{
		int rankIndex = Mathf.FloorToInt((value + 100f) / 40f);
		return GlobalTable.MainColor[Mathf.Clamp(rankIndex, 0, GlobalTable.MainColor.Length - 1)];
	}

	/// <summary>
	/// Reads the same array as GetMainColor, indexed directly by rank.
	/// </summary>
	public static Color GetSatisfactionRankColor(LevelRank levelRank)
	{
		return GlobalTable.MainColor[(int)levelRank];
	}

	public static Color GetMainColor(LevelRank rank)
	{
		return GlobalTable.MainColor[(int)rank];
	}

	/// <summary>
	/// Parallel to GetMainColor over MainColorAllBad, so both arrays need an entry for every rank
	/// that is used.
	/// </summary>
	public static Color GetMainColorAllBad(LevelRank rank)
	{
		return GlobalTable.MainColorAllBad[(int)rank];
	}

	/// <summary>
	/// A list shorter than the enum throws ArgumentOutOfRangeException for the missing types.
	/// </summary>
	public static Color GetCategoryTypeColor(CategoryType type)
	{
		return GlobalTable.SubjectColor[(int)type];
	}

	public static Color GetCategoryTypeColorInLightBG(CategoryType type)
	{
		return GlobalTable.subjectColorsInLightBG[(int)type];
	}

	/// <summary>
	/// A list shorter than the enum throws ArgumentOutOfRangeException for the missing currencies.
	/// </summary>
	public static Color GetCurrencyTypeColor(CurrencyType type)
	{
		return GlobalTable.currencyColors[(int)type];
	}

	/// <summary>
	/// Normalises the value to 0..1 and picks one of five bands 0.2 wide. For example, 50 between 0
	/// and 100 gives 0.5 and index 2. Values below min go to index 0, and values above max go to
	/// index 4. If max equals min, the ratio is infinite or NaN; NaN fails every test and lands on
	/// index 4.
	/// </summary>
	public static Color GetSliderColor(float value, float minValue, float maxValue)
	{
		float ratio = (value - minValue) / (maxValue - minValue);
		if (ratio < 0.2f)
		{
			return GlobalTable.SliderColor[0];
		}
		if (ratio < 0.4f)
		{
			return GlobalTable.SliderColor[1];
		}
		if (ratio < 0.6f)
		{
			return GlobalTable.SliderColor[2];
		}
		if (ratio < 0.8f)
		{
			return GlobalTable.SliderColor[3];
		}
		return GlobalTable.SliderColor[4];
	}

	/// <summary>
	/// Applies the same five 0.2-wide bands as GetSliderColor but to the raw value with no
	/// normalising. For example, 0.35 gives index 1, negatives give 0, and 0.8 or more gives 4.
	/// </summary>
	public static Color GetSalaryColor(float value)
	{
		if (value < 0.2f)
		{
			return GlobalTable.SalaryColor[0];
		}
		if (value < 0.4f)
		{
			return GlobalTable.SalaryColor[1];
		}
		if (value < 0.6f)
		{
			return GlobalTable.SalaryColor[2];
		}
		if (value < 0.8f)
		{
			return GlobalTable.SalaryColor[3];
		}
		return GlobalTable.SalaryColor[4];
	}

	/// <summary>
	/// An instance method that reads this object's own fields instead of GlobalTable, using a
	/// 0-based scale: 0 or below gives bad, then 1 notgood, 2 normal, 3 good, and 4 or more
	/// awesome.
	/// </summary>
	public Color GetKeyColorText(int level)
	{
		Color result;
		if (level <= 0)
		{
			result = KeyColor_bad;
		}
		else
		{
			switch (level)
			{
			case 1:
				result = KeyColor_notgood;
				break;
			case 2:
				result = KeyColor_normal;
				break;
			case 3:
				result = KeyColor_good;
				break;
			default:
				result = KeyColor_awesome;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Every value not listed, including unnamed enum values, reads index 5.
	/// </summary>
	internal static Color GetFamilyCircumstancesColor(FamilyCircumstancesType familyCircumstancesType)
	{
		return familyCircumstancesType switch
		{
			FamilyCircumstancesType.SuperPoor => GlobalTable.FamilyCircumstancesColor[0], 
			FamilyCircumstancesType.Poor => GlobalTable.FamilyCircumstancesColor[1], 
			FamilyCircumstancesType.Normal => GlobalTable.FamilyCircumstancesColor[2], 
			FamilyCircumstancesType.Rich => GlobalTable.FamilyCircumstancesColor[3], 
			FamilyCircumstancesType.SuperRich => GlobalTable.FamilyCircumstancesColor[4], 
			_ => GlobalTable.FamilyCircumstancesColor[5], 
		};
	}

	/// <summary>
	/// Each switch arm maps a CertificateType to its same-named field; any value not listed gets
	/// gray.
	/// </summary>
	public static Color GetCertificateTypeColor(CertificateType certificateType)
	{
		return certificateType switch
		{
			CertificateType.cultureHigh => GlobalTable.CertificateColor_cultureHigh, 
			CertificateType.cultureMiddle => GlobalTable.CertificateColor_cultureMiddle, 
			CertificateType.scienceHigh => GlobalTable.CertificateColor_scienceHigh, 
			CertificateType.scienceMiddle => GlobalTable.CertificateColor_scienceMiddle, 
			CertificateType.artsHigh => GlobalTable.CertificateColor_artsHigh, 
			CertificateType.artsMiddle => GlobalTable.CertificateColor_artsMiddle, 
			CertificateType.sportsHigh => GlobalTable.CertificateColor_sportsHigh, 
			CertificateType.sportsMiddle => GlobalTable.CertificateColor_sportsMiddle, 
			CertificateType.managementHigh => GlobalTable.CertificateColor_managementHigh, 
			CertificateType.other => GlobalTable.CertificateColor_other, 
			CertificateType.managementMiddle => GlobalTable.CertificateColor_managementMiddle, 
			CertificateType.service => GlobalTable.CertificateColor_service, 
			CertificateType.research => GlobalTable.CertificateColor_research, 
			CertificateType.president => GlobalTable.CertificateColor_president, 
			CertificateType.managementLow => GlobalTable.CertificateColor_managementLow, 
			CertificateType.cultureLow => GlobalTable.CertificateColor_cultureLow, 
			CertificateType.scienceLow => GlobalTable.CertificateColor_scienceLow, 
			CertificateType.artsLow => GlobalTable.CertificateColor_artsLow, 
			CertificateType.sportsLow => GlobalTable.CertificateColor_sportsLow, 
			_ => Color.gray, 
		};
	}

	/// <summary>
	/// Organization types not listed get gray.
	/// </summary>
	public static Color GetDepartmentTypeColor(OrganizationType organizationType)
	{
		return organizationType switch
		{
			OrganizationType.总务部GeneralAffairsDepartment => GlobalTable.DepartmentColor_GeneralAffairsDepartment, 
			OrganizationType.教务部AcademicAffairsDepartment => GlobalTable.DepartmentColor_AcademicAffairsDepartment, 
			OrganizationType.生活部LifeDepartment => GlobalTable.DepartmentColor_LifeDepartment, 
			OrganizationType.研究部ResearchDepartment => GlobalTable.DepartmentColor_ResearchDepartment, 
			OrganizationType.建设部ConstructionDepartment => GlobalTable.DepartmentColor_ConstructionDepartment, 
			OrganizationType.学生会StudentUnion => GlobalTable.DepartmentColor_StudentUnion, 
			OrganizationType.投资委员会investmentCommittee => GlobalTable.DepartmentColor_investmentCommittee, 
			OrganizationType.服务部RearServiceDepartment => GlobalTable.DepartmentColor_RearServiceDepartment, 
			OrganizationType.校长室PresidentsOffice => GlobalTable.DepartmentColor_PresidentsOffice, 
			OrganizationType.Wonder => GlobalTable.DepartmentColor_PresidentsOffice, 
			_ => Color.gray, 
		};
	}

	/// <summary>
	/// Only grades 1 to 3 have colors; every other number gets gray.
	/// </summary>
	public static Color GetGradeColor(int grade)
	{
		return grade switch
		{
			1 => GlobalTable.Grade1, 
			2 => GlobalTable.Grade2, 
			3 => GlobalTable.Grade3, 
			_ => Color.gray, 
		};
	}

	/// <summary>
	/// Turns a 1-based level into an index and clamps it. For example, level 1 gives index 0, level
	/// 0 or below also gives 0, and a level past the end gives the last entry. With an empty array
	/// no index is valid and the lookup throws.
	/// </summary>
	internal static Color GetFurnitureLevelColor(int level)
	{
		return GlobalTable.FurnitureLevelColor[Mathf.Clamp(level - 1, 0, GlobalTable.FurnitureLevelColor.Length - 1)];
	}

	/// <summary>
	/// Uses the same 1-based clamp as GetFurnitureLevelColor over TeacherLevelColor.
	/// </summary>
	internal static Color GetTeacherLevelColor(int level)
	{
		return GlobalTable.TeacherLevelColor[Mathf.Clamp(level - 1, 0, GlobalTable.TeacherLevelColor.Length - 1)];
	}

	/// <summary>
	/// Uses the same 1-based clamp as GetFurnitureLevelColor over SchoolLevelBgColor.
	/// </summary>
	internal static Color GetSchoolLevelBgColor(int level)
	{
		return GlobalTable.SchoolLevelBgColor[Mathf.Clamp(level - 1, 0, GlobalTable.SchoolLevelBgColor.Length - 1)];
	}

	/// <summary>
	/// Chooses by sign: negative gives reduce and exactly zero gives nochange. Everything else
	/// gives add, including NaN, which fails both tests.
	/// </summary>
	internal static Color GetColorByMoneyCount(float money)
	{
		if (money < 0f)
		{
			return GlobalTable.MoneyCountColor_reduceColor;
		}
		if (money == 0f)
		{
			return GlobalTable.MoneyCountColor_nochangeColor;
		}
		return GlobalTable.MoneyCountColor_addColor;
	}

	/// <summary>
	/// Uses the same sign rule as GetColorByMoneyCount with the ability colors.
	/// </summary>
	internal static Color GetColorByAbilityCount(float count)
	{
		if (count < 0f)
		{
			return GlobalTable.AbilityCountColor_reduceColor;
		}
		if (count == 0f)
		{
			return GlobalTable.AbilityCountColor_nochangeColor;
		}
		return GlobalTable.AbilityCountColor_addColor;
	}

	/// <summary>
	/// Uses the same sign rule as GetColorByMoneyCount with the physical property colors.
	/// </summary>
	internal static Color GetColorByPhysicalPropertyCount(float count)
	{
		if (count < 0f)
		{
			return GlobalTable.PhysicalPropertyCountColor_reduceColor;
		}
		if (count == 0f)
		{
			return GlobalTable.PhysicalPropertyCountColor_nochangeColor;
		}
		return GlobalTable.PhysicalPropertyCountColor_addColor;
	}

	/// <summary>
	/// Maps the five discipline stages onto the KeyColorImage_ scale from bad to awesome. Any other
	/// value gets default(Color), which is fully transparent black.
	/// </summary>
	public static Color GetDisciplineColor(DisciplineStageEnum discipline)
	{
		Color result;
		switch (discipline)
		{
		default:
			result = default(Color);
			break;
		case DisciplineStageEnum.VeryBad:
			result = GlobalTable.KeyColorImage_bad;
			break;
		case DisciplineStageEnum.Bad:
			result = GlobalTable.KeyColorImage_notgood;
			break;
		case DisciplineStageEnum.Normal:
			result = GlobalTable.KeyColorImage_normal;
			break;
		case DisciplineStageEnum.Good:
			result = GlobalTable.KeyColorImage_good;
			break;
		case DisciplineStageEnum.VeryGood:
			result = GlobalTable.KeyColorImage_awesome;
			break;
		}
		return result;
	}
}
