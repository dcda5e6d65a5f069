/*
 * Keeps school-wide satisfaction figures by summing each teacher's, other staff member's and
 * student's SatisfactionSurplus into totals, averages and per-group averages. These are refreshed
 * when an archive finishes loading and on the time module's five-minute event, then pushed to
 * history series and change callbacks. Modifier configs are indexed by id and by name, and
 * satisfaction events are grouped by the modifier ids they watch. Register and Unregister track
 * which characters carry each modifier id and queue the touched ids; OnUpdate flushes them once
 * per frame to OnModifyerChanged, which OnLoad wires to CheckSatisfactionEvent, and that starts or
 * stops protest event circles. LoadConfig, run from OnLoad, must come before any config lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.AssetNs;
using FrameworkNs.PoolNs;
using FrameworkNs.Serializtion;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using Sirenix.OdinInspector;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.CharacterNs.SatisfactionNs
{
	public class SatisfactionSubModule : CharacterSubModule, IUpdatable, IArchiveableModule
	{
		/// <summary>
		/// These initial histories last only until OnLoad, which replaces both with ones built from
		/// 60f and 10000.
		/// </summary>
		[RecourdableValueData(lineColor = "@UnityEngine.Color.yellow", height = 300)]
		public RecourdableValueData EmployeeSatisfactionHistory = new RecourdableValueData(10, 10000);
		[RecourdableValueData(lineColor = "@UnityEngine.Color.green", height = 300)]
		public RecourdableValueData StudentSatisfactionHistory = new RecourdableValueData(10, 10000);
		
		public float EmployeeSatisfaction;
		public float StudentSatisfaction;

		public float TotalEmployeeSatisfaction;
		public float TotalStudentSatisfaction;

		public float StudentSatisfaction_girl;
		public float StudentSatisfaction_boy;
		
		public float StudentSatisfaction_gride0; //新生满意度
		public float StudentSatisfaction_gride1;
		public float StudentSatisfaction_gride2;
		public float StudentSatisfaction_gride3;

		public float EmployeeSatisfaction_Teacher;
		public float EmployeeSatisfaction_OtherStaff;

		/// <summary>
		/// lerpAve holds the average read from an archive, and lerpAveTime counts down from
		/// maxLerpAveTime after a load, so Ave eases from the saved value to the live one.
		/// </summary>
		private float lerpAve;
		private float lerpAveTime;
		private const float maxLerpAveTime = 20;
		/// <summary>
		/// Mathf.Lerp clamps its weight to 0..1. Right after a load the weight is 20/20 and Ave
		/// equals the saved average. With 10 seconds left it is halfway between saved and live, and
		/// once the countdown reaches or passes zero it is RawAve.
		/// </summary>
		public float Ave
		{
			get
			{
				return Mathf.Lerp(RawAve, lerpAve, lerpAveTime / maxLerpAveTime);
			}
		}
		/// <summary>
		/// Divides the sum of both totals by every character counted. With totals 300 and 500
		/// across 20 characters it gives 40, and with nobody it returns 0 instead of dividing.
		/// </summary>
		public float RawAve
		{
			get
			{
				// The divisor counts students, teachers and other staff, matching the totals.
				int cnt = Module<CharacterModule>.Instance.StudentSubModule.studentList.Count + Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count;
				cnt += Module<CharacterModule>.Instance.OtherStaffSubModule.staffList.Count;
				if (cnt != 0)
				{
					return (TotalEmployeeSatisfaction + TotalStudentSatisfaction) / cnt;
				}
				else
				{
					return 0;
				}
			}
		}
		public float Total
		{
			get
			{
				return TotalEmployeeSatisfaction + TotalStudentSatisfaction;
			}
		}

		[HideInInspector] public Action<float> onEmployeeSatisfactionChange;
		[HideInInspector] public Action<float> onStudentSatisfactionChange;
		/// <summary>
		/// The per-group icons and titles look up the averaged satisfaction, while the overall icon
		/// and title are chosen by the influence module's InfluenceRank instead.
		/// </summary>
		public Sprite EmployeeSatisfactionIcon
		{
			get
			{
				var config = ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(EmployeeSatisfaction);
				return SpriteTable.GetSprite(config.icon);
			}
		}
		public Sprite StudentSatisfactionIcon
		{
			get
			{
				var config = ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(StudentSatisfaction);
				return SpriteTable.GetSprite(config.icon);
			}
		}
		public Sprite AllSatisfactionIcon
		{
			get
			{
				var config = ResourcesLoader.schoolLoopConfig.GetAllSatisfactionConfig(Module<InfluenceModule>.Instance.InfluenceRank);
				return SpriteTable.GetSprite(config.icon);
			}
		}
		[PostI18nText]
		public string TeacherSatisfactionText
		{
			get
			{
				return ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(EmployeeSatisfaction).GetTitle();
			}
		}
		[PostI18nText]
		public string StudentSatisfactionText
		{
			get
			{
				return ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(StudentSatisfaction).GetTitle();
			}
		}
		[PostI18nText]
		public string AllSatisfactionText
		{
			get
			{
				return ResourcesLoader.schoolLoopConfig.GetAllSatisfactionConfig(Module<InfluenceModule>.Instance.InfluenceRank).GetTitle();
			}
		}

		/// <summary>
		/// ProtestListDic maps a satisfaction event Id to the event circle CheckAndInvoke created
		/// for it, so the dictionary holds at most one circle per event. ProtestList is a separate
		/// list that OnUpdate stops during the after-school interval.
		/// </summary>
		public Dictionary<long, EventCircle.EventCircleInstanceV2> ProtestListDic = new();
		public List<EventCircle.EventCircleInstanceV2> ProtestList = new();
		/// <summary>
		/// Maps each modifier id to the characters registered under it. The list keeps repeats, so
		/// a character registered twice counts twice in counts and sums.
		/// </summary>
		public Dictionary<long, List<CharacterEntity>> SatisfactionModifyerDic = new Dictionary<long, List<CharacterEntity>>();
		/// <summary>
		/// Maps each satisfaction event Id to the totalTime of its last trigger, which the cooldown
		/// check reads.
		/// </summary>
		public Dictionary<long, float> SatisfactionEventInstanceDic = new Dictionary<long, float>();
		/// <summary>
		/// Ids touched by Register or Unregister since the last OnUpdate flush; modifyerIsChanged
		/// is set whenever one is added.
		/// </summary>
		readonly HashSet<long> changedGuid = new HashSet<long>();
		public Action<HashSet<long>> OnModifyerChanged;
		bool modifyerIsChanged;


		readonly Dictionary<long, SatisfactionModifyerConfig> satisfactionModifyerConfigsWithId = new();
		readonly Dictionary<string, long> satisfactionModifyerNameIdMap = new();

		/// <summary>
		/// Maps each modifier id to every satisfaction event whose Types list that id; an event
		/// naming several ids sits in each of their lists.
		/// </summary>
		readonly Dictionary<long, List<SatisfactionEventConfig>> satisfactionEvents = new();

		private SatisfactionSubModuleConfig config;
		public SatisfactionModifyerConfig DefaultSatisfactionModifyerConfig;
		public Action onSatisfactionChange;
		protected override void OnLoad()
		{
			base.OnLoad();
			LoadConfig();

			EmployeeSatisfactionHistory = new RecourdableValueData(60f, 10000);
			StudentSatisfactionHistory = new RecourdableValueData(60f, 10000);
			OnModifyerChanged += CheckSatisfactionEvent;
		}

		/// <summary>
		/// Rebuilds the lookup tables from SatisfactionSubModuleConfig. References whose asset
		/// fails to load are skipped, so their id and name resolve to nothing; a repeated id or
		/// name keeps the last entry.
		/// </summary>
		private void LoadConfig()
		{
			config = GetConfig<SatisfactionSubModuleConfig>();
			
			satisfactionModifyerConfigsWithId.Clear();
			satisfactionEvents.Clear();

			foreach (var refference in config.SatisfactionModifyerConfigs)
			{
				var asset = Framework.AssetMgr.LoadAsset<SatisfactionModifyerConfig>(refference.Path);
				if (asset)
				{
					satisfactionModifyerConfigsWithId[refference.Id] = asset;
					satisfactionModifyerNameIdMap[refference.Name] = refference.Id;
				}
			}

			// Events that are null or watch no modifier ids are left out, so
			// CheckSatisfactionEvent never reaches them.
			foreach (var eventConfig in config.SatisfactionEventList)
			{
				if (eventConfig == null)
				{
					continue;
				}

				var selecters = eventConfig.Types;
				if(selecters == null || selecters.Length == 0)
				{
					continue;
				}
				
				foreach (var selecter in selecters)
				{
					if (!satisfactionEvents.TryGetValue(selecter.Id, out var events))
					{
						events = new List<SatisfactionEventConfig>();
						satisfactionEvents[selecter.Id] = events;
					}

					events.Add(eventConfig);
				}
			}

			// Resolved by its registered name; this is null when no reference carries that name or
			// its asset failed to load.
			DefaultSatisfactionModifyerConfig = GetSatisfactionModifyerConfig("满意现状");
		}

		/// <summary>
		/// Returns null for an id with no loaded asset.
		/// </summary>
		public SatisfactionModifyerConfig GetSatisfactionModifyerConfig(long id)
		{
			return satisfactionModifyerConfigsWithId.GetValueOrDefault(id);
		}

		public SatisfactionModifyerConfig GetSatisfactionModifyerConfig(string name)
		{
			if (satisfactionModifyerNameIdMap.TryGetValue(name, out var key))
			{
				return satisfactionModifyerConfigsWithId.GetValueOrDefault(key);
			}

			return null;
		}
		
		public bool TryGetSatisfactionModifyerConfig(long id, out SatisfactionModifyerConfig satisfactionModifyerConfig)
		{
			return satisfactionModifyerConfigsWithId.TryGetValue(id, out satisfactionModifyerConfig);
		}
		
		public bool TryGetSatisfactionModifyerConfig(string name, out SatisfactionModifyerConfig satisfactionModifyerConfig)
		{
			if (satisfactionModifyerNameIdMap.TryGetValue(name, out var key))
			{
				return satisfactionModifyerConfigsWithId.TryGetValue(key, out satisfactionModifyerConfig);
			}
			
			satisfactionModifyerConfig = null;
			return false;
		}

		/// <summary>
		/// Exceptions are logged instead of propagating to whoever raised OnArchiveLoaded.
		/// </summary>
		void OnArchiveLoaded()
		{
			try
			{
				RefreshSatisfaction();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			Singleton<GameLoadingManager>.Instance.OnArchiveLoaded += OnArchiveLoaded;
			
			Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshSatisfaction);
		}

		protected override void OnStop()
		{
			Singleton<GameLoadingManager>.Instance.OnArchiveLoaded -= OnArchiveLoaded;
			Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshSatisfaction);
			base.OnStop();
		}

		/// <summary>
		/// Drops the registration and cooldown state, so a later load starts with no modifier
		/// holders and no event on cooldown.
		/// </summary>
		protected override void OnUnload()
		{
			OnModifyerChanged -= CheckSatisfactionEvent;
			SatisfactionModifyerDic.Clear();
			SatisfactionEventInstanceDic.Clear();
			changedGuid.Clear();
			base.OnUnload();
		}
		
		/// <summary>
		/// 获取某工作的成员的满意度总和
		/// </summary>
		public int GetJobSatisfaction<T>() where T: CharacterProfession
		{
			// Walks the registry rather than each character. For every id that has a config, it
			// adds the step modify value, sampled at Item1, of each registered character whose Job
			// is T and who still holds that id. Unlike GetSatisfaction, it does not skip entries
			// whose second item is zero or less.
			int total = 0;
			foreach (var (guid, characters) in SatisfactionModifyerDic)
			{
				if (!TryGetSatisfactionModifyerConfig(guid, out var modifyer))
				{
					continue;
				}
				foreach (var character in characters)
				{
					var info = character.CharacterInfo;
					if (info.Job is T && info.satisfactionModifyer.TryGetValue(guid, out var value))
					{
						total += modifyer.GetmModifyValue(value.Item1);
					}
				}
			}
			return total;
		}

		/// <summary>
		/// Sums the modify values of a character's own modifier entries, sampling each config at
		/// the entry's first item. Entries with a non-positive second item or an unknown id add
		/// nothing. For entries A (5, 3), whose config maps 5 to +10, and B (8, 0), the result is
		/// 10.
		/// </summary>
		public float GetSatisfaction(Character character)
		{
			float total = 0;
			foreach (var (guid, value) in character.satisfactionModifyer)
			{
				var (targetValue, elapsed) = value;
				
				if(elapsed <= 0)
				{
					continue;
				}
				
				if (!TryGetSatisfactionModifyerConfig(guid, out var modifyer))
				{
					continue;
				}

				total += modifyer.GetmModifyValue(targetValue);
			}
			return total;
		}

		/// <summary>
		/// Staff and students are refreshed before organizations, and onSatisfactionChange fires
		/// last, after all figures are updated.
		/// </summary>
		public void RefreshSatisfaction()
		{
			RefreshStaffSatisfaction();
			RefreshStudentSatisfaction();
			RefreshOrganizationSatisfaction();
			onSatisfactionChange?.Invoke();
		}

		private void RefreshStaffSatisfaction()
		{
			float total = 0;
			float teacherTotalSatisfaction = 0;
			float otherStuffTotalSatisfaction = 0;

			foreach (var entity in Owner.TeacherSubModule.teacherList)
			{
				var satisfactionSurplus = entity.CharacterInfo.SatisfactionSurplus;
				total += satisfactionSurplus;
				teacherTotalSatisfaction += satisfactionSurplus;
			}
			foreach (var entity in Owner.OtherStaffSubModule.staffList)
			{
				var satisfactionSurplus = entity.CharacterInfo.SatisfactionSurplus;
				total += satisfactionSurplus;
				otherStuffTotalSatisfaction += satisfactionSurplus;
			}

			int cnt = Owner.TeacherSubModule.teacherList.Count;
			cnt += Owner.OtherStaffSubModule.staffList.Count;
			
			TotalEmployeeSatisfaction = total;
			EmployeeSatisfaction = total / cnt;
			EmployeeSatisfaction_Teacher = teacherTotalSatisfaction / Owner.TeacherSubModule.teacherList.Count;
			// Dividing by at least 1 makes the other-staff average 0 when there are no other
			// staff.
			EmployeeSatisfaction_OtherStaff = otherStuffTotalSatisfaction / Mathf.Max(1, Owner.OtherStaffSubModule.staffList.Count);
			
			
			// With no teachers and no staff the average is 0/0, which is NaN, so it is reset to 0
			// before being recorded.
			if (float.IsNaN(EmployeeSatisfaction))
				EmployeeSatisfaction = 0;

			// Each refresh appends a point at the time module's totalTime, then listeners get the
			// new average.
			EmployeeSatisfactionHistory.SetData(Module<TimeModule>.Instance.totalTime, EmployeeSatisfaction);
			onEmployeeSatisfactionChange?.Invoke(EmployeeSatisfaction);
		}

		public void RefreshStudentSatisfaction()
		{
			float total = 0;
			float girlTotalSatisfaction = 0, boyTotalSatisfaction = 0;
			float gride0 = 0, gride1 = 0, gride2 = 0, gride3 = 0;
			int girlCnt = 0, boyCnt = 0, gride0Cnt = 0, gride1Cnt = 0, gride2Cnt = 0, gride3Cnt = 0;
			// The loop casts every student's Job to Student, so an entry in studentList with any
			// other job would throw an InvalidCastException.
			foreach (var entity in Owner.StudentSubModule.studentList)
			{
				var satisfactionSurplus = entity.CharacterInfo.SatisfactionSurplus;
				total += satisfactionSurplus;
				// A student whose Sex is neither female nor male adds to the total but to neither
				// gender average.
				if (entity.CharacterInfo.Sex == Sex.female)
				{
					girlTotalSatisfaction += satisfactionSurplus;
					girlCnt++;
				}
				if (entity.CharacterInfo.Sex == Sex.male)
				{
					boyTotalSatisfaction += satisfactionSurplus;
					boyCnt++;
				}

				// 内置类型转换
				Student studentInfo = (Student)entity.CharacterInfo.Job;
				// Only levels 0 to 3 have buckets; students at other levels count toward the
				// overall total only.
				if (studentInfo.Level == 0)
				{
					gride0 += satisfactionSurplus;
					gride0Cnt ++;
				}
				if (studentInfo.Level == 1)
				{
					gride1 += satisfactionSurplus;
					gride1Cnt ++;
				}
				if (studentInfo.Level == 2)
				{
					gride2 += satisfactionSurplus;
					gride2Cnt ++;
				}
				if (studentInfo.Level == 3)
				{
					gride3 += satisfactionSurplus;
					gride3Cnt ++;
				}
			}

			TotalStudentSatisfaction = total;
			StudentSatisfaction = total / Owner.StudentSubModule.studentList.Count;
			StudentSatisfaction_girl = girlTotalSatisfaction / girlCnt;
			StudentSatisfaction_boy = boyTotalSatisfaction / boyCnt;
			StudentSatisfaction_gride0 = gride0 / gride0Cnt;
			StudentSatisfaction_gride1 = gride1 / gride1Cnt;
			StudentSatisfaction_gride2 = gride2 / gride2Cnt;
			StudentSatisfaction_gride3 = gride3 / gride3Cnt;

			
			// With no students the division is 0/0, which is NaN, so it is reset to 0.
			if (float.IsNaN(StudentSatisfaction))
				StudentSatisfaction = 0;

			StudentSatisfactionHistory.SetData(Module<TimeModule>.Instance.totalTime, StudentSatisfaction);
			onStudentSatisfactionChange?.Invoke(StudentSatisfaction);
		}


		/// <summary>
		/// Only dictionary values that are Organization instances recompute their own satisfaction.
		/// </summary>
		public void RefreshOrganizationSatisfaction()
		{
			foreach (var kvp in Module<OrganizationModule>.Instance.OrganizationDict)
			{
				if (kvp.Value is Organization org)
				{
					org.CalculateSatisfaction();
				}
			}
		}

		/// <summary>
		/// A null character yields a null job and returns early, as does any job other than Staff
		/// or Student, so only those are tracked. The id is queued so the next OnUpdate reevaluates
		/// its events.
		/// </summary>
		public void RegisterSatisfactionModifyer(long id, CharacterEntity character)
		{
			var job = character?.CharacterInfo.Job;
			if (!(job is Staff) && !(job is Student))
				return;
			if (!SatisfactionModifyerDic.TryGetValue(id,out var characters))
			{
				characters = new List<CharacterEntity>();
				SatisfactionModifyerDic[id] = characters;
			}

			characters.Add(character);
			changedGuid.Add(id);
			modifyerIsChanged = true;
		}

		/// <summary>
		/// Counts list entries, repeats included, and gives 0 for an id never registered.
		/// </summary>
		public int GetSatisfactionModifyerCount(long id)
		{
			return SatisfactionModifyerDic.TryGetValue(id, out var charters) ? charters.Count : 0;
		}
		
		/// <summary>
		/// List.Remove drops only the first matching entry, so one call undoes one registration.
		/// </summary>
		public void UnregisterSatisfactionModifyer(long id, CharacterEntity character)
		{
			if(character == null)
				return;
			if (SatisfactionModifyerDic.TryGetValue(id, out var characters))
			{
				characters.Remove(character); 
			}
			// Adding the id to changedGuid means this id will trigger an event recheck on the
			// next flush.
			changedGuid.Add(id);
			modifyerIsChanged = true;
		}
		
		/// <summary>
		/// Evaluates every event that watches any changed id. An event watching two changed ids is
		/// checked twice; after a trigger, the second pass stops at the cooldown check when its
		/// coolDown is positive.
		/// </summary>
		public void CheckSatisfactionEvent(HashSet<long> ids)
		{
			if(ids == null || ids.Count <= 0)
				return;
			foreach (long id in ids)
			{
				if(!satisfactionEvents.TryGetValue(id, out var eventConfigs))
				{
					continue;
				}

				foreach (var eventConfig in eventConfigs)
				{
					CheckAndInvoke(eventConfig);
				}
			}
		}

		/// <summary>
		/// Decides whether one satisfaction event holds now, returning true when its condition is
		/// met and false otherwise. A sufficient related service or an active cooldown returns
		/// false before anything else and leaves any existing protest circle running; only a fully
		/// evaluated false result stops it.
		/// </summary>
		public bool CheckAndInvoke(SatisfactionEventConfig data)
		{
			if (Module<FacilityServiceModule>.Instance.TryGetFacilityServicesById(data.relatedService, out var service))
			{
				if (Module<FacilityServiceModule>.Instance.runtimeData[service.Id].CheckIsSufficient())
				{
					return false;
				}
			}
			//检测cooldown
			if (SatisfactionEventInstanceDic.TryGetValue(data.Id, out var time) && 
			    (Module<TimeModule>.Instance.totalTime - time < data.coolDown))
			{
				return false;
			}
			float numberOfPeople = 0;  //卡槽相关人数统计
			float satisfactionCount = 0; //卡槽相关值统计
			using var disposable = CollectionPool.GetCollectionScope(out List<CharacterEntity> shouldAddCharacters);
			
			// numberOfPeople adds every registered character for each watched id, while
			// satisfactionCount and shouldAddCharacters cover only those still holding that id in
			// their own modifier map.
			if (data.Types != null && data.Types.Length > 0)
			{
				foreach (var selecter in data.Types)
				{
					if (SatisfactionModifyerDic.TryGetValue(selecter.Id, out var characters))
					{
						var config = selecter.SatisfactionModifyer;

						numberOfPeople += characters.Count;
						
						foreach (var entity in characters)
						{
							if(!entity.CharacterInfo.satisfactionModifyer.TryGetValue(selecter.Id, out var satisfaction))
								continue;
							satisfactionCount += config.GetmModifyValue(satisfaction.Item1);
							shouldAddCharacters.Add(entity);
						}
					}
				}
			}
			
			var leftValue = 0f;
			var rightValue = 0f;
			
			// Any other trigger type leaves both sides at 0, so the comparison runs on 0 against
			// 0.
			switch (data.triggerConditionType)
			{
				case SatisfactionEventConfig.TriggerConditionType.targetValue:
					leftValue = satisfactionCount;
					rightValue = data.targetValue;
					break;
				case SatisfactionEventConfig.TriggerConditionType.targetCount:
					leftValue = numberOfPeople;
					rightValue = data.targetCount;
					break;
			}

			var result = false;
			// Example: targetValue type with Less and targetValue -20. Two holders at -15 each
			// give -30, and -30 < -20 triggers.
			switch (data.comparision)
			{
				case Comparision.Equal:
					result = leftValue == rightValue;
					break;
				case Comparision.NotEqual:
					result = leftValue != rightValue;
					break;
				case Comparision.Greater:
					result = leftValue > rightValue;
					break;
				case Comparision.GreaterOrEqual:
					result = leftValue >= rightValue;
					break;
				case Comparision.Less:
					result = leftValue < rightValue;
					break;
				case Comparision.LessOrEqual:
					result = leftValue <= rightValue;
					break;
			}
			
			if (result)
			{
				// The trigger time and the triggerEvent callback come before any early return, so
				// the cooldown restarts even when no circle is created.
				SatisfactionEventInstanceDic[data.Id] = Module<TimeModule>.Instance.totalTime;
				data.triggerEvent?.Invoke();
				// No circle is made when none is configured, when one with that circle's Id
				// already exists in the event circle module, when this event already owns a
				// protest, or when nobody was collected.
				if (data.triggerEventCircle == null || Module<EventCircleModule>.Instance.EventCircleInstanceDict.ContainsKey(data.triggerEventCircle.Id))
				{
					return true;
				}

				if (ProtestListDic.ContainsKey(data.Id))
				{
					return true;
				}

				if (shouldAddCharacters.Count <= 0)
				{
					return true;
				}

				// A fresh list is built because shouldAddCharacters belongs to the pool and is
				// released when the method returns.
				List<CharacterEntity> finalCharacters = new List<CharacterEntity>();
				if (data.studentOnly)
				{
					foreach (var entity in shouldAddCharacters)
					{
						if (entity.Job is Student)
						{
							finalCharacters.Add(entity);
						}
					}
				}
				else
				{
					finalCharacters.AddRange(shouldAddCharacters);
				}

				if (finalCharacters.Count <= 0)
				{
					return true;
				}
				Dictionary<string, List<CharacterEntity>> characterList = new Dictionary<string, List<CharacterEntity>>()
				{
					{ data.EventCircleActorName, finalCharacters }
				};
				var eventCircle = Module<EventCircleModule>.Instance.CreateEventCircleFromCharacterList(data.triggerEventCircle, characterList);
				

				eventCircle.transform.position = finalCharacters[0].Position;
				
				eventCircle.descriptionI18n = data.EventCircleDescriptiOnoverWride;
				
				// Recording the circle here is what makes the earlier ProtestListDic check block a
				// second circle for this event.
				ProtestListDic.Add(data.Id, eventCircle);
				
				if(data.SetPorperty != null)
				{
					foreach (var knowledge in data.SetPorperty)
					{
						eventCircle.porperty.SetPorperty(knowledge.key, knowledge.memory);
					}
				}
				return true;
			}

			// A false result stops and forgets this event's protest circle if one exists; a
			// failing Stop is logged and the entry is still removed.
			if (!ProtestListDic.Remove(data.Id, out var eventCircle2))
			{
				return false;
			}
			try
			{
				eventCircle2.Stop();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
			return false;
		}

		public void OnUpdate(float dt)
		{
			if (lerpAveTime > 0)
			{
				lerpAveTime -= Time.deltaTime;
			}
			// While the current interval is 放学后, every circle in ProtestList is stopped on each
			// frame the list is non-empty.
			if (Module<SchoolTimeIntervalModule>.Instance.currentInterval == SchoolTimeInterval.放学后 && ProtestList.Count > 0)
			{
				foreach (var eventCircleInstance in ProtestList)
				{
					eventCircleInstance.Stop();
				}
			}
			// Listeners receive the shared changedGuid set, which is cleared right after they
			// return, so they must copy any ids they want to keep.
			if (modifyerIsChanged)
			{
				OnModifyerChanged?.Invoke(changedGuid);
				modifyerIsChanged = false;
				changedGuid?.Clear();
			}
		}

		/// <summary>
		/// Unregisters the removed character from each modifier id it holds, which also queues
		/// those ids for the next event check.
		/// </summary>
		protected override void OnRemoveCharacterEntity(CharacterEntity entity)
		{
			base.OnRemoveCharacterEntity(entity);

			if (entity.CharacterInfo.satisfactionModifyer == null)
				return;
			foreach (var satisfactionPair in entity.CharacterInfo.satisfactionModifyer)
			{
				UnregisterSatisfactionModifyer(satisfactionPair.Key, entity);
			}
		}

		/// <summary>
		/// A new archive keeps the defaults. Otherwise the saved average becomes the lerp start and
		/// the countdown is set to the full 20 seconds, or to 0 when the data is empty, so Ave is
		/// live at once.
		/// </summary>
		void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
		{
			if(archiveContext.IsNewArchive)
				return;
			var data = archiveContext.GetData<SatisfactionArchiveData>();
			lerpAve = data.SatisfactionAve;
			lerpAveTime = data.IsEmpty ? 0 : maxLerpAveTime;
		}

		/// <summary>
		/// Writes the student and employee totals, not averages, and the blended Ave;
		/// TeacherSatisfaction receives the employee total, which includes other staff.
		/// </summary>
		void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
		{
			var data = archiveContext.GetData<SatisfactionArchiveData>();
			data.StudentSatisfaction = TotalStudentSatisfaction;
			data.TeacherSatisfaction = TotalEmployeeSatisfaction;
			data.SatisfactionAve = Ave;
		}
	}

	[System.Serializable]
	[ArchiveDataIdentity("Character.Satisfaction")]
	public class SatisfactionArchiveData : ArchiveData
	{
		public float StudentSatisfaction;
		public float TeacherSatisfaction;
		public float SatisfactionAve;
	}
	
	/// <summary>
	/// Lists the modifier asset references and satisfaction events that LoadConfig turns into the
	/// submodule's lookup tables.
	/// </summary>
	[CreateAssetMenu(menuName = "DataTable/Character/SatisfactionSubModuleConfig")]
	public class SatisfactionSubModuleConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig, FrameworkNs.ConfigNs.IBeforeBuildConfig
	{
		public List<SatisfactionModifyerConfigReference> SatisfactionModifyerConfigs = new List<SatisfactionModifyerConfigReference>();

		[I18nText]
        public List<SatisfactionEventConfig> SatisfactionEventList = new List<SatisfactionEventConfig>();
	}
	
	/// <summary>
	/// Names one modifier asset by Path and exposes both Id and Name as keys; LoadConfig indexes
	/// the loaded asset under each.
	/// </summary>
	[Serializable] 
	public struct SatisfactionModifyerConfigReference : IAssetVirtualReference<long> ,IAssetVirtualReference<string>
	{
		public long Id;
		string IAssetVirtualReference.VirtualPath => Path;
		public string Path;
		long IAssetVirtualReference<long>.Key => Id;
		string IAssetVirtualReference<string>.Key => Name;
		public string Name;
	}
}
