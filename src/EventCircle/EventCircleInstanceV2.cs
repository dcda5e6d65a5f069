/*
 * Drives one event circle through a per-frame state machine. It finds a place, recruits characters
 * into its Actor slots, and plays either a mission graph or a timeline clip. When play ends it
 * releases everyone, then cools down again if it is kept alive. Character assignments are queued
 * in bindingCharacterData by SetData or AddActor, and Update applies them before it checks the
 * state. Start and Update move the state through findPlace, recruiting and playing. Play and Stop
 * are the two transitions that touch outside modules (missions, reputation, balloons, map
 * collider), and Stop's early-return guard ties them together. The class also serves as a
 * selectable, followable map object.
 */
using ProjectSchoolNs.MissionNs;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using ActorFinder;
using ProjectSchoolNs;
using PlaceFinderTools;
using ActorFinder;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.Common;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.DataNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.LogNs;
using Sirenix.OdinInspector;
using ProjectSchoolNs.TimeNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs.WorldNs;
using Zennerix;
using CharacterBehaviour;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using UnityEngine.Playables;

namespace EventCircle {
    /// <summary>
    /// A MonoBehaviour whose state field decides what Update does each frame; it is registered with
    /// EventCircleModule in Awake and unregistered in OnDestroy.
    /// </summary>
    public class EventCircleInstanceV2 : SerializedMonoBehaviour, I_FollowableTarget, I_Selecteable, I_SelectableOctreeAgent,
        I_HavePriority, I_Mover, IDestroyable {
        [UniqueId]
        public long Id;
        /// <summary>
        /// Assigned a fresh value on every Awake, so unlike Id it is not kept between saves of the
        /// prefab.
        /// </summary>
        [NonSerialized]
        public long InstanceId;

        /// <summary>
        /// When set, any frame with zero bound characters forces the recruiting state and returns
        /// early, so the recruit timeout does not advance.
        /// </summary>
        public bool DontUpdateOnNoActor = false;
        /// <summary>
        /// Makes Stop end in coolDown instead of ended, so Update calls Start again once
        /// CoolDownTime game seconds have passed.
        /// </summary>
        public bool AlwaysLive = false;
        public float CurrentCoolDownTime = 0;
        public float CoolDownTime = 10;
        /// <summary>
        /// True only on frames where the necessary actors were found; Start and the findPlace and
        /// recruiting branches of Update clear it first.
        /// </summary>
        [NonSerialized]
        public bool PrepareToPlay = false;
        /// <summary>
        /// Enables UpdateFakeActor, which draws each bound agent's appearance directly every frame.
        /// </summary>
        public bool useFakeActor = false;

        
        public I18nText NameI18n;

        [PostI18nText]
        public string GetName() {
            return NameI18n.GetText();
        }

        public bool IsSpeech = false;

        public EventCircleType eventCircleType;
        /// <summary>
        /// Reputation change applied once, through RPModule, each time Stop runs past its guard.
        /// </summary>
        public int RPModifyer = 0;

        public int priority = 0;
        /// <summary>
        /// The float setter truncates toward zero, so setting 2.7 stores 2.
        /// </summary>
        float I_HavePriority.priority { get => priority; set => priority = (int)value; }
        
        /// <summary>
        /// Covers priority and the next two values; priority 4 gives (4, 6).
        /// </summary>
        public Vector2Int priorityRange {
            get { return new Vector2Int(priority, priority + 2); }
        }
        public bool allowDynamicPriority = false;

        /// <summary>
        /// Limit in game seconds on the recruiting state before the circle fails with "TimesOut".
        /// </summary>
        public float maxrecruitTime = 10;

        /// <summary>
        /// Set to sleep in Awake; only Start, Update, FindPlace, Play, PlayClip, Stop, Cancel,
        /// Failed and OnActorLeave change it.
        /// </summary>
        [NonSerialized]
        public EventCircleState state;
        public EventCircleState State => state;

        public FindPlaceConfig findPlaceConfig;
        public bool ignorePlaceConfig;
        public bool ignorePlaceDir;
        public bool noPlaceOffset;

        [NonSerialized]
        public Place _place;

        /// <summary>
        /// Assigning keeps EventCircleModule's place map in step: the old place is removed before
        /// the new one is added, and null just releases the old one.
        /// </summary>
        public Place place {
            get { return _place; }
            set {
                if (_place != null) {
                    Module<EventCircleModule>.Instance?.RemovePlaceToMap(_place);
                }
                _place = value;
                if (_place != null) {
                    Module<EventCircleModule>.Instance.AddPlaceToMap(_place);
                }
            }
        }
        /// <summary>
        /// Pending assignments keyed by actor name, consumed and set to null by BindingActor on the
        /// next Update.
        /// </summary>
        [NonSerialized]
        public Dictionary<string, List<CharacterEntity>> bindingCharacterData;
        [I18nText]
        public List<Actor> Actors;
        /// <summary>
        /// Lookup from actornName to Actor, rebuilt by GenActorDic.
        /// </summary>
        [NonSerialized]
        public Dictionary<string, Actor> ActorsDic;
        /// <summary>
        /// Sentinel -1 means not yet computed.
        /// </summary>
        private int totalActorCount = -1;
        /// <summary>
        /// Sum of every actor's maximum count (minMaxCount.y), computed on first read and cached;
        /// actors added later, for example by CreateActor, do not change it. Maxima 2 and 3 give 5.
        /// </summary>
        public int TotalActorCount {
            get {
                if (totalActorCount == -1) {
                    totalActorCount = 0;
                    if (Actors == null) return totalActorCount;
                    for (int i = 0; i < Actors.Count; i++) {
                        totalActorCount += Actors[i]?.minMaxCount.y ?? 0;
                    }
                }
                return totalActorCount;
            }
        }
        /// <summary>
        /// Live sum of characterCount over all actors; null entries are logged and counted as zero.
        /// </summary>
        public int CurrentActorCount {
            get {
                if (Actors == null) {
                    Debug.LogError("no actors " + this.name, this);
                    return 0;
                }
                int count = 0;
                for (int i = 0; i < Actors.Count; i++) {
                    Actor actor = Actors[i];
                    if (actor == null) {
                        Debug.LogError("no actor " + this.name, this);
                    } else {
                        count += actor.characterCount;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// With a total of 5, the circle is full once five characters are bound.
        /// </summary>
        public bool isFull => CurrentActorCount >= TotalActorCount;


        /// <summary>
        /// The opened copy of mission while it runs; cleared by Stop.
        /// </summary>
        [NonSerialized]
        public MissionGrph RuntimeMission;
        public PlayableDirector director;

        [HideInInspector]
        public MissionGrph _mission;

        #region 任务
        /// <summary>
        /// The setter writes this circle into the mission's "EventCircle" property and removes it
        /// from the previous mission when replaced, which GetEventCircleFromMission relies on.
        /// </summary>
        public MissionGrph mission {
            get { return _mission; }
            set {
                if (_mission != null && _mission != value) {
                    _mission.porperty.RemovePorperty("EventCircle");
                }
                _mission = value;
                if (value != null) {
                    _mission.porperty.SetPorperty("EventCircle", this);
                }
            }
        }
        #endregion

        public DynamicPorperty porperty;
        #region 演出剪辑和C#任务
        [FormerlySerializedAs("directors")]
        public List<CustomTimeAssets> Clips;
        #endregion

        /// <summary>
        /// The director's asset, or null when it is not a CustomTimeAssets; the binding handlers do
        /// nothing in that case.
        /// </summary>
        private CustomTimeAssets currentAssets {
            get {
                if (director != null) {
                    return director.playableAsset as CustomTimeAssets;
                }
                return null;
            }
        }

        #region 演出
        /// <summary>
        /// Invoked together with the serialized OnStartPlay at the start of each Play.
        /// </summary>
        [NonSerialized]
        public Action onStartPlay;
        public event Action onClickBalloon;
        [SerializeField]
        UnityEvent OnStartPlay;
        /// <summary>
        /// Raised whenever the director stops, through OnDirectorStopped, which is separate from
        /// onEndPlay.
        /// </summary>
        public event Action<EventCircleInstanceV2> OnEndPlay;
        /// <summary>
        /// Invoked by Stop; Play hooks DestroyBalloon here.
        /// </summary>
        [NonSerialized]
        public Action onEndPlay;
        #endregion

        public bool AutoPlay = true;
        public bool CloseWhenStop = false;
        public bool selectable;
        private SpriteRenderer selectBound;
        public string overridenBalloonKey;
        public bool focusOnClickBalloon = true;

        public bool stopOnNecessaryCharacterLeave = false;

        [Tooltip("用于固定在家具或其他物体上的事件圈")]
        public bool fixedPlace;
        
        public ConditionSelecter globalCondition;

        [NonSerialized]
        public MessageBalloon balloon;
        
        [PostI18nText]
        public string GetDescription()
        {
            return descriptionI18n.GetText();
        }
        
        public I18nText descriptionI18n = new I18nText("有事发生", "有事发生");

        [ProjectSchoolNs.AssetNs.SpriteAsset(30, 30)]
        public string BalloonIcon = "I_icon_reminderMark_00";
        public float BalloonHeight = 2;
        [ProjectSchoolNs.AssetNs.SpriteAsset(30, 30)]
        public string InspectorIcon = "Eventpic_Balin";

        #region 使用
        /// <summary>
        /// Returns false as soon as any actor is not AllinPosition. Without the flag it stops at
        /// the first such actor. With it, it keeps scanning until an actor both below its minimum
        /// count and marked canNotFind is found, and then fails the circle.
        /// </summary>
        public bool CheckHaveNecessaryActor(bool failIfCanNotFind = false) {
            bool check = true;
            foreach (var actor in Actors) {
                if (!actor.AllinPosition) {
                    check = false;
                    if (failIfCanNotFind) {
                        // A failure here still returns false, and the state is already fail when
                        // the caller resumes.
                        if (actor.characterCount < actor.minMaxCount.x && actor.canNotFind) {
                            Failed("缺少必要角色");
                            break;
                        }
                    } else {
                        break;
                    }
                }
            }
            return check;
        }
        #endregion

        /// <summary>
        /// 一定要在Start之前调用
        /// </summary>
        public void SetData(Place place, Dictionary<string, List<CharacterEntity>> ActorConfig, MemoryLink[] porpertyAdded = null) {
            // The dictionary is built here if Awake has not built it yet.
            if (ActorsDic == null) {
                GenActorDic();
            }
            // A null argument leaves the current place and pending bindings as they are.
            if (place != null) this.place = place;
            if (ActorConfig != null) {
                bindingCharacterData = ActorConfig;
            }
            if (porpertyAdded != null) {

                foreach (var tuple in porpertyAdded) {
                    porperty.SetPorperty(tuple.key, tuple.memory);
                }
            }
        }
        #region 拉取最新的actor,以防止在生成时actor还未找到或者Actor被转换导致没有NPC可用
        /// <summary>
        /// Dictionary.Add throws on a duplicate actornName, so actor names must be unique within a
        /// circle.
        /// </summary>
        private void GenActorDic() {
            ActorsDic = new Dictionary<string, Actor>();
            if (Actors.IsNullOrEmpty()) {
                return;
            }
            foreach (var item in Actors) {
                if (item != null) ActorsDic.Add(item.actornName, item);
            }
        }

        #endregion
        /// <summary>
        /// Rebuilds every actor's agent list and resets each agent's animation key and offset to
        /// zero.
        /// </summary>
        private void GenAgentListAndSetDefualtPosition() {
            foreach (var actors in Actors) {
                actors.GenAgentList();

                foreach (var agents in actors.agentList) {
                    agents.animationKey = 0;
                    agents.Offset = Vector3.zero;
                }
            }
        }

        #region 编辑
        public Actor CreateActor() {
            Actor actor = new Actor();
            Actors.Add(actor);
            return actor;
        }
        #endregion

        /// <summary>
        /// Subscribing to director.stopped first means every director stop, including those from
        /// PlayClip, reaches OnDirectorStopped.
        /// </summary>
        public virtual void Awake() {
            director.stopped += OnDirectorStopped;
            InstanceId = Utilities.NewUniqueLongId();
            Module<EventCircleModule>.Instance.RegisterEventCircle(this);
            #region 初始化Actor
            GenActorDic();
            state = EventCircleState.sleep;
            // Every actor is initialised before any add or leave handler is attached, so
            // initialisation raises no binding updates.
            foreach (var Actor in Actors) {
                Actor.currentEventCircle = this;
                Actor.InltActor(this);
            }
            foreach (var Actor in Actors) {
                Actor.OnActorAdd += OnActorAdd;
                Actor.OnActorLeave += OnActorLeave;
            }
            #endregion

            #region 事件圈的动态Property
            if (porperty == null) {
                porperty = new DynamicPorperty();
            }
            // Missions opened in Play receive this property set, which is how they reach the
            // circle and its actors.
            porperty.SetPorperty("EventCircle", this);
            porperty.SetPorperty("Actors", Actors);
            #endregion
            // The child renderer named "SelectBound" is the highlight; new Color() is all zeros,
            // so it starts fully transparent.
            selectBound = GetComponentsInChildren<SpriteRenderer>(true).FirstOrDefault((sr) => {
                return sr.name == "SelectBound";
            });
            if (selectBound != null) {
                selectBound.color = new Color();
            }
            // A speech circle without a mission is deactivated straight away.
            if (IsSpeech) {
                if (!mission) {
                    gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Skipped when EventCircleModule is gone, so no end callback fires without the module.
        /// </summary>
        private void OnDirectorStopped(PlayableDirector obj) {
            if (Module<EventCircleModule>.Instance == null) {
                return;
            }
            OnEndPlay?.Invoke(this);
        }

        /// <summary>
        /// When nothing is pending, the given dictionary itself becomes the pending set. Otherwise
        /// lists are appended per key: pending {A:[x]} plus {A:[y], B:[z]} gives {A:[x,y], B:[z]}.
        /// </summary>
        public void AddActor(Dictionary<string, List<CharacterEntity>> ActorConfig) {
            if (bindingCharacterData == null) {
                bindingCharacterData = ActorConfig;
            } else {
                foreach (var item in ActorConfig) {
                    if (!bindingCharacterData.ContainsKey(item.Key)) {
                        bindingCharacterData.Add(item.Key, new List<CharacterEntity>());
                    }
                    bindingCharacterData[item.Key].AddRange(item.Value);
                }
            }

        }
        /// <summary>
        /// Queues one character under an actor name. An Index inside the list replaces that entry
        /// and any other Index appends: with 2 entries, Index 1 replaces the second and Index 5
        /// appends a third.
        /// </summary>
        public void AddActor(string actor, CharacterEntity character, int Index = -1) {
            if (bindingCharacterData == null) {
                bindingCharacterData = new Dictionary<string, List<CharacterEntity>>();
            }
            if (!bindingCharacterData.ContainsKey(actor)) {
                bindingCharacterData.Add(actor, new List<CharacterEntity>());
            }
            if (Index != -1) {
                if (Index < bindingCharacterData[actor].Count) {
                    bindingCharacterData[actor][Index] = character;
                }
                else {
                    bindingCharacterData[actor].Add(character);
                }
            }
            else {
                bindingCharacterData[actor].Add(character);
            }
        }
        /// <summary>
        /// Each character is appended in order through AddActor.
        /// </summary>
        public void AddActors(string actor, List<CharacterEntity> characters, int Index = -1) {
            foreach (var item in characters) {
                AddActor(actor, item, -1);
            }
        }

        /// <summary>
        /// Searches actors from last to first and releases the agent of the first actor holding the
        /// character; nothing happens if none holds it.
        /// </summary>
        public void RemoveActor(CharacterEntity character) {

            for (int i = Actors.Count - 1; i >= 0; i--) {
                if (Actors[i].agentCharacterList.ContainsKey(character)) {
                    Actors[i].RelaseAgent(Actors[i].agentCharacterList[character]);
                    break;
                }
            }
        }

        /// <summary>
        /// The character is released at once but only queued for the new actor, so it joins at the
        /// next Update's BindingActor.
        /// </summary>
        public void TransferActor(CharacterEntity character, string newactor, int Index = -1) {
            RemoveActor(character);
            AddActor(newactor, character);
        }

        /// <summary>
        /// Speech audio mode in GameControlModule follows this object's enabled state.
        /// </summary>
        private void OnEnable() {
            if (IsSpeech) {
                Module<GameControlModule>.Instance.SpeachAudio = true;
            }
        }

        private void OnDisable() {
            if (IsSpeech) {
                Module<GameControlModule>.Instance.SpeachAudio = false;
            }
        }

        /// <summary>
        /// Runs on spawn and again from coolDown. Without a place it searches first; if AutoPlay is
        /// off, the state it entered with stays as it is.
        /// </summary>
        public virtual void Start() {
            PrepareToPlay = false;
            if (state == EventCircleState.playing) {
                return;
            }
            if (place == null) {
                state = EventCircleState.findPlace;
                FindPlace();
                return;
            }
            // From coolDown this leaves the state at coolDown, so Update reaches Start again on
            // later frames.
            if (AutoPlay == false) {
                return;
            }
            if (CheckHaveNecessaryActor()) {
                PrepareToPlay = true;
                Play();
            } else {
                // The circle is placed and actors are updated before the recruit timer restarts
                // from zero.
                state = EventCircleState.recruiting;
                SetupEventCirclePlace();
                UpdateActor();
                recruitTime = 0;
            }

        }

        /// <summary>
        /// Keys with no matching actor are dropped. The position in each list is passed as the slot
        /// index, and every actor's count is refreshed afterwards, even for actors that got
        /// nothing.
        /// </summary>
        public void BindingActor() {
            foreach (var item in bindingCharacterData) {
                if (ActorsDic.TryGetValue(item.Key, out var actor)) {
                    for (int i = 0; i < item.Value.Count; i++) {
                        actor.TryAddActor(item.Value[i], i);
                    }
                }
            }
            foreach (var item in ActorsDic) {
                item.Value.UpdateCharacterCount();
            }
            // Clearing the pending set stops Update from binding the same characters again.
            bindingCharacterData = null;
        }

        float recruitTime = 0;
        /// <summary>
        /// Counts game time toward the next place search, retried every 5 game seconds.
        /// </summary>
        float FindPlacecoolDown = 0;
        [NonSerialized]
        public bool isDestroy = false;
        /// <summary>
        /// Pending bindings are applied before the state is read, so a character queued by SetData
        /// counts toward this frame's checks.
        /// </summary>
        public virtual void Update() {
            if (bindingCharacterData != null) {
                BindingActor();
            }
            if (DontUpdateOnNoActor) {
                if (this.CurrentActorCount == 0) {
                    state = EventCircleState.recruiting;
                    return;
                }
            }
            switch (state) {
                case EventCircleState.sleep:
                    UpdateFakeActor();
                    break;
                case EventCircleState.findPlace:
                    PrepareToPlay = false;
                    // Uses TimeModule's game delta, so searches pause with game time.
                    FindPlacecoolDown += Module<TimeModule>.Instance.GameDeltaTime;
                    if (FindPlacecoolDown > 5) {
                        FindPlace();
                        FindPlacecoolDown = 0;
                    }
                    UpdateFakeActor();
                    break;
                case EventCircleState.recruiting:
                    PrepareToPlay = false;
                    // recruitTime is only reset in Start, so a return to recruiting from
                    // OnActorLeave continues the earlier count.
                    recruitTime += Module<TimeModule>.Instance.GameDeltaTime;
                    if (recruitTime > maxrecruitTime) {
                        Failed("TimesOut");
                    }
                    UpdateActor();
                    // The true argument lets a missing actor that cannot be found end the circle
                    // instead of waiting for the timeout.
                    if (CheckHaveNecessaryActor(true)) {
                        PrepareToPlay = true;
                        if (AutoPlay) Play();
                    }
                    UpdateFakeActor();
                    break;
                case EventCircleState.playing:
                    UpdatePlaying();
                    UpdateFakeActor();
                    UpdateActor();
                    break;
                // With the default CoolDownTime of 10, Start runs on the first frame past 10
                // accumulated game seconds.
                case EventCircleState.coolDown:
                    CurrentCoolDownTime += Module<TimeModule>.Instance.GameDeltaTime;
                    if (CurrentCoolDownTime > CoolDownTime) {
                        Start();
                    }
                    break;
                case EventCircleState.ended:
                case EventCircleState.fail:
                case EventCircleState.canceled:
                default:
                    break;
            }
        }
        /// <summary>
        /// Without a config nothing happens and the state stays findPlace, so Update keeps calling
        /// this every 5 seconds.
        /// </summary>
        public virtual void FindPlace() {
            if (findPlaceConfig != null) {
                // Map-data searches are forced to require ground before every search.
                if (findPlaceConfig is FindPlaceByMapData mapData) {
                    mapData.requireGround = true;
                }
                // Clearing first releases the old place from the module map before the search
                // runs.
                place = null;
                place = findPlaceConfig.Find(this.transform.position.WorldPosToGridPosToVector3Int());
                if (place != null) {
                    SetupEventCirclePlace();
                    state = EventCircleState.recruiting;
                    UpdateActor();
                } else {
                    Failed("noPlace");
                }
            }
        }
        /// <summary>
        /// Moves the circle to its place unless it is fixed or ignores the place config; actors are
        /// located in every case.
        /// </summary>
        public virtual void SetupEventCirclePlace() {
            if (!fixedPlace) {
                if (!ignorePlaceConfig) {
                    if (place != null) {
                        // With center (3, 0, 5) and the offset on, x and z become 2.5 and 4.5, and
                        // y is taken from the bounds' bottom.
                        Vector3 pos = place.bounds.center;
                        if (!noPlaceOffset) {
                            pos += new Vector3(-0.5f, 0, -0.5f);
                        }
                        pos.y = place.bounds.yMin;
                        this.transform.position = pos.GridPosToworldPos() + this.place.PlaceOffset;
                        if (!ignorePlaceDir) {
                            this.transform.rotation = TiledMapTransfrom.localToWorld.rotation * Quaternion.Euler(0, place.dir.FourDirAxistoEulerY(), 0);
                        }
                    }
                }
            }

            #region 初始位置偏移为0
            // Locate runs even when the transform was left unchanged, so actors follow wherever
            // the circle now is.
            foreach (var actor in Actors) {
                actor.Locate();
            }
            #endregion
        }
        /// <summary>
        /// Keeps the clip's binding list for the actor in step with its agents. If no list is bound
        /// yet, one is built from all current agents, which already include the new character.
        /// </summary>
        private void OnActorAdd(Actor actors, CharacterEntity character) {
            if (this.currentAssets != null) {
                var bindingCharacter = this.currentAssets.GetBindingObject(actors.actornName) as List<CharacterEntity>;
                if (bindingCharacter == null) {
                    var characters = new List<CharacterEntity>();
                    foreach (var item in actors.agentList) {
                        characters.Add(item.Character);
                    }

                    this.currentAssets.BindingObject(actors.actornName, characters);
                }
                else {
                    bindingCharacter.Add(character);
                }
                ObjectInspectorPanel.Instance.eventCircleInspecter.Refresh(this);
            }
        }
        /// <summary>
        /// Mirrors OnActorAdd for the binding list, then reacts to losing a necessary actor unless
        /// the circle has already ended.
        /// </summary>
        private void OnActorLeave(Actor actors, CharacterEntity character) {
            if (this.currentAssets != null) {
                var bindingCharacter = this.currentAssets.GetBindingObject(actors.actornName) as List<CharacterEntity>;
                if (bindingCharacter == null) {
                    var characters = new List<CharacterEntity>();
                    foreach (var item in actors.agentList) {
                        characters.Add(item.Character);
                    }

                    this.currentAssets.BindingObject(actors.actornName, characters);
                }
                else {
                    bindingCharacter.Remove(character);
                }
                ObjectInspectorPanel.Instance.eventCircleInspecter.Refresh(this);
            }
            if (state == EventCircleState.ended) return;
            // Circles that stop on such a loss, and circles without a mission, end at once. A
            // mission circle instead pauses the director and recruits again, and UpdatePlaying
            // later resumes the director.
            if (!CheckHaveNecessaryActor()) {
                if ((stopOnNecessaryCharacterLeave) || (!mission)) {
                    Stop();
                }
                else {
                    state = EventCircleState.recruiting;
                    director.Pause();
                }

            }
        }

        /// <summary>
        /// Binds each actor's current characters to the clip under the actor's name; it needs the
        /// director to hold a CustomTimeAssets, which PlayClip sets up just before calling it.
        /// </summary>
        public void BindingCharacters() {
            foreach (var actor in Actors) {
                var characters = new List<CharacterEntity>();
                foreach (var item in actor.agentList) {
                    characters.Add(item.Character);
                }
                this.currentAssets.BindingObject(actor.actornName, characters);
            }
        }

        /// <summary>
        /// Setting playing first makes a second call return, and keeps Stop from returning early
        /// while playback starts.
        /// </summary>
        public virtual void Play() {
            if (state == EventCircleState.playing) {
                return;
            }

            state = EventCircleState.playing;

            switch (eventCircleType) {
                case EventCircleType.worried:
                    Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Pitched/Shijian Common");
                    break;
                case EventCircleType.bully:
                    Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Pitched/Shijian Serious");
                    break;
            }

            onStartPlay?.Invoke();
            OnStartPlay?.Invoke();
            Module<EventCircleModule>.Instance.NotifyEventCirclePlay(this);
            // A mission takes precedence over the clips. Only Clips[0] is played. With neither,
            // the director plays its own asset.
            if (this.mission != null || Clips.Count > 0) {
                if (this.mission != null) {
                    // A mission still open from an earlier run is only logged, then replaced by
                    // the new one.
                    if (RuntimeMission) {
                        Log.ELogger?.LogError("事件圈在未关闭当前任务的情况下开启新任务:" + this.mission.name);
                    }
                    RuntimeMission = Module<MissionModule>.Instance.OpenGraphMission(mission.MissionId, porperty);
                    // Closing the mission ends the circle; because Stop sets ended before closing
                    // the mission, its guard stops that callback from running Stop twice.
                    RuntimeMission.OnMissionClose += this.Stop;
                } else if (Clips.Count > 0) {
                    PlayClip(Clips[0]);
                    // Removing before adding keeps exactly one StopFromClip subscription across
                    // repeated plays.
                    director.stopped -= StopFromClip;
                    director.stopped += StopFromClip;
                } else {
                    Stop();
                }
            }

            // Registers a flat collider at the place for map selection. Its center is shifted by
            // -0.5 on x and z with y at 0, and its size takes the highlight's width for x, its
            // height for z and 0.5 for y.
            if ((selectable) && (place != null) && (selectBound != null)) {
                Vector3 pos = place.bounds.center;
                pos -= new Vector3(0.5f, 0, 0.5f);
                pos.y = 0;
                Vector3 size = new Vector3(selectBound.size.x, 0.5f, selectBound.size.y);
                Module<MapModule>.Instance.MapCollider.AddSimple(this, new Bounds(pos, size));
                selectBound.transform.localPosition = new Vector3(0, 0.1f, 0);
                selectBound.gameObject.SetActive(true);
                string spritekey = "EventCircleBalloon";
                switch (eventCircleType) {
                    case EventCircleType.normal:
                        spritekey = "EventCircleBalloon_low";
                        break;
                    case EventCircleType.worried:
                        spritekey = "EventCircleBalloon_low";
                        break;
                    case EventCircleType.bully:
                        spritekey = "EventCircleBalloon_high";
                        break;
                    case EventCircleType.emergency:
                        spritekey = "EventCircleBalloon_high";
                        break;
                    case EventCircleType.protest:
                        spritekey = "EventCircleBalloon_high";
                        break;
                    default:
                        break;
                }
                // A non-blank override key replaces the type-based sprite and clears BalloonIcon
                // for this and later plays.
                if (!string.IsNullOrWhiteSpace(overridenBalloonKey)) {
                    spritekey = overridenBalloonKey;
                    BalloonIcon = null;
                }
                BalloonParameter balloonParameter = new BalloonParameter(this, float.MaxValue, spritekey, BalloonIcon);
                // The "RescueBalloon" key takes a balloon from DisasterModule's pool that destroys
                // itself on click; any other key makes a UI balloon that stays visible on click.
                if (spritekey == "RescueBalloon") {
                    this.balloon = Module<DisasterModule>.Instance.rescueBalloonPool.TakeOne();
                    this.balloon.SetData(balloonParameter);
                    this.balloon.OnClick += balloon.DestroyBalloon;

                } else {
                    this.balloon = Module<UIBalloonSystem>.Instance.CreateUIBalloon(balloonParameter) as MessageBalloon;
                    this.balloon.HideOnClick = false;
                    this.balloon.focusOnClick = focusOnClickBalloon;
                }

                this.balloon.height = BalloonHeight;
                // A custom click handler replaces the default of selecting the circle on the map.
                this.balloon.OnClick += () => {
                    if (onClickBalloon != null) {
                        onClickBalloon?.Invoke();
                    } else {
                        Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(this);
                    }
                };
                // Removing before adding keeps exactly one DestroyBalloon on onEndPlay.
                onEndPlay -= DestroyBalloon;
                onEndPlay += DestroyBalloon;
            }
        }

        /// <summary>
        /// Unity's null check covers a balloon already destroyed elsewhere; a throwing
        /// DestroyBalloon is logged so Stop and OnDestroy carry on, and the reference is only
        /// cleared on success.
        /// </summary>
        void DestroyBalloon() {
            if (!balloon) {
                return;
            }

            try {
                balloon.DestroyBalloon();
                balloon = null;
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        public void ForceSetActorOK() {
            foreach (var actors in Actors) {
                actors.ForceSetActorOK();
            }
        }

        /// <summary>
        /// Fires once: it unsubscribes itself before ending the circle.
        /// </summary>
        private void StopFromClip(PlayableDirector obj) {
            director.stopped -= StopFromClip;
            Stop();
        }


        /// <summary>
        /// True only for the duration of the director.Stop call inside PlayClip.
        /// </summary>
        public bool isInterruptingDirector {
            get; private set;
        }
        /// <summary>
        /// Stopping the director first raises its stopped handlers; the asset is then replaced by
        /// an instantiated copy, so bindings change only the copy and not the shared clip.
        /// </summary>
        public void PlayClip(CustomTimeAssets assets) {
            isInterruptingDirector = true;
            director.Stop();
            isInterruptingDirector = false;
            director.playableAsset = GameObject.Instantiate(assets);
            BindingCharacters();
            director.Play();
            state = EventCircleState.playing;


        }

        /// <summary>
        /// Stop runs first, so canceled replaces ended or an AlwaysLive coolDown, and the circle
        /// will not restart.
        /// </summary>
        public virtual void Cancel() {
            Stop();
            state = EventCircleState.canceled;
        }

        /// <summary>
        /// As with Cancel, fail overwrites whatever state Stop left, including coolDown.
        /// </summary>
        public void Failed(string reason) {
            Stop();
            state = EventCircleState.fail;
        }

        public virtual void Stop() {
            // Stop runs at most once per cycle. Sleep, ended, fail, canceled and coolDown return
            // early, so reputation is not applied twice.
            if (state == EventCircleState.sleep ||
                state == EventCircleState.ended ||
                state == EventCircleState.fail ||
                state == EventCircleState.canceled ||
                state == EventCircleState.coolDown) {
                return;
            }

            // Deselects the circle and applies RPModifyer under the circle's name before any state
            // change.
            Module<MapModule>.Instance.MapSelecterSubModule.UnselectObject(this);
            Module<RPModule>.Instance.ModifyRP(RPModifyer, this.GetName());

            // Ended is set before the mission is closed; that close calls Stop again, which then
            // returns at the guard.
            state = EventCircleState.ended;
            if (RuntimeMission != null && !RuntimeMission.IsClose) {
                Module<MissionModule>.Instance.CloseMission(RuntimeMission);
            }
            RuntimeMission = null;
            director.Stop();
            foreach (var actors in Actors) {
                actors.RelaseAllAgent();
            }
            if (CloseWhenStop) {
                Close();
            }
            // Overrides ended, so Update counts down CoolDownTime and then calls Start.
            if (AlwaysLive) {
                CurrentCoolDownTime = 0;
                state = EventCircleState.coolDown;
            }
            // A throwing end callback is logged so the module notification and collider removal
            // below still happen.
            try {
                onEndPlay?.Invoke();
            } catch (Exception e) {
                Debug.LogException(e);
            }
            Module<EventCircleModule>.Instance.NotifyEventCircleStop(this);
            // Removes the collider that Play registered when selectable.
            if (selectable) {
                if (Module<MapModule>.Instance?.MapCollider != null) {
                    Module<MapModule>.Instance.MapCollider.RemoveSimple(this);
                }
            }
        }
        /// <summary>
        /// True when no global condition is set; otherwise the condition's own result.
        /// </summary>
        public bool MeetCondition() {
            if (globalCondition.Condition == null) {
                return true;
            }
            return globalCondition.Condition.IsPassed();
        }

        /// <summary>
        /// Clearing place releases it from the module map; the object is destroyed unless isDestroy
        /// is already set.
        /// </summary>
        public virtual void Close() {
            place = null;
            if (!isDestroy) {
                Helpers.DestroySelf(this.gameObject);
            }
        }

        /// <summary>
        /// The balloon is destroyed first, then Stop (applying reputation if still active), Close
        /// and the module unregistration; the null-conditional allows the module to be gone.
        /// </summary>
        private void OnDestroy() {
            DestroyBalloon();
            Stop();
            Close();
            isDestroy = true;
            Module<EventCircleModule>.Instance?.UnRegisterEventCircle(this);
        }

        /// <summary>
        /// Without a running mission the director is restarted or resumed whenever it is not
        /// playing, which continues a clip paused by OnActorLeave.
        /// </summary>
        public void UpdatePlaying() {
            if (!RuntimeMission) {
                // OnUpdatePlaying subscribers run every playing frame after this.
                if (director.state != PlayState.Playing) {
                    director.Play();
                }
            }
            OnUpdatePlaying?.Invoke();
        }

        /// <summary>
        /// Redraws every bound agent's appearance each frame, skipping null actors, null agent
        /// lists and agents with no character.
        /// </summary>
        private void UpdateFakeActor() {
            if (!useFakeActor) {
                return;
            }

            if (Actors == null) {
                return;

            }
            foreach (var item in Actors) {
                if (item == null || item.agentList == null) {
                    continue;
                }
                foreach (var agent in item.agentList) {
                    if (agent.Character == null) {
                        continue;
                    }
                    // Only the agent's Y rotation is passed, as the second component of the
                    // vector.
                    CharacterDrawSubModule.DrawCharacterAppearanceV2(agent.Appearance, agent.position, new Vector4(0, agent.rotationY), agent.animationKey, agent.emote, detial: true);
                }
            }
        }

        public event Action OnUpdatePlaying;

        public void UpdateActor() {
            foreach (var actors in Actors) {
                actors.Update();
            }
        }
        public Vector3 Position => transform.position;
        public float RotationY => transform.rotation.eulerAngles.y;
        string I_Mover.Name => NameI18n.Value;

        /// <summary>
        /// Returns the zero vector once the circle is flagged destroyed, so the transform is not
        /// read.
        /// </summary>
        public Vector3 GetPosition() {
            if (!isDestroy) {
                return transform.position;
            } else {
                return new Vector3();
            }
        }

        /// <summary>
        /// Reads back the "EventCircle" property that the mission setter writes; a null mission
        /// gives null.
        /// </summary>
        public static EventCircleInstanceV2 GetEventCircleFromMission(MissionGrph mission) {
            if (!mission) return null;
            return mission.porperty.GetPorpertyValue<EventCircleInstanceV2>("EventCircle");
        }

        public bool IsDestroy => isDestroy;
        MapLayer I_Selecteable.SelectedType => MapLayer.EventCircle;

        public override string ToString() {
            return NameI18n.Value + ", " + state.ToString();
        }
        #region 选择
        private bool isSelected = false;
        /// <summary>
        /// The !this check is Unity's test for a destroyed object; selection shows a green
        /// highlight at 0.8 alpha.
        /// </summary>
        void I_Selecteable.Select() {
            if (!this) {
                return;
            }
            isSelected = true;
            if (selectBound) {
                selectBound.color = new Color(0, 1, 0, 0.8f);
            }
        }

        void I_Selecteable.DeSelect() {
            if (!this) {
                return;
            }
            isSelected = false;
            if (selectBound) {
                selectBound.color = new Color();
            }
        }

        /// <summary>
        /// Hover shows a white highlight at 0.5 alpha, except while selected, so hovering does not
        /// hide the selection colour.
        /// </summary>
        void I_Selecteable.OnOverTarget() {
            if (!this) {
                return;
            }
            if (isSelected) {
                return;
            }
            if (!selectBound) {
                return;
            }
            selectBound.color = new Color(1, 1, 1, 0.5f);
        }

        void I_Selecteable.OnLeaveOverTarget() {
            if (!this) {
                return;
            }
            if (isSelected) {
                return;
            }
            if (!selectBound) {
                return;
            }
            selectBound.color = new Color();
        }
        #endregion

        /// <summary>
        /// Switches the view to the circle's floor, taken from the grid y of its position, and
        /// moves the camera there at a fixed 0.1; the speed argument is not used here.
        /// </summary>
        void I_Selecteable.Focus(float speed) {
            if (!this) {
                return;
            }
            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(this.transform.position.WorldPosToGridPosToInt3().y);
            Module<CameraModule>.Instance.MainControl.MoveTo(this.transform.position, true, 0.1f);
        }

        /// <summary>
        /// Same as the selection focus, but the camera moves at the given speed.
        /// </summary>
        void I_FollowableTarget.Focus(float speed) {
            if (!this) {
                return;
            }
            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(this.transform.position.WorldPosToGridPosToInt3().y);
            Module<CameraModule>.Instance.MainControl.MoveTo(this.transform.position, true, speed);
        }

        /// <summary>
        /// Returned for both the run speed and the walk speed.
        /// </summary>
        public float MoveSpeed = 5;

        public float GetRunSpeed() {
            return MoveSpeed;
        }

        public float GetWalkSpeed() {
            return MoveSpeed;
        }

        public void SetPosition(Vector3 pos) {
            transform.position = pos;
        }

        public void SetRotation(float Rot) {
            transform.rotation = Quaternion.Euler(0f, Rot, 0f);
        }

        public bool hideActorInspectorShow = false;
        public bool hideTopInfo = false;
    }
}
