/*
 * Tracks one dispatch of a character team to a map target, from start through an optional
 * waiting-for-dispose stage to its end and close. The constructor copies the team and calls
 * StartDispatch. StartDispatch opens the target event's graph mission, links the task, team and
 * reward collections into it under named keys, registers a reminder, and blocks the behaviour of
 * members who are not teachers. A saved game rebuilds the task through the JSON constructor,
 * property setters and OnLoad, which re-links it to the reopened mission. Closing the mission runs
 * EndDispatch, which releases the team and audio. CloseDispatch, called directly or from the
 * reward panel, then updates the target and removes the task from the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CharacterBehaviour;
using FrameworkNs;
using FrameworkNs.MiniGameNs.Dispatch;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.DispatchSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.RemindNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Sirenix.OdinInspector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProjectSchoolNs.AudioNs;
using System.Runtime.Serialization;
using FrameworkNs.UtilitiesNs;
using Helpers2;

namespace ProjectSchoolNs.DispatchNs
{
    /// <summary>
    /// Only members marked JsonProperty are saved; point comes back through the private targetID
    /// property, and Dispatchers comes back from the mission's property store in OnLoad.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DispatchTask
    {
        /// <summary>
        /// Keys under which the task, the lead member and the whole team are linked into the
        /// mission's property store; GetTask and GetDispatchers read back with the same keys.
        /// </summary>
        public const string dispatchTaskKey = "DispatchTask";
        public const string dispatcheeKey = "派遣队";
        public const string dispatcheesKey = "派遣队s";

        #region Serialize
        [JsonProperty]
        public DispatchTaskState state;
        /// <summary>
        /// Not saved directly: targetID stores its id, and on load an unknown id leaves point null,
        /// which OnLoad rejects.
        /// </summary>
        public DispatchTarget point;
        public List<CharacterEntity> Dispatchers;
        [JsonProperty]
        public int CurrentStepPoint;
        [JsonProperty]
        public float CurrentStepPointProgress;
        [JsonProperty]
        public float traveledDistance;
        [JsonProperty]
        public bool isPoint;
        [JsonProperty]
        public bool isFirst = true;
        /// <summary>
        /// These collections are readonly, so the instances linked into the mission stay the same
        /// for the task's life. OnLoad re-registers effects and items but not addionalCharacters.
        /// </summary>
        readonly internal List<I_Effect> effects = new List<I_Effect>();
        readonly internal Dictionary<GameItem, int> items = new Dictionary<GameItem, int>();
        readonly internal List<CharacterEntity> addionalCharacters = new List<CharacterEntity>();
        [JsonProperty]
        public float speed = 1;
        public static DispatchTask GetTask(MissionGrph mission) => mission.porperty.GetPorpertyValue<DispatchTask>(dispatchTaskKey);
        public static List<CharacterEntity> GetDispatchers(MissionGrph mission) => mission.porperty.GetPorpertyValue<List<CharacterEntity>>(dispatcheesKey);
        #endregion
        [JsonConstructor]
        public DispatchTask()
        {

        }
        /// <summary>
        /// The list is copied with ToList, so later changes to the caller's list do not touch the
        /// team. The state moves from WaitingStart to Dispatching within this call. The team needs
        /// at least one member, because StartDispatch reads Dispatchers[0].
        /// </summary>
        public DispatchTask(DispatchTarget point, List<CharacterEntity> dispatchers, float speed = 1)
        {
            state = DispatchTaskState.WaitingStart;
            this.point = point;
            Dispatchers = dispatchers.ToList();
            this.speed = speed;
            StartDispatch();
        }
        /// <summary>
        /// Set by SetDispose, then run and cleared by Dispose.
        /// </summary>
        public System.Action CurrentDispose;
        public System.Action OnTaskStart;
        public System.Action OnTaskDisposeStart;
        public System.Action OnTaskDisposeEnd;
        public System.Action OnTaskEnd;
        public System.Action<float> OnProgressChanged;
        public GameItem unlockedItem;
        public FMOD.Studio.EventInstance movingAudio;
        public DispatchReminder reminder { get; private set; }
        public bool needOpenDispatchPanel { get; private set; }
        public DispatchEventV2 Event => point.CurrentEvent;
        [JsonProperty]
        public string classID;
        public Class _class { get; private set; }

        [JsonProperty]
        public long classOrgID
        {
            // Returns 0 when no class is set; the setter treats 0 as having no organization id.
            get => _class ? _class.Id : 0;
            set
            {
                // A nonzero id is resolved only when the map module reports that loading is
                // complete. The lambda captures the id and passes the organization to SetClass,
                // where a non-Class organization becomes null through the as cast. Exceptions are
                // logged, not rethrown.
                if (value != 0)
                {
                    Module<MapModule>.Instance.OnLoadMapCompelete += () =>
                    {
                        try
                        {
                            if (Module<OrganizationModule>.Instance.OrganizationDict.TryGetValue(value, out var org))
                            {
                                SetClass(org as Class);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    };
                    return;
                }
                // Fallback for saves that carry only the string classID and no class yet: the
                // string is converted to an Int64 id, and classID is cleared so later saves carry
                // only classOrgID.
                if (!_class && !string.IsNullOrEmpty(classID))
                {
                    var orgId = Utilities.ConvertGuid2Int64(classID);
                    classID = null;
                    Module<MapModule>.Instance.OnLoadMapCompelete += () =>
                    {
                        try
                        {
                            if (Module<OrganizationModule>.Instance.OrganizationDict.TryGetValue(orgId, out var org))
                            {
                                SetClass(org as Class);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    };
                }
            }
        }
        /// <summary>
        /// The constructor leaves hp at 0 until StartDispatch sets 100; a loaded task uses its
        /// saved hp.
        /// </summary>
        public bool failed => hp <= 0;
        [JsonProperty]
        public float hp = 0;
        [JsonProperty]
        long targetID
        {
            // The getter needs point to be set when the task is saved.
            get => point.id;
            set => point = Module<DispatchModule>.Instance.siteDict.GetValueOrDefault(value) as DispatchTarget;
        }
        public MissionGrph missionInstance;
        public BaseDipstchProgress DipstchProgress;
        /// <summary>
        /// Returns true only when the target, its event, the mission and exactly one active
        /// progress node are found and the team is valid. Every failure after the mission is found
        /// closes that mission. EndDispatch is not subscribed on those paths, so closing it does
        /// not run the end flow.
        /// </summary>
        public bool OnLoad()
        {
            if (!point)
            {
                Debug.LogError($"读档后找不到派遣点");
                return false;
            }
            if (!point.CurrentEvent)
            {
                Debug.LogError($"读档后没有事件{point.GetName()}", point);
                return false;
            }
            if (!Module<MissionModule>.Instance.TryGetOpenedOrActiveMissionByInstanceId(missionInstanceID, out var mission))
            {
                Debug.LogError($"派遣存档错误: {point.CurrentEvent.name} 没有mission");
                return false;
            }
            missionInstance = mission as MissionGrph;
            long dispatchProgressId = -1;
            DipstchProgress = null;
            bool corrupted = false;
            // A progress node with a nonzero savingState counts as active. A second active node,
            // or a node whose id equals the previous progress node's id, marks the save corrupted.
            foreach (var node in missionInstance.nodes)
            {
                if (node is BaseDipstchProgress progress)
                {
                    if (dispatchProgressId == progress.NodeId)
                    {
                        Debug.LogError($"派遣存档错误: {missionInstance.name} DispatchProgress id重复");
                        corrupted = true;
                        break;
                    }
                    dispatchProgressId = progress.NodeId;
                    if (progress.savingState != 0)
                    {
                        if (DipstchProgress)
                        {
                            Debug.LogError($"派遣存档错误: {missionInstance.name}");
                            corrupted = true;
                            break;
                        }
                        DipstchProgress = progress;
                    }
                }
            }
            if (!corrupted)
            {
                // No active progress node is logged here and falls through to closing the mission.
                if (DipstchProgress == null)
                {
                    Debug.LogError($"派遣存档错误: {missionInstance.name}");
                }
                else
                {
                    // The team comes from the mission's property store, not from this object's
                    // save data; null entries are dropped before validation.
                    Dispatchers = missionInstance.porperty.GetPorpertyValue<List<CharacterEntity>>(dispatcheesKey);
                    Dispatchers.RemoveAll(ce => ce == null);
                    // The class check is skipped because _class is only assigned later, from the
                    // map load-complete callback.
                    if (Dispatchers.Count > 0 && ValidateMembers(false))
                    {
                        state = DispatchTaskState.Dispatching;
                        point.currentActiveTask = this;
                        missionInstance.porperty.SetPorperty(dispatchTaskKey, this);
                        missionInstance.porperty.SetPorperty("effect list", effects);
                        missionInstance.porperty.SetPorperty("item list", items);
                        missionInstance.OnMissionClose += EndDispatch;
                        // Repeats the registration in StartDispatch, but here only members with
                        // IsAttendance get the blocking behaviour and join allDispatchers, and
                        // IsInDispatch is restored.
                        reminder = ObjectTable.GetUIDataInstance("DispatchReminder", UILayer.MiddleUI).GetComponent<DispatchReminder>();
                        reminder.SetData(this);
                        Module<RemindModule>.Instance.AddReminder(reminder);
                        foreach (var item in Dispatchers)
                        {
                            if (item.Job is Teacher)
                            {
                                continue;
                            }
                            item.IsInDispatch = true;
                            if (item.IsAttendance)
                            {
                                item.AddBehaviourGroup(Module<DispatchModule>.Instance.DispatcherBlockBehaviour);
                                Module<DispatchModule>.Instance.allDispatchers.Add(item);
                            }
                        }
                        // The team is not empty here, because an empty team is rejected above.
                        point.dispatcherIcon.portraitImage.sprite = Dispatchers[0].CharacterInfo.Icon;
                        // Progress resumes only after the task, reminder and team state are
                        // rebuilt.
                        DipstchProgress.ResumeAfterLoading();
                        return true;
                    }
                }
            }
            Module<MissionModule>.Instance.CloseMission(missionInstance);
            return false;
        }
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            // The mission id is refreshed just before each save; 0 means there was no mission.
            missionInstanceID = missionInstance ? missionInstance.InstanceId : 0;
        }
        [JsonProperty]
        long missionInstanceID;
        public void SetClass(Class _class)
        {
            this._class = _class;
        }
        /// <summary>
        /// The moving audio created here is stopped and released in EndDispatch. The mission opens
        /// only if the event has one, so missionInstance can stay null. hp is reset to 100 after
        /// OnTaskStart runs.
        /// </summary>
        public void StartDispatch()
        {
            point.CurrentEvent.RemoveRedPoint();
            movingAudio = FMODUnity.RuntimeManager.CreateInstance(Module<DispatchModule>.Instance.Config.Audio_Moving);
            state = DispatchTaskState.Dispatching;
            point.currentActiveTask = this;
            if (point.CurrentEvent.mission != null)
            {
                // Dispatchers[0] is linked as the lead member, and the live lists are linked by
                // reference under the keys that OnLoad and GetDispatchers read back.
                missionInstance = Module<MissionModule>.Instance.OpenGraphMission(point.CurrentEvent.mission.MissionId, new MemoryLink[] { new MemoryLink(this, dispatchTaskKey), new MemoryLink(Dispatchers[0], dispatcheeKey), new MemoryLink(Dispatchers, dispatcheesKey), new MemoryLink(effects, "effect list"), new MemoryLink(items, "item list"), new MemoryLink(addionalCharacters, "character list") });
                missionInstance.OnMissionClose += EndDispatch;
            }
            reminder = ObjectTable.GetUIDataInstance("DispatchReminder", UILayer.MiddleUI).GetComponent<DispatchReminder>();
            reminder.SetData(this);
            Module<RemindModule>.Instance.AddReminder(reminder);
            foreach (var item in Dispatchers)
            {
                if (item.Job is Teacher)
                {
                    continue;
                }
                item.AddBehaviourGroup(Module<DispatchModule>.Instance.DispatcherBlockBehaviour);
                Module<DispatchModule>.Instance.allDispatchers.Add(item);
            }
            point.dispatcherIcon.portraitImage.sprite = Dispatchers[0].CharacterInfo.Icon;
            OnTaskStart?.Invoke();
            hp = 100;
        }
        /// <summary>
        /// SetDispose must run first, because CurrentDispose is invoked directly. Afterwards the
        /// state returns to Dispatching and the red point added for the event is cleared.
        /// </summary>
        public void Dispose()
        {
            if (Event != null)
            {
                RedPointManager.Instance.ClearAllRedPoint("DispatchPanel.NewEvent.{0}", Event.DispatchNameI18n.Value);
            }
            state = DispatchTaskState.Dispatching;
            CurrentDispose.Invoke();
            CurrentDispose = null;
            OnTaskDisposeEnd?.Invoke();
        }
        /// <summary>
        /// Moves the task to WaitForDispose. When needTips is set, it adds a red point keyed by the
        /// event's localized name, which Dispose clears.
        /// </summary>
        public void SetDispose(Action CurrentDispose, bool needOpenDispatchPanel, bool needTips)
        {
            this.CurrentDispose = CurrentDispose;
            state = DispatchTaskState.WaitForDispose;
            OnTaskDisposeStart?.Invoke();
            if (Event != null && needTips)
            {
                RedPointManager.Instance.AddUnqiueRedPointPrompt("DispatchPanel.NewEvent.{0}", Event.DispatchNameI18n.Value);
            }
            this.needOpenDispatchPanel = needOpenDispatchPanel;
        }
        public void EndDispatch()
        {
            // Unsubscribing first stops later mission closes from calling this again; the End
            // state check then rejects any repeated call.
            if (missionInstance)
            {
                missionInstance.OnMissionClose -= EndDispatch;
            }
            if (state == DispatchTaskState.End)
            {
                Debug.LogError("重复结束", point);
                return;
            }
            state = DispatchTaskState.End;
            // With no UI module, the task is only marked End; the team, audio and target are left
            // as they are.
            if (Module<UIModule>.Instance == null)
            {
                return;
            }
            // Club match spots close at once; other targets show the reward panel and close when
            // it is applied.
            if (point is BigMapClubMatchSpot)
            {
                CloseDispatch();
            }
            else
            {
                CommonRewardPanel commonRewardPanel = ObjectTable.GetUIDataInstanceComponment<CommonRewardPanel>("", UILayer.TopUI);
                commonRewardPanel.SetData(this);
                commonRewardPanel.OnApply += CloseDispatch;
            }
            // Teachers are skipped here, as they are when the dispatch starts. Other members are
            // woken, unblocked and sent back with the return behaviour.
            point.currentActiveTask = null;
            foreach (var item in Dispatchers)
            {
                if (item.Job is Teacher)
                {
                    continue;
                }
                item.IsInDispatch = false;
                item.SetIsSleep(false);
                item.RemoveBehaviourById(Module<DispatchModule>.Instance.DispatcherBlockBehaviour.Id);
                item.AddBehaviourGroup(Module<DispatchModule>.Instance.DispatcherBackBehaviour);
                Module<DispatchModule>.Instance.allDispatchers.Remove(item);
            }
            // Clearing the team means later reads of Dispatchers see no members.
            Dispatchers.Clear();

            movingAudio.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            movingAudio.release();

            AudioManager.Instance.PlayOneShot(Module<DispatchModule>.Instance.Config.Audio_End);
        }
        /// <summary>
        /// Needs the target to still have an event. onDispatchFinish is raised only when hp is
        /// above 0.
        /// </summary>
        public void CloseDispatch()
        {
            if (!point.hasEvent)
            {
                Debug.LogError("没有派遣事件", point);
                return;
            }
            var panel = UI_DispatchPanel.Instance;
            if (!failed)
            {
                Module<DispatchModule>.Instance.onDispatchFinish?.Invoke();
            }
            // A map zone is uncovered and its event cleared only on success; after a failure the
            // event stays and the zone is deselected in the panel.
            if (point is DispatchMapZone zone)
            {
                if (!failed)
                {
                    zone.Uncover();
                    var content = Framework.I18nMgr.GetText("解锁新地点：");
                    // Lists every site of the zone except the zone itself; for sites [zone, A, B]
                    // the names of A and B are joined.
                    content += string.Join("，", zone.sites.Where(c => c != zone).Convert((c) => c.GetName()));
                    CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("已探索新区域"), content,
                        point.CurrentEvent.Post);
                    point.ClearEvent();
                }
                else if (panel)
                {
                    panel.Deselect(point);
                }
            }
            else if (point.CurrentEvent.triggerType != DispatchEventV2.TriggerType.Repetitive)
            {
                point.ClearEvent();
            }
            else if (panel)
            {
                panel.Deselect(point);
            }
            Module<DispatchModule>.Instance.taskDic.Remove(point);
            OnTaskEnd?.Invoke();
            // The IsClose check prevents closing a mission that is already closed.
            if (missionInstance && !missionInstance.IsClose)
            {
                MissionModule.Instance.CloseMission(missionInstance);
            }
        }
        /// <summary>
        /// Shows a message box and breaks the dispatch through the module when the box is
        /// confirmed.
        /// </summary>
        public void Fail()
        {
            var title = Framework.I18nMgr.GetText("派遣失败");
            var content = Framework.I18nMgr.GetText("派遣队耗尽了精力, 失败而归。");
            CommonMessageBox.NewBox(title, content, (Sprite)null, new List<CommonButton.CommonButtonConfig>()
            {
                new CommonButton.CommonButtonConfig("确定"),
            }, false
            , delegate ()
            {
                Module<DispatchModule>.Instance.BreakDispatch(this);
            }, "CommonMessageBox", false, false, 60
           );
        }
        /// <summary>
        /// With no event the team is invalid, and an event without useClass accepts any team.
        /// Otherwise the team needs at least one Teacher, at least one Student, and no Student at
        /// level 4 or above. For example, a teacher with a level-3 student passes, and adding a
        /// level-4 student fails. checkClass also requires a live, undestroyed class.
        /// </summary>
        public bool ValidateMembers(bool checkClass)
        {
            if (!point.CurrentEvent)
            {
                return false;
            }
            if (!point.CurrentEvent.useClass)
            {
                return true;
            }
            if (checkClass)
            {
                if (!_class || _class.IsDestroy)
                {
                    return false;
                }
            }
            if (!Dispatchers.Any(c => c.Job is Teacher))
            {
                return false;
            }
            if (!Dispatchers.Any(c => c.Job is Student))
            {
                return false;
            }
            if (Dispatchers.Any(c => (c.Job is Student s) && s.Level >= 4))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The dispatch panel opens first only when the last SetDispose requested it.
        /// </summary>
        public void ClickFromExternal()
        {
            if (needOpenDispatchPanel)
            {
                point.OpenPanelAndSelect();
            }
            point.OnClickDispatcher();
        }
    }
}
