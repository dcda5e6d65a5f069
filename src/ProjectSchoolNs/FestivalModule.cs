/*
 * Runs at most one festival at a time, drawn from the unlocked FestivalConfig assets indexed by
 * id. A new day can open the selection panel. StartFestival first ends any running festival, then
 * unlocks the festival's furniture, shop items and suits and runs its game events; on a fresh
 * start it also sets the global flag, gives items, opens the mission and shows a message.
 * EndFestival pays rewards once the mission is inactive, reverts events and suits, and closes the
 * mission. The archive keeps only the unlock state and the current festival id.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs {
	
	public class FestivalModule : FrameworkNs.Module<FestivalModule>, IArchiveableModule {
		public FestivalModuleConfig config { get; private set; }

		public GameFunction GameFunction { get; } = new GameFunction();

		public readonly Dictionary<long, FestivalConfig> festivalDict = new Dictionary<long, FestivalConfig>();

		public FestivalConfig currentFestival { get; private set; }

		public bool isInFestival => currentFestival;

		/// <summary>
		/// Counts the festival mission as finished once it is no longer active; with no festival it
		/// returns false, so EndFestival pays no reward.
		/// </summary>
		public bool IsFestivalMissionFinished() {
			if (currentFestival) {
				return !MissionModule.Instance.IsActiveMissionById(currentFestival.mission);
			}
			return false;
		}

		protected override void OnLoad() {
			base.OnLoad();
			config = GetConfig<FestivalModuleConfig>();
			foreach (FestivalConfig festivalConfig in config.festivals) {
				// Only unlocked festivals are indexed; TryAdd keeps the first config for a
				// repeated id, and the later one is only logged.
				if (festivalConfig.Unlock && !festivalDict.TryAdd(festivalConfig.id, festivalConfig)) {
					Debug.LogError(festivalConfig.name + "id重复", festivalConfig);
				}
			}
			TimeModule.Instance.OnGameDayStart += OnGameDayStart;
			// Newly recruited students are passed to SetFestivalSuit, so they are dressed for a
			// festival that is already running.
			CharacterModule.Instance.StudentRecruitSubModule.OnRecruitStudents += SetFestivalSuit;
		}

		protected override void OnUnload() {
			TimeModule.Instance.OnGameDayStart -= OnGameDayStart;
			CharacterModule.Instance.StudentRecruitSubModule.OnRecruitStudents -= SetFestivalSuit;
			base.OnUnload();
		}

		void OnGameDayStart(int day) {
			// Opens the selection panel when day is 1 and the festival feature is unlocked, except
			// while TotalDay is still 0.
			if (TimeModule.Instance.TotalDay > 0 && day == 1 && GameFunction.IsUnlock) {
				OpenSelectPanel();
			}
		}

		void StartFestival([FestivalSelector]long id) {
			// The dictionary indexer throws KeyNotFoundException for an id that is not an unlocked
			// festival.
			StartFestival(festivalDict[id], false);
		}
		
		public void StartFestival(FestivalConfig festival, bool isLoad = false) {
			// Ending first settles any running festival, so passing null only ends the current one
			// and two festivals never overlap.
			EndFestival();
			if (!festival) {
				return;
			}

			currentFestival = festival;

			// 开启节日家具
			foreach (long furnitureId in festival.furnitures) {
				if (MapModule.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furnitureId, out var furniture)) {
					SchoolModule.Instance.UnlockFurniture(furniture, true, festival);
				}
			}
			
			// 开启商品
			foreach (long itemId in festival.saleableItems) {
				if (GameItemModule.Instance.TryGetGameItemById(itemId, out var itemTemplate)) {
					GameItemModule.Instance.UnlockItem(itemTemplate, festival);
				}
			}

			// 设置服饰
			if (festival.suits.Length > 0) {
				SetFestivalSuit(CharacterModule.Instance.StudentSubModule.studentList);
			}

			foreach (var evt in festival.gameEvents) {
				evt?.Invoke();
			}

			onStartFestival?.Invoke(festival);

			// When restoring from an archive, the steps below are skipped so loading does not
			// repeat the global flag, the given items, the mission opening or the message; the
			// steps above run on both paths.
			if (isLoad) {
				return;
			}

			if (!string.IsNullOrWhiteSpace(festival.globalBoolKey)) {
				GlobalVariableModule.Instance.SVC.SetValue(festival.globalBoolKey, true);
			}

			foreach (var stack in festival.itemGiven) {
				SchoolBagModule.Instance.AddItem(stack);
			}
			MissionModule.Instance.OpenGraphMission(festival.mission);
			var str = festival.titleI18n.GetText();
			CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("节日进行中"), str, festival.icon, null, null, 5);
		}

		public void EndFestival() {
			var festival = currentFestival;
			if (!festival) {
				return;
			}

			// 隐藏全局参数
			if (!string.IsNullOrWhiteSpace(festival.globalBoolKey)) {
				GlobalVariableModule.Instance.SVC.SetValue(festival.globalBoolKey, false);
			}

			// 完成任务结算
			if (IsFestivalMissionFinished()) {
				foreach (var modifyCurrency in festival.GetCurrencyReward()) {
					modifyCurrency.Invoke();
				}
				foreach (var stack in festival.itemReward) {
					SchoolBagModule.Instance.AddItem(stack);
				}
			}
			
			// 可逆结算
			foreach (var evt in festival.gameEvents) {
				// Only events that are RevertableGameEvent are undone; other game events run at
				// start keep their effect.
				if (evt is RevertableGameEvent revertableGameEvent) {
					revertableGameEvent.Revert();
				}
			}

			// 复原服装
			RevertSuit();
			MissionModule.Instance.CloseMissionById(festival.mission);
			onEndFestival?.Invoke(festival);
			// Cleared after the end event, so onEndFestival listeners still see the festival as
			// current.
			currentFestival = null;
		}

		public event Action<FestivalConfig> onStartFestival;
		public event Action<FestivalConfig> onEndFestival;
		
		public void RevertSuit() {
			foreach (var student in CharacterModule.Instance.StudentSubModule.studentList) {
				student.CharacterInfo.SetSuit(0);
			}
		}

		public void OpenSelectPanel() {
			// Pops every UI state first, so the festival panel becomes the only state.
			UI_Main.Instance.PopAllStates();
			var panel = ObjectTable.GetUIDataInstanceComponment<UINs.FestivalSelectPanel>();
			UI_Main.Instance.PushState(panel);
		}

		public void SetFestivalSuit(IReadOnlyList<CharacterEntity> characters) {
			// With no running festival nobody is dressed, so the recruitment hook does nothing
			// outside festivals.
			if (currentFestival == null) return;
			List<long> male = new List<long>();
			List<long> female = new List<long>();
			foreach (var id in currentFestival.suits) {
				// A missing part group stops the method before anyone is dressed, though groups
				// earlier in the list have already been unlocked.
				if (!CharacterPartSubModule.GetPartGroup(id, out var partGroup)) {
					return; // 服装不齐全
				}
				ClothModule.Instance.UnlockGroup(partGroup, currentFestival);
				if (partGroup.male) {
					male.Add(id);
				}

				if (partGroup.female) {
					female.Add(id);
				}
			}
			foreach (var character in characters) {
				// Each character gets its own random pick from its sex's list; any sex other than
				// Sex.male draws from the female list.
				var v = character.CharacterInfo.Sex == Sex.male ? male.Random() : female.Random();
				character.CharacterInfo.SetSuit(v);
			}
		}

		void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext) {
			var data = archiveContext.GetData<FestivalModuleArchiveData>();
			data.unlocked = GameFunction.IsUnlock;
			if (currentFestival) {
				data.currentFestivalId = currentFestival.id;
			}
		}

		void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext) {
			var data = archiveContext.GetData<FestivalModuleArchiveData>();
			GameFunction.SetDefaultState(data.unlocked, true);
			// An id not in festivalDict, such as that of a festival no longer unlocked, starts
			// nothing; a found one restarts with isLoad true.
			if (festivalDict.TryGetValue(data.currentFestivalId, out var festival)) {
				StartFestival(festival, true);
			}
		}

		[Serializable, ArchiveDataIdentity("FestivalData")]
		public class FestivalModuleArchiveData : ArchiveData {
			public bool unlocked;
			public long currentFestivalId;
		}
	}

	[CreateAssetMenu(menuName = "DataTable/MiniGame/Festival/FestivalModuleConfig", fileName = "FestivalModuleConfig")]
	public class FestivalModuleConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig, FrameworkNs.ConfigNs.IBeforeBuildConfig {
		public FestivalConfig[] festivals;
		[WorldNs.FurnitureTypeSelector]
		public int statueTypeID;
		[GameItemNs.ItemSelector]
		public long halloweenBroomID;
		[MissionNs.MissionSelector]
		public long endFestivalMissionID;
	}

	/// <summary>
	/// Marker with no members; it tags the id parameter of the private StartFestival overload.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, Inherited = true)]
	public class FestivalSelectorAttribute : Attribute {
		
	}
}
