/*
 * Chooses the game mode and map for a session and records when the session began.
 * GameModeModuleConfig holds the mode configs and finds one by its localized or fallback name.
 * GameModeModule listens for the new-game and archive-loaded events and stores the
 * GameStartParameter from either source. It then resolves the matching mode config and picks a
 * map. On save, it writes the start parameter, the start time and the active mod and DLC versions
 * into the archive detail data. OnGameModeStarted fires only through TriggerGameModeStarted.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.DLCNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.WorldNs;
using System;
using Zennerix.Map.Object;
using UnityEngine;

namespace ProjectSchoolNs {
	[CreateAssetMenu(menuName = "DataTable/System/GameModeModuleConfig", fileName = "GameModeModuleConfig")]
	public class GameModeModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig {
		[SerializeField]
		private GameModeConfig[] gameModeConfigs = Array.Empty<GameModeConfig>();

		public GameModeConfig[] GameModeConfigs => gameModeConfigs;

		public bool TryGetConfig(string gameMode, out GameModeConfig gameModeConfig) {
			gameModeConfig = null;
			// Null entries are skipped, and the loop does not stop at a match, so the last
			// matching entry wins; the returned gameModeConfig converts to bool, which is true
			// when one was found.
			for (int i = 0; i < gameModeConfigs.Length; i++) {
				if (gameModeConfigs[i]) {
#pragma warning disable CS0612 //I18n转换过渡期代码
					if (gameModeConfigs[i].ModeI18n.Value == gameMode || gameModeConfigs[i].FallbackName == gameMode) {
#pragma warning restore CS0612
						gameModeConfig = gameModeConfigs[i];
					}
				}
			}
			return gameModeConfig;
		}
	}
	
	//模式模块，用来加载模式配置表 游戏开始前选择的模式会保存在里面，其他模块会监听其开始事件
	[ModuleScene(-1)]
	public class GameModeModule : Module<GameModeModule>, IArchiveableModule, IEventListener {
		private GameModeModuleConfig gameModeModuleConfig;
		private GameStartParameter gameStartParameter;
		public GameStartParameter GameStartParameter => gameStartParameter;
		public GameDifficultyType GameDifficulty => gameStartParameter.Preset.GameDifficulty;

		public const int InfinityMoney = 9999999;
		public const int yearGradeCount = 3;
		/// <summary>
		/// True only when a mode config was resolved and it is flagged as sandbox.
		/// </summary>
		public bool IsInfinityMoney => CurGameModeConfig != null && CurGameModeConfig.isSandBox;

		private long startGameTime;

		private GameModeConfig gameModeConfig;
		private MapConfig mapConfig;
		public MapConfig MapConfig => mapConfig;
		public GameModeConfig CurGameModeConfig => gameModeConfig;
		public long StartGameTime => startGameTime;

		public BuildingStyleGroup buildingStyleGroup => BuildingStyleTable.globalConfig.styleGroups.GetClamped(gameStartParameter.StyleIndex);

		public event Action<GameModeType> OnGameModeStarted;

		public bool TryGetGameMode(string modeName, out GameModeConfig gameModeConfig) {
			return gameModeModuleConfig.TryGetConfig(modeName, out gameModeConfig);
		}
		 
		public void TriggerGameModeStarted(GameModeType gameModeType) {
			OnGameModeStarted?.Invoke(gameModeType);
		}

		protected override void OnLoad() {
			base.OnLoad();
			gameModeModuleConfig = GetConfig<GameModeModuleConfig>();
			EventHelper.Register<GameLogicEvent, GameStartParameter>(this, GameLogicEvent.OnBeforeNewGame, OnBeforeNewGame);
			EventHelper.Register<GameLogicEvent, Archive>(this, GameLogicEvent.OnLoadedArchive, OnLoadedArchive);
		}

		protected override void OnUnload() {
			EventHelper.Unregister<GameLogicEvent, GameStartParameter>(this, GameLogicEvent.OnBeforeNewGame, OnBeforeNewGame);
			EventHelper.Unregister<GameLogicEvent, Archive>(this, GameLogicEvent.OnLoadedArchive, OnLoadedArchive);
			base.OnUnload();
		}

		private void OnBeforeNewGame(GameStartParameter gameStartParameter) {
			// Ticks are 100-nanosecond units of local time; the value is saved and restored with
			// the archive.
			startGameTime = DateTime.Now.Ticks;
			SetGameMode(gameStartParameter);
		}

		private void OnLoadedArchive(Archive archive) {
			// A missing or new archive only resets the start time; the mode is not changed here.
			if (archive == null || archive.IsNewArchive) {
				startGameTime = DateTime.Now.Ticks;
				return;
			}

			ArchiveDetailArchiveData archiveDetailArchiveData = archive.GetData<ArchiveDetailArchiveData>();
			GameStartParameter gameStartParameter = archiveDetailArchiveData.GameStartParameter;
			startGameTime = archiveDetailArchiveData.StartGameTime;
			SetGameMode(gameStartParameter);
		}

		private void SetGameMode(GameStartParameter gameStartParameter) {
			this.gameStartParameter = gameStartParameter;
			// gameStartParameter is stored even when the lookup fails; in that case gameModeConfig
			// is left null and mapConfig keeps its earlier value.
			if (!gameModeModuleConfig.TryGetConfig(gameStartParameter.ModeName, out gameModeConfig)) {
				Debug.LogError(@"没有找到指定的模式配置文件！" + gameStartParameter.ModeName);
				return;
			}

			if (gameModeConfig.MapConfigs.IsNullOrEmpty()) {
				return;
			}

			// MapIndex is clamped into range: with three maps, 5 picks index 2 and -1 picks index
			// 0.
			mapConfig = gameModeConfig.MapConfigs[Mathf.Clamp(gameStartParameter.MapIndex, 0, gameModeConfig.MapConfigs.Length - 1)];
		}

		/// <summary>
		/// Nothing is read here; the OnLoadedArchive event handler reads the same
		/// ArchiveDetailArchiveData.
		/// </summary>
		void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext) { }

		void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext) {
			ArchiveDetailArchiveData archiveDetailArchiveData = archiveContext.GetData<ArchiveDetailArchiveData>();
			archiveDetailArchiveData.GameStartParameter = gameStartParameter;
			archiveDetailArchiveData.StartGameTime = startGameTime;
			archiveDetailArchiveData.ModVersions = Singleton<ModManager>.Instance.ModRunner.GetActiveModVersions();
			archiveDetailArchiveData.DLCVersions = Singleton<DLCManager>.Instance.GetActiveDLCVersions();
		}
	}
}
