/*
 * Runs the speech mini-game and keeps track of which speech topics are unlocked. On load it builds
 * lookup tables from its config: desk theme counts, states, and topic unlock flags. The archive
 * stores only the unlocked topic ids. StartSpeech picks the best desk and plays its speech event
 * circle. When the circle starts, OnEventCircleStart enters the cutscene, places the principal,
 * assistant, students and teachers, and makes them dio. When the circle ends, OnEventCircleEnd
 * undoes this. Both handlers share the current desk, circle, attendee and dio state and the saved
 * camera zoom, so a speech must start before it ends.
 */
using System;
using System.Linq;
using UnityEngine;
using Helpers2;
using System.Collections.Generic;
using Zennerix;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.DialogueNs;
using Zennerix.MissionSystem;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    	/// <summary>
    	/// 演讲模块。
    	/// </summary>
    	public class SpeechModule : Module<SpeechModule>, IArchiveableModule
    	{
    		
    		private SpeechModuleConfig speechModuleConfig;
    		
    		
    		/// <summary>
    		/// 状态字典。
    		/// </summary>
    		public readonly Dictionary<SpeechStateID, SpeechState> stateDict = new Dictionary<SpeechStateID, SpeechState>();
    		
    		
    		/// <summary>
    		/// OnLoad adds a false entry for every topic under any theme, then sets the config's
    		/// unlocked topics to true; unlocking and archive loading only change keys that already
    		/// exist.
    		/// </summary>
    		public readonly Dictionary<MissionID, bool> topicUnlockDict = new Dictionary<MissionID, bool>();
    		/// <summary>
    		/// Maps a desk furniture id to the number of speech themes that desk offers; filled
    		/// from config in OnLoad.
    		/// </summary>
    		private readonly Dictionary<long, int> furnitureThemeCountDict = new Dictionary<long, int>();
    		
    		public SpeechModuleConfig SpeechModuleConfig
    		{
    			get => this.speechModuleConfig;
    		}
    		
    		
    		/// <summary>
    		/// 获取当前可用的话题数量。
    		/// </summary>
    		public int availableThemeCount { get; private set; } = 1;
    		
    		
    		/// <summary>
    		/// Length in seconds of the black-screen fade; the speech panel appears and skipping is
    		/// enabled after this delay, and EndCutscene splits it into thirds.
    		/// </summary>
    		private const float blackTime = 3;
    		/// <summary>
    		/// Only the first speech records the actor-point transforms; later speeches restore
    		/// them from that record.
    		/// </summary>
    		private bool firstTime = true; // 是否是首次演讲
    		
    		
    		
    		/// <summary>
    		/// 当前的演讲桌
    		/// </summary>
    		private ProjectSchoolNs.WorldNs.FurnitureInstance currentDesk; // 当前的演讲桌
    		
    		
    		
    		/// <summary>
    		/// 当前的演讲EventCircle。
    		/// </summary>
    		private EventCircle.EventCircleInstanceV2 currentEventCircle; // 当前的演讲EventCircle
    		
    		
    		 /// <summary>
    		 /// Holds each attendee's isDio value from before the speech so it can be restored at
    		 /// the end; its keys also become allAttendees.
    		 /// </summary>
    		 private readonly Dictionary<CharacterEntity, bool> wasDio = new Dictionary<CharacterEntity, bool>();// 是否曾经dio了
    		private Zennerix.CharacterSystem.CharacterEntity[] allAttendees; // 所有参与演讲的角色
    		
    		/// <summary>
    		/// 存储Actor的原始位置和旋转信息。
    		/// </summary>
    		private readonly List<(Vector3 position, Quaternion rotation)> originalActorTransforms = new List<(Vector3 position, Quaternion rotation)>();
    		
    		
    		
    		/// <summary>
    		/// 演讲结束事件。
    		/// </summary>
    		public event System.Action OnSpeechEnd;
    		/// <summary>
    		/// Raised only through NotifySpeechCompleted; unlike OnSpeechEnd, it is never cleared
    		/// here.
    		/// </summary>
    		public event System.Action OnSpeechCompleted;
    		
    		/// <summary>
    		/// Created once and reused; its OnSkip is replaced each time a speech starts.
    		/// </summary>
    		private SkipHandle skipHandle;
    		/// <summary>
    		/// Camera zoom saved in StartCutscene and restored in EndCutscene.
    		/// </summary>
    		private int oldZoom;
    		
    		protected override void OnLoad()
    		{
    			base.OnLoad();
    			speechModuleConfig = GetConfig<SpeechModuleConfig>();
    			
    			foreach (var c in speechModuleConfig.furnitureSpeechThemeCounts)
    			{
    				// A later entry with the same furniture id overwrites an earlier one.
    				furnitureThemeCountDict[c.furnitureID] = c.count;
    			}
    			
    			foreach (var state in speechModuleConfig.states)
    			{
    				stateDict[state.id] = state;
    			}
    			
    			foreach (var theme in speechModuleConfig.themes)
    			{
    				foreach (var topic in theme.topics)
    				{
    					// Add throws if a topic appears twice across themes, so topic ids must be
    					// unique in the config.
    					topicUnlockDict.Add(topic, false);
    				}
    			}
    			
    			foreach (var unlockedTopic in speechModuleConfig.unlockedTopics)
    			{
    				// The indexer is used, so an unlocked topic that is in no theme still gets a
    				// key here.
    				topicUnlockDict[unlockedTopic] = true;
    			}
    		}
    		
    		/// <summary>
    		/// 解锁话题。
    		/// </summary>
    		public void UnlockTopic([ProjectSchoolNs.MissionNs.MissionSelector] long topic)
    		{
    			// A topic is unlocked only if it is known, still locked, and resolves to a mission
    			// graph; otherwise, even when it is already unlocked, only an error is logged.
    			if (this.topicUnlockDict.TryGetValue(topic, out var unlocked) && !unlocked && Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.TryGetMissionGrphAsset(topic, out var missionGrph))
    			{
    				this.topicUnlockDict[topic] = true;
    				CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("key演讲话题", "演讲话题"), Framework.I18nMgr.GetFormartText("key解锁演讲话题", "解锁演讲话题：{0}", missionGrph.GetMissionName()), AssetNs.SpriteTable.GetSprite("Message_ExclamationMark"), null, null, 5f);
    			}
    			else
    			{
    				UnityEngine.Debug.LogError($"无效的演讲话题 {topic}");
    			}
    		}
    		
    		public void UnlockAllTopics()
    		{
    			foreach (var missionId in topicUnlockDict.Keys.ToArray())
    			{
    				topicUnlockDict[missionId] = true;
    			}
    		}
    		
    		
    		/// <summary>
    		/// 检查当前是否可以开始演讲。
    		/// </summary>
    		public bool CheckCanSpeech()
    		{
    			// Always returns true, so this check never blocks StartSpeech.
    			return true;
    		}
    		
    		
    		/// <summary>
    		/// 开始演讲。
    		/// </summary>
    		public bool StartSpeech(MissionGrph mission)
    		{
    			// Runs before any check, so the music lock is released even when no speech starts.
    			Singleton<AudioNs.BGMManager>.Instance.RemoveStateChangeLocker(this);
    			if (!CheckCanSpeech())
    			{
    				return false;
    			}
    			
    			// 如果有可用的演讲桌，将演讲桌设置为当前演讲桌
    			using (CollectionPool.GetCollectionScope(out List<ProjectSchoolNs.WorldNs.FurnitureInstance> list))
    			{
    				// Fills the pooled list with every placed furniture of type 1301; the list
    				// returns to the pool when the using scope ends.
    				Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeList(new FurnitureTypeSelectorV2() { FurnitureTypeID = 1301 }, list);
    				
    				if (!list.Any())
    				{
    					return false;
    				}
    				
    				// Only desks whose object exists and holds an event circle, active or not,
    				// qualify; among those the highest furniture level wins.
    				var targetFurniture = list.Where(s => (bool)s.Furnitureinstance && (bool)s.Furnitureinstance.GetComponentInChildren<EventCircle.EventCircleInstanceV2>(true))
    					.MaxOneWithGC(f => f.furniture.Level);
    				if (targetFurniture != null)
    				{
    					if (furnitureThemeCountDict.TryGetValue(targetFurniture.furniture.Id, out int themeCount))
    					{
    						// A configured count of 0 or less is raised to 1, so a count of 3
    						// stays 3 and a count of 0 becomes 1.
    						availableThemeCount = Mathf.Max(1, themeCount);
    					}
    					else
    					{
    						availableThemeCount = 1;
    					}
    					
    					// Passes false, so the circle's opening timeline plays at normal speed.
    					StartSpeech(targetFurniture, mission, false);
    					return true;
    				}
    				else
    				{
    					return false;
    				}
    			}
    		}
    		
    		
    		public void StartSpeech()
    		{
    			// If the lookup fails, mission is null: a desk is still searched and the theme
    			// count is set, but the private overload then logs an error and plays nothing.
    			Module<ProjectSchoolNs.MissionNs.MissionModule>.Instance.TryGetMissionGrphAsset(5248888467805362811, out MissionGrph mission);
    			StartSpeech(mission);
    		}
    		
    		void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
    		{
    			var archiveData = archiveContext.GetData<SpeechModuleArchiveData>();
    			// Ids no longer in the topic table are ignored; a save can only add unlocks and
    			// never relocks a topic the config unlocks.
    			if (archiveData.unlockedTopics != null)
    			{
    				foreach (var id in archiveData.unlockedTopics)
    				{
    					if (topicUnlockDict.ContainsKey(id))
    					{
    						topicUnlockDict[id] = true;
    					}
    				}
    			}
    		}
    		void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
    		{
    			var archiveData = archiveContext.GetData<SpeechModuleArchiveData>();
    			// Only unlocked ids are written; locked topics start locked again from config on
    			// the next load.
    			archiveData.unlockedTopics = topicUnlockDict.Where(pair => pair.Value).Convert(m => m.Key.id).ToArray();
    		}
    		
    		public void NotifySpeechCompleted()
    		{
    			OnSpeechCompleted?.Invoke();
    		}
    		
    		
    		private void StartSpeech(WorldNs.FurnitureInstance desk, MissionGrph speechDarft, bool skipStartAnime)
    		{
    			// The Unity object check catches both a null and a destroyed mission asset.
    			if (!speechDarft)
    			{
    				UnityEngine.Debug.LogError("演讲任务为空");
    				return;
    			}
    			
    			Singleton<AudioNs.BGMManager>.Instance.PlayGamePlayMute();
    			Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.PlaySchoolSong();
    			// This music lock is removed in OnEventCircleEnd or at the next StartSpeech call.
    			Singleton<AudioNs.BGMManager>.Instance.AddStateChangeLocker(this);
    			
    			// 改变当前的楼层
    			Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(desk.pos.y, true);
    			
    			// Kept so OnEventCircleStart can read the desk's facing.
    			currentDesk = desk;
    			var eventCircles = desk.Furnitureinstance.GetComponentsInChildren<EventCircle.EventCircleInstanceV2>(true);
    			foreach (var item in eventCircles)
    			{
    				// If several child circles have the speech type, the last one found is used.
    				if (item.eventCircleType == EventCircle.EventCircleType.speech)
    				{
    					currentEventCircle = item;
    				}
    			}
    			if (currentEventCircle == null)
    			{
    				UnityEngine.Debug.LogError("演讲事件圈为空");
    				return;
    			}
    			
    			// 注册优先级
    			Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.RegisterPriorityReason("speech", 50f);
    			
    			// 设置演讲数据
    			currentEventCircle.onStartPlay += OnEventCircleStart;
    			// Each handler unsubscribes itself when it runs, so every speech adds one
    			// subscription of each.
    			currentEventCircle.onEndPlay += OnEventCircleEnd;
    			currentEventCircle.mission = speechDarft;
    			// 开启事件圈
    			currentEventCircle.gameObject.SetActive(true);
    			currentEventCircle.Play();
    			
    			if (skipStartAnime)
    			{
    				// Skipping the opening steps the timeline from its current time to its end at
    				// 30 steps per second; with 2 s left it makes 60 evaluations, the last at
    				// start + 59/30 s.
    				var playableDirector = currentEventCircle.director;
    				double end = playableDirector.duration;
    				double start = playableDirector.time;
    				double remaining = end - start;
    				for (int frame = 0; frame < remaining * 30; frame++)
    				{
    					playableDirector.time = start + frame / 30f;
    					playableDirector.Evaluate();
    				}
    			}
    		}
    		
    		private void OnEventCircleStart()
    		{
    			// One-shot handler: it removes itself so a later replay of the circle does not run
    			// this setup twice.
    			currentEventCircle.onStartPlay -= OnEventCircleStart;
    			var actors = currentEventCircle.Actors;
    			// Aligns the circle with the desk's direction before the actors are placed.
    			currentEventCircle.SetData(new PlaceFinderTools.Place() { dir = currentDesk.dir }, null, null);
    			
    			// 记录Actor初始化的位置和旋转
    			if (firstTime)
    			{
    				firstTime = false;
    				// Indices 0 to 3 are the groups filled below (principal, assistant, students,
    				// teachers), so the circle needs at least four actor groups.
    				for (var i = 0; i < 4; i++)
    				{
    					var actor = actors[i];
    					actor.GenAgentList();
    					if (i > 1)
    					{
    						actor.actorPoint.localPosition += new Vector3(0f, 0, 0);
    					}
    					var actorPointPosition = actor.actorPoint.localPosition;
    					var actorPointRotation = actor.actorPoint.localRotation;
    					originalActorTransforms.Add((actorPointPosition, actorPointRotation));
    				}
    				
    			}
    			else
    			{
    				// 如果不是第一次演讲，重置Actor位置
    				for (int i = 0; i < originalActorTransforms.Count; i++)
    				{
    					// The transform recorded for actor i on the first speech is put back on
    					// actor i.
    					var (originalPosition, originalRotation) = originalActorTransforms[i];
    					currentEventCircle.Actors[i].actorPoint.localPosition = originalPosition;
    					currentEventCircle.Actors[i].actorPoint.localRotation = originalRotation;
    				}
    			}
    			
    			// Placement is set up only after the actor points are back in their recorded
    			// spots.
    			currentEventCircle.SetupEventCirclePlace();
    			currentEventCircle.transform.localPosition = new Vector3(0, 0, 0);
    			// 修改背景
    			StartCutscene();
    			// 生成UI
    			var go = UnityEngine.Object.Instantiate(Zennerix.ObjectTable.GetUIData(nameof(SpeechPanel)), Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.GetLayerTransform(UILayer.TopUI));
    			go.transform.SetAsLastSibling();
    			currentEventCircle.porperty.SetPorperty(nameof(SpeechPanel), SpeechPanel.Instance);
    			// The panel stays hidden until the delayed task below shows it after blackTime.
    			go.SetActive(false);
    			SpeechPanel.Instance.StartSpeech(currentEventCircle);
    			if (skipHandle == null)
    			{
    				skipHandle = new SkipHandle();
    			}
    			skipHandle.SkipTime = 0.5f;
    			// The skip action destroys this speech's panel if it still exists and stops the
    			// circle.
    			skipHandle.OnSkip = () =>
    			{
    				if (go)
    				{
    					Helpers.DestroySelf(go);
    				}
    				if (currentEventCircle)
    				{
    					currentEventCircle.Stop();
    				}
    			};
    			// Skipping stays off during the fade and is turned on by the delayed task.
    			skipHandle.Enable = false;
    			Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.RegisterSkip(skipHandle);
    			
    			SingletonMonoBehaviour<Zennerix.TaskRunner>.Instance.RunDelayTask(blackTime, true, () =>
    			{
    				skipHandle.Enable = true;
    				if (go)
    				{
    					go.SetActive(true);
    				}
    			});
    			
    			
    			
    			// 现场生成演讲人
    			// 校长
    			Zennerix.CharacterSystem.CharacterEntity principal = Module<PresidentModule>.Instance.President;
    			
    			actors[0].TryAddActor(principal);
    			// 助理
    			var assistant = Module<AssistantModule>.Instance.Assistant;
    			// The assistant joins group 1 only if one exists and has not been destroyed.
    			if (assistant != null && !assistant.isDestroy)
    			{
    				actors[1].TryAddActor(assistant);
    			}
    			
    			var students = Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule.studentList;
    			foreach (var student in students)
    			{
    				if (student.IsSleep)
    				{
    					continue;
    				}
    				var actor = actors[2];
    				actor.TryAddActor(student);
    				// The loop stops once the student group reaches minMaxCount.y; with y = 10,
    				// the tenth student added ends it.
    				if (actor.characterCount >= actor.minMaxCount.y)
    				{
    					break;
    				}
    			}
    			
    			var teachers = Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.TeacherSubModule.teacherList;
    			foreach (var teacher in teachers)
    			{
    				// The principal and assistant already fill groups 0 and 1, so they are kept
    				// out of the teacher group.
    				if (teacher == principal || teacher == assistant)
    				{
    					continue;
    				}
    				var actor = actors[3];
    				actor.TryAddActor(teacher);
    				if (actor.characterCount >= actor.minMaxCount.y)
    				{
    					break;
    				}
    			}
    			
    			// Cleared first so the map holds only this speech's attendees.
    			wasDio.Clear();
    			foreach (var actor in actors)
    			{
    				foreach (var agent in actor.agentList)
    				{
    					var character = agent.Character;
    					if (character != null)
    					{
    						// 开启dio（主要是为了免疫负面情绪）
    						wasDio[character] = character.isDio;
    						// The old value is stored before it is overwritten, so
    						// OnEventCircleEnd can put it back.
    						character.isDio = true;
    						
    						character.SetPosition(agent.position);
    						character.SetRotation(agent.rotationY);
    						character.SetVisable(true);
    						// Each attendee is moved to its agent slot and rotation, made visible
    						// and unpaused.
    						character.isLogicPause = false;
    					}
    				}
    			}
    			
    			
    			// Taken from the map's keys, so a character in several slots is listed only once.
    			allAttendees = wasDio.Keys.ToArray();
    			Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.HideAllCharacterSpecialBagItem(allAttendees);
    		}
    		
    		private void OnEventCircleEnd()
    		{
    			Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.UnregisterSkip(skipHandle);
    			Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.StopSchoolSong();
    			Singleton<AudioNs.BGMManager>.Instance.RemoveStateChangeLocker(this);
    			Singleton<AudioNs.BGMManager>.Instance.PlaySeason();
    			
    			currentEventCircle.onEndPlay -= OnEventCircleEnd;
    			// If the circle object is already inactive, only the skip, music and subscription
    			// are undone; dio flags, the cutscene and OnSpeechEnd are left untouched.
    			if (!currentEventCircle.gameObject.activeSelf)
    			{
    				return;
    			}
    			
    			foreach (var (npc, dio) in wasDio)
    			{
    				npc.isDio = dio;
    			}
    			wasDio.Clear();
    			
    			// 恢复背景
    			EndCutscene();
    			currentEventCircle.gameObject.SetActive(false);
    			
    			// 取消优先级
    			Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.UnregisterPriorityReason("speech");
    			
    			OnSpeechEnd?.Invoke();
    			// Cleared after it is raised, so subscribers hear about this one speech and must
    			// subscribe again for the next.
    			OnSpeechEnd = null;
    			if (allAttendees != null)
    			{
    				foreach (var attendee in allAttendees)
    				{
    					// Each attendee is logged back into attendance and has its behaviours
    					// cleared.
    					Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.AttendanceLogin(attendee);
    					attendee.ClearAllBehaviour();
    				}
    			}
    		}
    		private void StartCutscene()
    		{
    			Module<CutsceneModule>.Instance.CutsceneCameraControl.Init(Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl);
    			Module<CutsceneModule>.Instance.CutsceneCameraControl.SetOrthographic(false);
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.RegisterControl(Module<CutsceneModule>.Instance.CutsceneCameraControl);
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.AllowDrag = false;
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.AllowRotate = false;
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.AllowZoom = false;
    			// The zoom is saved before being forced to 1, so EndCutscene can restore it.
    			oldZoom = Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.Zoom;
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.Zoom = 1;
    			Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapSelecterSubModule.Disable(true);
    			
    			SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(BackGroundManager.BackGroundType.BlackScreen, false, blackTime);
    			// Both background changes take blackTime, the same delay the panel waits before it
    			// appears.
    			SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(BackGroundManager.BackGroundType.FilmBorder, true, blackTime);
    			UI_Main.Instance.SetMainUIVisible(false, true);
    			UI_Main.Instance.HideAllMainPanel();
    			UI_Main.Instance.SetMissionAndSoftMessageUIVisible(false);
    			UI_Main.Instance.SceneUIRoot.gameObject.SetActive(false);
    			Module<UIModule>.Instance.isCutSceneNew = true;
    			var mapModule = Module<ProjectSchoolNs.WorldNs.MapModule>.Instance;
    			mapModule.mapFieldModule.Hide();
    			GlobalToolsModule.instance.StopActiveBuilder();
    			// Pops every UI state above the top main state.
    			if (UI_Main.Instance.UITopSSM.currentState != UI_Main.Instance.UITopSSM.TopMainState)
    			{
    				UI_Main.Instance.UITopSSM.PopAllStates();
    			}
    			Module<SceneIconModule>.Instance.visibleLayer = SceneIconLayer.Default;
    			// Game time stops during the speech; EndCutscene sets the speed to 1, not to
    			// whatever speed was in use before.
    			Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.SetTimeSpeed(0);
    		}
    		private void EndCutscene()
    		{
    			// LoadingPanel销毁时CameraModule.Instance == null
    			if (Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance?.MainControl == null)
    			{
    				return;
    			}
    			
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.UnregisterControl(Module<CutsceneModule>.Instance.CutsceneCameraControl);
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.AllowDrag = true;
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.AllowRotate = true;
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.AllowZoom = true;
    			Module<ProjectSchoolNs.CameraNs.CameraModule>.Instance.MainControl.Zoom = oldZoom;
    			Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapSelecterSubModule.Enable();
    			
    			// Camera and map selection are restored before this check, so they come back even
    			// when the background manager is gone, while the UI and time speed do not.
    			if (!SingletonMonoBehaviour<BackGroundManager>.Instance)
    			{
    				return;
    			}
    			SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(BackGroundManager.BackGroundType.FilmBorder, false, blackTime / 3);
    			// With blackTime 3, the film border changes over 1 s and the black screen over 2
    			// s.
    			SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(BackGroundManager.BackGroundType.BlackScreen, false, blackTime / 3 * 2);
    			UI_Main.Instance.SetMainUIVisible(true, false);
    			UI_Main.Instance.SetMissionAndSoftMessageUIVisible(true);
    			UI_Main.Instance.SceneUIRoot.gameObject.SetActive(true);
    			Module<UIModule>.Instance.isCutSceneNew = false;
    			Module<SceneIconModule>.Instance.visibleLayer = SceneIconLayer.All;
    			Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.SetTimeSpeed(1);
    		}
    		/// <summary>
    		/// Wraps a mission id so topic tables can be keyed by it; the implicit conversions let
    		/// a plain long be used for lookups, as in UnlockTopic.
    		/// </summary>
    		public struct MissionID
    		{
    			[ProjectSchoolNs.MissionNs.MissionSelector] public long id;
    			
    			public MissionID(long id)
    			{
    				this.id = id;
    			}
    			
    			public override int GetHashCode()
    			{
    				// Hashes like the wrapped long, so equal ids land in the same bucket.
    				return this.id.GetHashCode();
    			}
    			
    			public static implicit operator long(MissionID id)
    			{
    				return id.id;
    			}
    			
    			public static implicit operator MissionID(long id)
    			{
    				return new MissionID(id);
    			}
    		}
    	}
    	[Serializable]
    	[ArchiveDataIdentity("SpeechData")]
    	public class SpeechModuleArchiveData : FrameworkNs.ArchiveNs.ArchiveData
    	{
    		/// <summary>
    		/// OnLoadArchive accepts a null array and then unlocks nothing.
    		/// </summary>
    		public long[] unlockedTopics;
    	}
    	
    	public class UnlockSpeechTopicEvent : GameEvent
    	{
    		[ProjectSchoolNs.MissionNs.MissionSelector]
    		public long topic;
    		
    		public override void Invoke()
    		{
    			Module<SpeechModule>.Instance.UnlockTopic(this.topic);
    		}
    	}
    	
    	[Serializable]
    	public class StartSpeechEvent : GameEvent
    	{
    		public MissionGrph mission;
    		public override void Invoke()
    		{
    			// The bool result is ignored, so a missing desk ends this event without any
    			// message.
    			Module<SpeechModule>.Instance.StartSpeech(mission);
    		}
    	}
    	
    	[CreateAssetMenu(fileName = nameof(SpeechModuleConfig), menuName = "DataTable/MiniGame/Speech/SpeechModuleConfig")]
    	public class SpeechModuleConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig, FrameworkNs.ConfigNs.IBeforeBuildConfig
    	{
    		[I18nText(true)]
    		public SpeechTheme[] themes;
    		[I18nText(true)]
    		public SpeechState[] states;
    		[ProjectSchoolNs.MissionNs.MissionSelector]
    		public long[] unlockedTopics;
    		/// <summary>
    		/// Read into the furniture theme count table in OnLoad; desks not listed offer one
    		/// theme.
    		/// </summary>
    		public FurnitureSpeechThemeCount[] furnitureSpeechThemeCounts;
    	}
    	
    	[Serializable]
    	public class SpeechTheme
    	{
    		public SpeechThemeType type;
    		[I18nText(true)]
    		public SpeechOption button;
    		[ProjectSchoolNs.MissionNs.MissionSelector]
    		public long themeSubMission;
    		[ProjectSchoolNs.MissionNs.MissionSelector]
    		public long[] topics;
    	}
    	
    	[Serializable]
    	public class SpeechState
    	{
    		/// <summary>
    		/// Key into stateDict; a repeated id overwrites the earlier state.
    		/// </summary>
    		public SpeechStateID id;
    		public I18nText nameI18n;
    		
    		public Type type;
    		public Sprite icon;
    		public Color color = Color.black;
    		public CustomTimeAssets clip;
    		public DialogueConfig dialogue;
    		[FMODUnity.EventRef]
    		public string SFX;
    		
    		public enum Type
    		{
    			initial,special,
    		}
    	}
}
