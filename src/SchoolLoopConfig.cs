/*
 * Configuration asset for the school progression loop: a per-level table of thresholds and
 * payouts, per-level unlock lists, satisfaction tiers, character property curves and recruit
 * curves. CalLvData maps a total score onto the level table, and GetSatisfactionConfig picks a
 * tier by value. GenCondition selects a recruit condition from curves evaluated at the fractional
 * part of a smooth level.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map.Object;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using CydaLin;
using CharacterCustomPropertyType = ProjectSchoolNs.CharacterNs.CharacterCustomPropertyType;

[CreateAssetMenu(menuName = "DataTable/GamePlay/SchoolLoopConfig")]
public class SchoolLoopConfig : SerializedScriptableObject,IConfig
{
	[Serializable]
	public struct lvObjective
	{
		public I18nText titleI18n;
        
		[SpriteAsset(30f, 30f)]
		public string icon;
		
		[SpriteAsset(30f, 30f)]
		public string bigIcon;

		/// <summary>
		/// CalLvData uses this as the exclusive upper score bound of this row's level.
		/// </summary>
		public int NextLevelExp;
		
		public float examCompletion;
		
		public int tuitionPerStudent;
		
		public int ExpPerStudentPerDay;
		
		public int baseFund;
		
		public int influenceAddPerLevel;

		public int brokeMoney;


		/// <summary>
		/// 使用该方法，而不是直接取值
		/// </summary>
		public int GetBaseFund()
		{
			// The cast truncates: baseFund 333 with LvFundFactor 1.5 gives 499.5, which becomes
			// 499. The call goes through the GameModeModule instance, so that instance and its
			// start parameters must exist.
			return (int) (baseFund * Module<GameModeModule>.Instance.GameStartParameter.Preset.LvFundFactor );
		}
		
		[ProjectSchoolNs.PostI18nText]
		public string GetTitle()
		{
			return this.titleI18n.GetText();
		}
	}
	public class LvUnlockElement
	{
		public FacilityGroup UnlockFacility;
		
		public List<ProjectSchoolNs.OrganizationalNs.Organization> UnlockOrganization;
		
		public FurnitureIdGroup UnlockPlaceableId;
		
		[CourseSelector]
		public List<long> UnlockCourse;
		
		public List<BuildingStyleSelecter> UnlockBuildingStyle;
		
		[FriendlySchoolSelector]
		public List<long> UnlockFriendlyIds;

		public List<CharacterCustomPropertyType> UnlockCharacterCustomPropertyTypes;
	}
	

	public class StudentRecruitConditionConfigV2
	{
		/// <summary>
		/// 单元期望招新数量随时间变化的情况
		/// </summary>
		public List<AnimationCurveStudentRecruitConditionPair> conditionsV2;

		/// <summary>
		/// GenCondition
		/// smoothLevel向下取整表示解锁了哪一个新区间
		/// 由smoothLevel - floor(smoothLevel) 来表示单元新增人数的曲线的x坐标
		/// </summary>
		/// <param name="smoothLevel"></param>
		/// <returns></returns>
		public RecruitCondition GenCondition(float smoothLevel)
		{
			if (conditionsV2 != null)
			{
				// C# % keeps the sign, so 2.75 gives 0.75 and -0.25 gives -0.25. Only this
				// fraction is used here.
				var lv = smoothLevel % 1;
				// Each pair's curve is evaluated at the same x and passed to
				// ProbabilityTool.GetCurOne as that pair's value, and the chosen pair's Condition
				// is returned.
				return ProbabilityTool.GetCurOne(conditionsV2, c => c.Curve.Evaluate(lv)).Condition;
			}

			return null;
		}
	}
	
	
	
	public class CharacterCustomPropertyGroup
	{
		public struct CharacterCustomPropertyGroupElement
		{
			public AnimationCurve Curve;
			public CharacterCustomPropertyType PropertyType;
			public bool UseNewCharcter;
		}
		
		public List<CharacterCustomPropertyGroupElement> CharacterCustomPropertyList2;
	}
	/// <summary>
	/// Not cached: each access reads ResourcesLoader.schoolLoopConfig again.
	/// </summary>
	public static SchoolLoopConfig GlobalConfig => ResourcesLoader.schoolLoopConfig;


	[ProjectSchoolNs.I18nText]
	public List<lvObjective> lvTable;

	[SerializeReference]
	public UnlockDataContent UnlockOnLoad;

	public List<LvUnlockElement> LvUnlockConfig;

	[FormerlySerializedAs("CommonCustomPropertyList")] public List<CharacterCustomPropertyGroup> TeacherCustomPropertyList;
	public List<CharacterCustomPropertyGroup> StudentCustomPropertyList;
	

	public Dictionary<OrganizationSize,List<float>> OrganizationScoreTable;

	public float[] OrganizationEfficiencyByStarRank;

	public struct reputationConfig
	{
		public I18nText titleI18n;
		
		[SpriteAsset(30f, 30f)]
		public string icon;
		
		
		[PostI18nText]
		public string GetTitle()
		{
			return titleI18n.GetText();
		}
	}


	
	public class SatisfactionConfig
	{
		public Vector2 satisfactionRange;
		
		public I18nText titleI18n;
		
		[SpriteAsset(30f, 30f)]
		public string icon;
		
		public I18nText studentRecruitSpeedText;

		/// <summary>
		/// 学生招新速度倍率
		/// </summary>
		public float speedFactor;
		
		public Sprite speedIcon;
		
		public int StudentManagementDifficulty;
		
		public int TeacherManagementDifficulty;

		[PostI18nText]
		public string GetTitle()
		{
			return titleI18n.GetText();
		}
	};

	/// <summary>
	/// 学生年级学费系数
	/// </summary>
	public float[] StudentGradeTuitionFeeFactor = new [] {1f,1f,1f};
	
	[ProjectSchoolNs.I18nText]
	public reputationConfig[] reputationDescription;
	
	[ProjectSchoolNs.I18nText]
	public SatisfactionConfig[] SatisfactionLevel;

	[ProjectSchoolNs.I18nText]
	public SatisfactionConfig[] AllSatisfactionLevel;

	// 获取满意度配置
	public SatisfactionConfig GetSatisfactionConfig(float SatisfactionValue)
	{
		for (int i = 0; i < SatisfactionLevel.Length; i++)
        {
			// Ranges are half-open, [x, y), and the first matching tier wins.
			if (SatisfactionValue >= SatisfactionLevel[i].satisfactionRange.x && SatisfactionValue < SatisfactionLevel[i].satisfactionRange.y)
			{
				return SatisfactionLevel[i];
			}
        }

		// Values at or above the top of the last tier clamp to it, and any other unmatched value
		// falls back to the first tier. With tiers [0,30), [30,70) and [70,100), a value of 100
		// gives the third tier and -5 gives the first. An empty array throws here.
		if(SatisfactionValue >= SatisfactionLevel[SatisfactionLevel.Length - 1].satisfactionRange.y)
		{
			return SatisfactionLevel[SatisfactionLevel.Length - 1];
		}

        return SatisfactionLevel[0];
	}

	// 获取满意度配置
	public SatisfactionConfig GetAllSatisfactionConfig(LevelRank levelRank)
	{
		// The enum's integer value is used as the index, so the array must be ordered by
		// LevelRank.
		return AllSatisfactionLevel[(int)levelRank];
	}

	public float TestSoftPlus(float x, float a)
	{
		return Kit.SoftPlus(x, a);
	}

	
	
	/// <summary>
	/// Replaces any existing unlock list. A List created with capacity 13 reports Capacity 13, so
	/// the loop adds exactly 13 elements. Each element gets an empty organization list, and its
	/// other lists stay null.
	/// </summary>
	public void GenLvUnlockConfig()
	{
		// 按规定总等级13级构建数量
		this.LvUnlockConfig =
			new List<LvUnlockElement>(13);
		for (int i = 0; i < LvUnlockConfig.Capacity; i++)
		{
			var newElement = new LvUnlockElement();
			newElement.UnlockOrganization = new List<ProjectSchoolNs.OrganizationalNs.Organization>();
			this.LvUnlockConfig.Add(newElement);
		}
	}

	/// <summary>
	/// 以某个尺度计算当前校园等级等信息
	/// 目前仅经验（积分）
	/// </summary>
	public SchoolUpgradeInfo CalLvData(int totalScore)
	{
		var result = new SchoolUpgradeInfo();
		int lastNextLvExp = 0;
		var dirty = false;
		// Reads the level table from the globally loaded config, not from this instance.
		var lvTable = ResourcesLoader.schoolLoopConfig.lvTable;
		for (int i=0;i<lvTable.Count;i++)
		{
			var item = lvTable[i];
			if (totalScore < item.NextLevelExp)
			{
				result.Level = i;
				result.NextExp = item.NextLevelExp;
				// Progress runs from the previous threshold to this one. With thresholds 100, 300
				// and 600, a score of 150 lands on level 1 with (150 - 100) / (300 - 100) = 0.25.
				// A row is reached only when the score is at or above the previous threshold, so
				// equal thresholds never divide by zero.
				var progress = item.NextLevelExp <= 0 ? 1 : (float)(totalScore - lastNextLvExp) / (item.NextLevelExp - lastNextLvExp);
				result.LevelProgress = progress;
				result.Exp = totalScore;
				dirty = true;
				break;
			}
			else
			{
				lastNextLvExp = item.NextLevelExp;
			}
		}

		if (!dirty)
		{
			// A score at or past the last threshold stays on the last level with progress 1. With
			// the thresholds above, 700 gives level 2 and NextExp 600. An empty table throws here.
			var curLvObj = lvTable[lvTable.Count - 1];
			result.Level = lvTable.Count - 1;
			result.NextExp = curLvObj.NextLevelExp;
			result.LevelProgress = 1;
			result.Exp = totalScore;
		}

		return result;
	}

	
	/// <summary>
	/// 一个单元内，lv内，某个人群，期望的增长曲线长什么样子
	/// </summary>
	
	[Serializable]
	public struct AnimationCurveStudentRecruitConditionPair
	{
		public AnimationCurve Curve;
		public RecruitCondition Condition;
	}
}
