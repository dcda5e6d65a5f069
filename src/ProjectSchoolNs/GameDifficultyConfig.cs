/*
 * Describes game difficulty as step tables, where each entry pairs a localized title with a value,
 * and as presets that hold one index into each table. GameDifficultyConfig returns a preset by its
 * GameDifficultyType. Before serializing, it renumbers the presets so each one's type matches its
 * position. A GameDifficultyPreset finds the config lazily through ConfigMgr and turns its indices
 * into values. It falls back to a sentinel when a table is missing or an index is past the table's
 * end.
 */
using System;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.SchoolNs;
using Zennerix;
using UnityEngine;

namespace ProjectSchoolNs {
	[CreateAssetMenu(fileName = "GameDifficultyConfig", menuName = "DataTable/Misc/GameDifficultyConfig")]
	public class GameDifficultyConfig : ScriptableObject, IConfig, ISerializationCallbackReceiver {
		[Serializable, I18nText]
		public struct CurrencyStepConfig {
			public I18nText title;
			public CurrencyPacket value;
		}

		[Serializable, I18nText]
		public struct StepConfig {
			public I18nText title;
			public float value;
		}

		[Serializable, I18nText]
		public struct SalesValueFactorConfig {
			public I18nText title;

			public float buyvalue;
			
			public float LvFundFactor;
			public float salaryFactor;
			public float FeeFactor;
			public CurrencyPacketFloat DispatchRewardFactor;
			public CurrencyPacketFloat ExamReward;

			public float SchoolShopFactor;
		}

		public GameDifficultyPreset[] DifficultyPresets;
		public CurrencyStepConfig[] StartCurrencyStep;
		public StepConfig[] ExamDifficultyStep;
		public StepConfig[] ManageDifficultyStep;
		public StepConfig[] PersonnelRequirementDifficultyStep;
		public StepConfig[] SellingLossFactorStep;
		public SalesValueFactorConfig[] SalesValueFactorStep;
		public StepConfig[] DisasterIntensityStep;
		public StepConfig[] CompetitionIntensityStep;

		public GameDifficultyPreset GetDifficultyPreset(GameDifficultyType gameDifficultyType) {
			// The enum's integer value is the array index; any value outside DifficultyPresets
			// gives null instead of throwing.
			int index = (int)gameDifficultyType;
			return index < 0 || index >= DifficultyPresets.Length ? null : DifficultyPresets[index];
		}

		// 填充因序列化数据安全性的问题而移除的字段.
		public void OnBeforeSerialize() {
			// Writing each preset's GameDifficulty from its array position keeps entry i equal to
			// GameDifficultyType i, which GetDifficultyPreset relies on; a null or empty array is
			// left alone.
			if (!DifficultyPresets.IsNullOrEmpty()) {
				for (int i = 0; i < DifficultyPresets.Length; i++) {
					DifficultyPresets[i].GameDifficulty = (GameDifficultyType)i;
				}
			}
		}

		public void OnAfterDeserialize() { }
	}

	[Serializable]
	public class GameDifficultyPreset {
		public GameDifficultyType GameDifficulty;

		/// <summary>
		/// Each Step field is an index into the GameDifficultyConfig table of the same name.
		/// </summary>
		public int StartCurrencyStep;
		public int PersonnelRequirementDifficultyStep;
		public int ExamDifficultyStep;

		public int SellingLossFactorStep;
		public int SalesValueFactorStep;
		public int DisasterIntensityStep;
		public int CompetitionIntensityStep;
		public int ManageDifficultyStep;

		/// <summary>
		/// Private and without SerializeField, so Unity does not serialize it; the Config getter
		/// fills it on demand.
		/// </summary>
		private GameDifficultyConfig config;

		/// <summary>
		/// A copy to edit without changing the shared preset.
		/// </summary>
		public GameDifficultyPreset Clone() {
			// Shallow copy: the value fields are copied, and the cached config reference points to
			// the same asset.
			return (GameDifficultyPreset)MemberwiseClone();
		}

		public GameDifficultyConfig Config {
			get {
				if (config) {
					return config;
				}

				// Outside play mode nothing is fetched, and the cached value, possibly null, is
				// returned.
				if (Application.isPlaying) {
					config = Framework.ConfigMgr.GetConfig<GameDifficultyConfig>();
				}

				return config;
			}
		}


		/// <summary>
		/// Each property below reads entry [index] of its table only when the table exists and is
		/// longer than the index; for example, StartCurrencyStep 2 reads entry 2 of a three-entry
		/// table, while a two-entry table gives the default packet.
		/// </summary>
		public CurrencyPacket StartCurrency => Config.StartCurrencyStep != null && Config.StartCurrencyStep.Length > StartCurrencyStep ? Config.StartCurrencyStep[StartCurrencyStep].value : default;

		/// <summary>
		/// Float lookups fall back to -1 when the step cannot be read.
		/// </summary>
		public float PersonnelRequirementDifficulty => Config.PersonnelRequirementDifficultyStep != null && Config.PersonnelRequirementDifficultyStep.Length > PersonnelRequirementDifficultyStep ? Config.PersonnelRequirementDifficultyStep[PersonnelRequirementDifficultyStep].value : -1;

		public float ManageDifficultyFactor => Config.ManageDifficultyStep != null && Config.ManageDifficultyStep.Length > ManageDifficultyStep ? Config.ManageDifficultyStep[ManageDifficultyStep].value : -1;
		public float ExamDifficulty => Config.ExamDifficultyStep != null && Config.ExamDifficultyStep.Length > ExamDifficultyStep ? Config.ExamDifficultyStep[ExamDifficultyStep].value : -1;

		public float SellingLossFactor => Config.SellingLossFactorStep != null && Config.SellingLossFactorStep.Length > SellingLossFactorStep ? Config.SellingLossFactorStep[SellingLossFactorStep].value : -1;

		/// <summary>
		/// These seven properties all index SalesValueFactorStep with the same step and each read a
		/// different field of the chosen entry.
		/// </summary>
		public float BuyValueFactor => Config.SalesValueFactorStep != null && Config.SalesValueFactorStep.Length > SalesValueFactorStep ? Config.SalesValueFactorStep[SalesValueFactorStep].buyvalue : -1;

		public float salaryFactor => Config.SalesValueFactorStep != null && Config.SalesValueFactorStep.Length > SalesValueFactorStep ? Config.SalesValueFactorStep[SalesValueFactorStep].salaryFactor : -1;

		public float LvFundFactor => Config.SalesValueFactorStep != null && Config.SalesValueFactorStep.Length > SalesValueFactorStep ? Config.SalesValueFactorStep[SalesValueFactorStep].LvFundFactor : -1;
		public float FeeFactor => Config.SalesValueFactorStep != null && Config.SalesValueFactorStep.Length > SalesValueFactorStep ? Config.SalesValueFactorStep[SalesValueFactorStep].FeeFactor : -1;

		public CurrencyPacketFloat DispatchRewardFactor => Config.SalesValueFactorStep != null && Config.SalesValueFactorStep.Length > SalesValueFactorStep ? Config.SalesValueFactorStep[SalesValueFactorStep].DispatchRewardFactor : default;

		public CurrencyPacketFloat ExamRewardFactor => Config.SalesValueFactorStep != null && Config.SalesValueFactorStep.Length > SalesValueFactorStep ? Config.SalesValueFactorStep[SalesValueFactorStep].ExamReward : default;

		/// <summary>
		/// Unlike the other float lookups, this one falls back to 0 rather than -1.
		/// </summary>
		public float SchoolShopFactor => Config.SalesValueFactorStep != null && Config.SalesValueFactorStep.Length > SalesValueFactorStep ? Config.SalesValueFactorStep[SalesValueFactorStep].SchoolShopFactor : 0;

		public float DisasterIntensity => Config.DisasterIntensityStep != null && Config.DisasterIntensityStep.Length > DisasterIntensityStep ? Config.DisasterIntensityStep[DisasterIntensityStep].value : -1;

		public float CompetitionIntensity => Config.CompetitionIntensityStep != null && Config.CompetitionIntensityStep.Length > CompetitionIntensityStep ? Config.CompetitionIntensityStep[CompetitionIntensityStep].value : -1;

	}
}
