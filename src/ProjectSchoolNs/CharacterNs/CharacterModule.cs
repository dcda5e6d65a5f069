/*
 * Owns every character entity in the game, holding each one both in an id-keyed dictionary and in
 * a CharacterGroup list, and passes each lifecycle event to an ordered collection of sub-modules.
 * Loading an archive runs in passes. The first pass creates or reuses entities and reads their
 * base data, custom properties, job and bag. Sub-modules then receive the whole entity set, and a
 * second pass restores buffs, tags and icons. OnAfterLoadArchive reattaches cached job slots and
 * fires OnLoadCompletely. Saving writes only characters that have a job. Day events from
 * TimeModule, subscribed in OnStart and removed in OnStop, send characters home, wake them or
 * clear their behaviours according to commuting type, while each frame runs deferred list-change
 * callbacks, satisfaction, a frame-spread updater and the behaviour sub-module.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs.GenerateNs;
using ProjectSchoolNs.CharacterNs.MassesNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Unity.Mathematics;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色模块
    /// </summary>
    [After(typeof(GameItemModule))]
    public sealed class CharacterModule : Module<CharacterModule>
        , IArchiveableModule, IArchiveAfterLoadProcessModule, IUpdatable, IDrawGizmos
    {
        /// <summary>
        /// Archive payload for this module, fetched through ArchiveContext.GetData in both
        /// OnLoadArchive and OnSaveArchive; it carries the serialized character list and the set of
        /// locked custom property types.
        /// </summary>
        [Serializable]
        [ArchiveDataIdentity("Character.CharacterData")]
        public class CharacterModuleArchiveData : ArchiveData
        {
            /// <summary>
            /// When this is null on load, OnLoadArchive returns early: no characters are read and
            /// LockPropertyType keeps whatever it held before.
            /// </summary>
            public Character_PO Character;
            /// <summary>
            /// May be null; OnLoadArchive then clears LockPropertyType and leaves it empty instead
            /// of seeding it from config.
            /// </summary>
            public List<CharacterCustomPropertyType> LockPropertyTypes;
        }

        /// <summary>
        /// 角色集合
        /// </summary>
        public CharacterGroup characterList = new CharacterGroup("AllCharacter");

        /// <summary>
        /// 对象缓存映射 Id->Entity
        /// </summary>
        private Dictionary<long, CharacterEntity> characterEntities = new Dictionary<long, CharacterEntity>();

        /// <summary>
        /// Keyed by the int value of CharacterAnimationState and filled in OnLoad from
        /// CharacterAnimationStateConfig; if two config elements share a state, the later one
        /// overwrites the earlier.
        /// </summary>
        private Dictionary<int, CharacterAnimationStateConfigElement> characterAnimationStateConfigElements =
            new Dictionary<int, CharacterAnimationStateConfigElement>();

        /// <summary>
        /// Pending job-slot assignments keyed by the profession object, not by character id.
        /// RegisterCharacterJobSlotInfo creates it lazily, and OnLoadArchive replaces it with a
        /// fresh dictionary, which drops anything registered before that point. OnAfterLoadArchive
        /// consumes it and sets it back to null.
        /// </summary>
        private Dictionary<CharacterProfession, List<CharacterJobSlotInfo>> characterJobSlotIdCaches;

        /// <summary>
        /// 角色属性中被锁定的类型
        /// </summary>
        public HashSet<CharacterCustomPropertyType> LockPropertyType = new HashSet<CharacterCustomPropertyType>();

        /// <summary>
        /// Raised once at the end of OnAfterLoadArchive and then cleared, so a listener has to
        /// subscribe again for every load.
        /// </summary>
        public event Action OnLoadCompletely;

        /// <summary>
        /// Set of entities logged in through AttendanceLogin or restored from their saved
        /// attendance flag; cats are counted as attending by IsAttendance without being in this
        /// set.
        /// </summary>
        private HashSet<CharacterEntity> attendanceList = new HashSet<CharacterEntity>();

        #region 注册占位数据改变相关

        /// <summary>
        /// 角色列表变化时移除占位数据注册的委托
        /// </summary>
        public Action onCharacterListChange;

        /// <summary>
        /// 是否需要触发角色列表变化事件
        /// </summary>
        private bool onCharacterListChangeTag;

        #endregion

        /// <summary>
        /// Keys are long ids. OnLoad inserts the internal definitions under their enum value cast
        /// to int, which widens to the same long that the enum-typed TryGet overload produces, so
        /// both lookups reach the same entry.
        /// </summary>
        private readonly Dictionary<long, IExtendedPropertyDefinition> extendedPropertyDefinitions =
            new Dictionary<long, IExtendedPropertyDefinition>();

        /// <summary>
        /// Created in OnLoad over characterList and advanced every frame in OnUpdate with the game
        /// delta time.
        /// </summary>
        private CharacterFrameSpreadUpdater characterFrameSpreadUpdater;

        /// <summary>
        /// Taken from DynamicAssetManager in OnLoad; OnUnload releases its assets and drops the
        /// reference, and OnDispose hands it back to the manager.
        /// </summary>
        private IDynamicAssetProvider characterIconDAP;

        /// <summary>
        /// Sub-module references are filled by InitSubModules during OnCreate, so they are null
        /// before that; the properties below only return these cached references.
        /// </summary>
        private StudentSubModule studentSubModule;
        private TeacherSubModule teacherSubModule;
        private CharacterBehaviourSubModule characterBehaviourSubModule;
        private CharacterDrawSubModule characterDrawSubModule;
        private SatisfactionSubModule satisfactionSubModule;
        private SpecifiedCharacterSubModule specifiedCharacterSubModule;
        private StudentRecruitSubModule studentRecruitSubModule;
        private CatSubModule catSubModule;
        private NpcSubModule npcSubModule;
        private MassesSubModule massesSubModule;
        private CharacterAnimationStateSubModule characterAnimationStateSubModule;
        private StarCharacterSubModule starCharacterSubModule;
        private CharacterPartSubModule characterPartSubModule;
        /// <summary>
        /// Exposed to the base Module through readOnlySubModules and enumerated by every broadcast
        /// loop in this class, including attendance, load, save, add and remove.
        /// </summary>
        private SubModuleCollection<CharacterSubModule, CharacterModule> subModuleCollection;

        /// <summary>
        /// Null before OnLoad and after OnUnload.
        /// </summary>
        public IDynamicAssetProvider CharacterIconDAP => characterIconDAP;

        /// <summary>
        /// 角色属性解锁时的委托
        /// </summary>
        public event Action OnCharacterPropertyUnlock;

        /// <summary>
        /// A later registration with the same Id replaces the earlier one, including definitions
        /// inserted from InternalExtendedPropertyConfig. OnUnload clears the table, so definitions
        /// registered by other code must be registered again after the next load.
        /// </summary>
        public void RegisterExtendedPropertyDefinition(IExtendedPropertyDefinition definition)
        {
            extendedPropertyDefinitions[definition.Id] = definition;
        }

        /// <summary>
        /// Looks up a definition by its raw id; the result is false when neither config nor a
        /// caller registered that id.
        /// </summary>
        public bool TryGetExtendedPropertyDefinition(long id, out IExtendedPropertyDefinition definition)
        {
            return extendedPropertyDefinitions.TryGetValue(id, out definition);
        }

        /// <summary>
        /// The enum is cast to long to match the keys written in OnLoad, so an internal type whose
        /// value is 7 finds the entry stored under 7.
        /// </summary>
        public bool TryGetExtendedPropertyDefinition(InternalExtendedPropertyType type,
            out IExtendedPropertyDefinition definition)
        {
            return extendedPropertyDefinitions.TryGetValue((long)type, out definition);
        }

        /// <summary>
        /// The only place in this class that raises OnCharacterCountChanged; the job type and the
        /// old and new counts are forwarded exactly as the caller gives them.
        /// </summary>
        public void NotifyCharacterCountChanged(CharacterJobType jobType, int old, int cur)
        {
            OnCharacterCountChanged?.Invoke(jobType, old, cur);
        }

        /// <summary>
        /// The event fires only when the type was actually in the locked set, so unlocking the same
        /// type twice raises it once.
        /// </summary>
        public void UnlockCharacterPropertyType(CharacterCustomPropertyType characterCustomPropertyType)
        {
            if (LockPropertyType.Remove(characterCustomPropertyType))
            {
                OnCharacterPropertyUnlock?.Invoke();
            }
        }

        /// <summary>
        /// No event is raised on relock, and adding a type that is already locked changes nothing.
        /// </summary>
        public void RelockCharacterPropertyType(CharacterCustomPropertyType characterCustomPropertyType)
        {
            LockPropertyType.Add(characterCustomPropertyType);
        }

        /// <summary>
        /// A null entity is never attending. A cat always counts as attending, and any other
        /// character counts only when it is in attendanceList; the entity's own IsAttendance flag
        /// is not consulted here.
        /// </summary>
        public bool IsAttendance(CharacterEntity characterEntity)
        {
            if (characterEntity == null) return false;
            if (characterEntity.Job.JobType == CharacterJobType.cat) return true;
            return attendanceList.Contains(characterEntity);
        }

        // 出勤与签退
        public void AttendanceLogin(CharacterEntity characterEntity)
        {
            if (characterEntity == null) return;
            // The flag is set before the duplicate check, so a second login for the same entity
            // keeps the flag true but notifies the sub-modules and listeners only on the first
            // call.
            characterEntity.IsAttendance = true;
            if (!attendanceList.Add(characterEntity)) return;
            // Only sub-modules that implement IAttendanceCharacterSubModule are told about the
            // login; the others are skipped.
            foreach (var subModule in subModuleCollection)    
            {
                if (subModule is IAttendanceCharacterSubModule attendanceCharacterSubModule)
                {
                    attendanceCharacterSubModule.OnAttendanceLogin(characterEntity);
                }
            }

            // Raised after every interested sub-module has handled the login, so listeners see the
            // updated set.
            OnAttendanceCountChanged?.Invoke();
        }

        public void AttendanceLogout(CharacterEntity characterEntity)
        {
            if (characterEntity == null) return;

            // An entity that is not in the set returns here before its flag is touched, so a
            // character whose flag is true but which was never added keeps the flag set.
            if (!attendanceList.Remove(characterEntity))
                return;

            characterEntity.IsAttendance = false;
            foreach (var subModule in subModuleCollection)    
            {
                if (subModule is IAttendanceCharacterSubModule attendanceCharacterSubModule)
                {
                    attendanceCharacterSubModule.OnAttendanceLogout(characterEntity);
                }
            }

            // Raised once per actual removal, after the sub-modules have seen the logout.
            OnAttendanceCountChanged?.Invoke();
        }

        /// <summary>
        /// 角色实例化列表
        /// </summary>
        public Dictionary<long, CharacterEntity> CharacterEntities => characterEntities;

        /// <summary>
        /// 今日出勤的角色，所有
        /// </summary>
        public HashSet<CharacterEntity> AttendanceList => attendanceList;

        /// <summary>
        /// 出勤角色的数量发生更改的委托
        /// </summary>
        public event Action OnAttendanceCountChanged;

        /// <summary>
        /// Exposes the live lookup table rather than a copy, so changes made through it affect
        /// every animation lookup in this module.
        /// </summary>
        public Dictionary<int, CharacterAnimationStateConfigElement> CharacterAnimationStateConfigElements =>
            characterAnimationStateConfigElements;

        /// <summary>
        /// 常规角色属性配置
        /// </summary>
        public CharacterModuleConfig CharacterModuleConfig;

        /// <summary>
        /// 角色生成配置
        /// </summary>
        public CharacterGeneratorConfig CharacterGeneratorConfig;

        /// <summary>
        /// Assigned in OnLoad and reset to null in OnUnload.
        /// </summary>
        public InternalExtendedPropertyConfig InternalExtendedPropertyConfig { get; private set; }

        /// <summary>
        /// 角色数量发生变化的委托
        /// </summary>
        public event Action<CharacterJobType, int, int> OnCharacterCountChanged;

        /// <summary>
        /// 角色移除事件
        /// </summary>
        public event Action<CharacterEntity> OnCharacterRemove;

        private Vector3Int cur;
        /// <summary>
        /// These public sub-modules are assigned once in InitSubModules and are exposed for code
        /// outside the module.
        /// </summary>
        public OtherStaffSubModule OtherStaffSubModule { get; private set; }
        public CharacterDrawSubModuleV2 characterDrawSubModuleV2 { get; private set; }
        public CharacterCollisionSubModule characterCollisionSubModule { get; private set; }
        public CommonRecruitSubModule commonRecruitSubModule { get; private set; }
        public TeacherRecruitSubModule teacherRecruitSubModule { get; private set; }
        public OtherStaffRecruitSubModule otherStaffRecruitSubModule { get; private set; }
        public StaffSubModule StaffSubModule { get; private set; }
        public PlatformUserSubmodule platformUserSubmodule { get; private set; }
        public CommutingSubModule commutingSubModule { get; private set; }

        /// <summary>
        /// Hands the sub-module collection to the base Module so it can reach every sub-module
        /// created here.
        /// </summary>
        protected override IReadOnlyList<ISubModule> readOnlySubModules => subModuleCollection;

        /// <summary>
        /// AggressiveInlining on these getters is only a hint to the JIT; each getter still returns
        /// the reference cached by InitSubModules.
        /// </summary>
        public CharacterBehaviourSubModule CharacterBehaviourSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => characterBehaviourSubModule;
        }

        public CharacterDrawSubModule CharacterDrawSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => characterDrawSubModule;
        }

        public SatisfactionSubModule SatisfactionSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => satisfactionSubModule;
        }

        public SpecifiedCharacterSubModule SpecifiedCharacterSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => specifiedCharacterSubModule;
        }

        public StudentSubModule StudentSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => studentSubModule;
        }

        public TeacherSubModule TeacherSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => teacherSubModule;
        }

        public StudentRecruitSubModule StudentRecruitSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => studentRecruitSubModule;
        }

        public NpcSubModule NpcSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => npcSubModule;
        }

        public CatSubModule CatSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => catSubModule;
        }

        public MassesSubModule MassesSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => massesSubModule;
        }

        public StarCharacterSubModule StarCharacterSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => starCharacterSubModule;
        }

        public CharacterPartSubModule CharacterPartSubModule
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => characterPartSubModule;
        }

        /// <summary>
        /// Same cached reference pattern as the getters above, without the inlining hint.
        /// </summary>
        public CharacterAnimationStateSubModule CharacterAnimationStateSubModule => characterAnimationStateSubModule;

        /// <summary>
        /// Each AddSubModule call returns the created instance, which is cached in a field or
        /// property, and the call sequence sets the order in which sub-modules sit in the
        /// collection. The collision sub-module is added first; the GetNearbyCharacter and octree
        /// methods below forward to it.
        /// </summary>
        private void InitSubModules()
        {
            // The collection is given this module as its owner.
            subModuleCollection = new SubModuleCollection<CharacterSubModule, CharacterModule>(this);
            this.characterCollisionSubModule = subModuleCollection.AddSubModule<CharacterCollisionSubModule>();
            this.commonRecruitSubModule = subModuleCollection.AddSubModule<CommonRecruitSubModule>();
            this.studentRecruitSubModule = subModuleCollection.AddSubModule<StudentRecruitSubModule>();
            this.StaffSubModule = subModuleCollection.AddSubModule<StaffSubModule>();
            this.teacherRecruitSubModule = subModuleCollection.AddSubModule<TeacherRecruitSubModule>();
            this.otherStaffRecruitSubModule = subModuleCollection.AddSubModule<OtherStaffRecruitSubModule>();
            this.platformUserSubmodule = subModuleCollection.AddSubModule<PlatformUserSubmodule>();
            this.commutingSubModule = subModuleCollection.AddSubModule<CommutingSubModule>();
            this.studentSubModule = subModuleCollection.AddSubModule<StudentSubModule>();
            this.teacherSubModule = subModuleCollection.AddSubModule<TeacherSubModule>();
            this.OtherStaffSubModule = subModuleCollection.AddSubModule<OtherStaffSubModule>();
            this.characterBehaviourSubModule = subModuleCollection.AddSubModule<CharacterBehaviourSubModule>();
            this.characterDrawSubModule = subModuleCollection.AddSubModule<CharacterDrawSubModule>();
            this.characterDrawSubModuleV2 = subModuleCollection.AddSubModule<CharacterDrawSubModuleV2>();
            this.satisfactionSubModule = subModuleCollection.AddSubModule<SatisfactionSubModule>();
            this.specifiedCharacterSubModule = subModuleCollection.AddSubModule<SpecifiedCharacterSubModule>();
            this.npcSubModule = subModuleCollection.AddSubModule<NpcSubModule>();
            this.catSubModule = subModuleCollection.AddSubModule<CatSubModule>();
            this.massesSubModule = subModuleCollection.AddSubModule<MassesSubModule>();
            this.characterAnimationStateSubModule = subModuleCollection.AddSubModule<CharacterAnimationStateSubModule>();
            this.starCharacterSubModule = subModuleCollection.AddSubModule<StarCharacterSubModule>();
            this.characterPartSubModule = subModuleCollection.AddSubModule<CharacterPartSubModule>();
        }

        /// <summary>
        /// Runs the base creation before building the sub-modules, so their fields exist from
        /// creation onward and survive later load and unload cycles.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            InitSubModules();
        }

        protected override void OnDispose()
        {
            // The provider is passed by reference, so the manager can reset the field itself when
            // taking it back.
            Singleton<DynamicAssetManager>.Instance.RecycleDynamicAssetProvider(ref characterIconDAP);
            base.OnDispose();
        }

        /// <summary>
        /// Prepares per-session data: the icon provider, the frame-spread updater, configs and the
        /// two lookup tables. base.OnLoad runs last, after all of these are ready.
        /// </summary>
        protected override void OnLoad()
        {
            characterIconDAP = Singleton<DynamicAssetManager>.Instance.TakeDynamicAssetProvider();
            characterFrameSpreadUpdater = new CharacterFrameSpreadUpdater(characterList);
            CharacterModuleConfig = GetConfig<CharacterModuleConfig>();
            CharacterGeneratorConfig = GetConfig<CharacterGeneratorConfig>();
            // Clears the animation table before it is refilled, so states left from an earlier
            // load do not survive.
            characterAnimationStateConfigElements.Clear();

            var conf = GetConfig<CharacterAnimationStateConfig>();
            foreach (var element in conf.Elements)
            {
                // Keyed by the state's int value; a later element with the same state replaces an
                // earlier one.
                characterAnimationStateConfigElements[(int) element.State] = element;
            }

            InternalExtendedPropertyConfig = GetConfig<InternalExtendedPropertyConfig>();
            foreach (var definition in InternalExtendedPropertyConfig.definitions)
            {
                // The enum is cast to int and widened to the long key, which matches the cast used
                // by the enum-typed TryGetExtendedPropertyDefinition.
                extendedPropertyDefinitions[(int) definition.type] = definition;
            }

            base.OnLoad();
        }

        /// <summary>
        /// Drops all per-session state in roughly the reverse order of OnLoad, then runs the base
        /// unload last.
        /// </summary>
        protected override void OnUnload()
        {
            characterIconDAP?.ReleaseAll();
            characterIconDAP = null;
            characterEntities.Clear();
            characterList.Clear();
            CharacterModuleConfig = null;
            CharacterGeneratorConfig = null;
            // Clearing the delegate discards every listener from the previous session, so
            // listeners must subscribe again after the next load.
            onCharacterListChange = null;
            characterAnimationStateConfigElements.Clear();
            InternalExtendedPropertyConfig = null;
            extendedPropertyDefinitions.Clear();
            // The attendance set is emptied without raising OnAttendanceCountChanged or notifying
            // sub-modules.
            attendanceList.Clear();
            base.OnUnload();
        }

        /// <summary>
        /// Subscribes to three TimeModule day events; OnStop removes the same three handlers, and
        /// the two lists must stay matched or a handler could run twice after a restart.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            var timeModule = TimeModule.Instance;
            timeModule.OnGameDayEnd += OnGameDayEnd;
            timeModule.OnGameDayStart += OnGameDayStart;
            timeModule.OnEndRest += OnEndRest;
        }

        protected override void OnStop()
        {
            // Unsubscribes before base.OnStop, the reverse of OnStart's order.
            var timeModule = TimeModule.Instance;
            timeModule.OnEndRest -= OnEndRest;
            timeModule.OnGameDayEnd -= OnGameDayEnd;
            timeModule.OnGameDayStart -= OnGameDayStart;
            base.OnStop();
        }

        /// <summary>
        /// Attaches the character to jobSlot only when nothing else has claimed that job number. It
        /// returns with no change when the entity has no job, when the job already holds a slot for
        /// jobNumber, or when the pending load cache lists a non-zero slot id for the same number.
        /// For example, a cached entry with that number and SlotId 0 still lets the setup run,
        /// while a non-zero SlotId leaves the assignment to OnAfterLoadArchive.
        /// </summary>
        public void SetCharacterJobIfEmpty(CharacterEntity characterEntity, JobNumber jobNumber, JobSlot jobSlot)
        {
            if (characterEntity.Job == null)
                return;

            if (characterEntity.Job.TryGetJobSlot(jobNumber, out var slot))
                return;

            // The cache lookup uses the profession object as its key, so only entries registered
            // for this exact job instance are checked.
            if (characterJobSlotIdCaches != null &&
                characterJobSlotIdCaches.TryGetValue(characterEntity.Job, out var slotInfos))
                foreach (var item in slotInfos)
                {
                    if (item.JobNumber == jobNumber && item.SlotId != 0)
                        return;
                }


            // Runs only after all three early-return checks have passed.
            jobSlot.SetupCharacter(characterEntity, false);
        }

        /// <summary>
        /// Creates the cache dictionary on first use and gives each profession a list with an
        /// initial capacity of 3. Entries are appended without a duplicate check, so registering
        /// the same info twice stores it twice.
        /// </summary>
        public void RegisterCharacterJobSlotInfo(CharacterProfession characterProfession,
            CharacterJobSlotInfo characterJobSlotInfo)
        {
            if (characterJobSlotIdCaches == null)
            {
                characterJobSlotIdCaches = new Dictionary<CharacterProfession, List<CharacterJobSlotInfo>>();
            }

            if (!characterJobSlotIdCaches.TryGetValue(characterProfession, out var slotInfos))
            {
                slotInfos = new List<CharacterJobSlotInfo>(3);
                characterJobSlotIdCaches[characterProfession] = slotInfos;
            }

            slotInfos.Add(characterJobSlotInfo);
        }

        /// <summary>
        /// Restores this module from an archive. A new archive seeds the locked types from config,
        /// lets every sub-module set up its defaults through NewArchive, and returns without
        /// reading any characters.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
            {
                this.LockPropertyType.AddRange(this.CharacterModuleConfig.LockPropertyType);
                foreach (var subModule in subModuleCollection)
                {
                    subModule.NewArchive();
                }

                return;
            }

            // From here on the archive is an existing one, so the saved data is read instead of
            // config defaults.
            var data = archiveContext.GetData<CharacterModuleArchiveData>();
            if (data.Character == null)
            {
                return;
            }

            // Locks from the save replace the current set entirely; when the saved list is null
            // the set stays empty.
            LockPropertyType.Clear();
            if (data.LockPropertyTypes != null)
                this.LockPropertyType.AddRange(data.LockPropertyTypes);

            // A fresh cache is created with room for twice as many professions as there are saved
            // characters, and it replaces any cache built before the load.
            characterJobSlotIdCaches = new Dictionary<CharacterProfession, List<CharacterJobSlotInfo>>(
                data.Character.CharacterItemPOs.Count * 2
            );

            // First pass: create or reuse each entity, then restore the data that does not depend
            // on other characters.
            foreach (CharacterItem_PO characterItemPO in data.Character.CharacterItemPOs)
            {
                long uniqueId = characterItemPO.UniqueId;
                // An entity that already exists under the same id is reused, so its fields are
                // overwritten in place instead of a duplicate being created.
                if (!characterEntities.TryGetValue(uniqueId, out CharacterEntity characterEntity))
                {
                    Character curCharacter = null;

                    // Both special and mod characters are built through
                    // SpecifiedCharacterSubModule from their id; when it returns null, the plain
                    // constructor below is used instead.
                    if (characterItemPO.IsSpecial)
                    {
                        curCharacter = this.SpecifiedCharacterSubModule.CreateCharacter(uniqueId); //特殊角色，从配置表找到对应的character
                    }
                    else if (characterItemPO.IsModCharacter)
                    {
                        curCharacter = this.SpecifiedCharacterSubModule.CreateCharacter(uniqueId); //特殊角色，从配置表找到对应的character
                    }

                    if (curCharacter == null) //如果是不是或者没有该配置文件,创建它
                    {
                        curCharacter = new Character(uniqueId);
                    }

                    characterEntity = new CharacterEntity(curCharacter);
                    // The entity is registered directly rather than through AddCharacterInstance,
                    // so sub-modules do not get AddCharacterEntity and no list-change callback is
                    // queued for loaded characters.
                    characterEntities[characterEntity.Id] = characterEntity;
                    characterList.Add(characterEntity);
                }

                // The reads run in this order: base data, custom properties, job, then bag items.
                ReadCharacterBasePO(characterItemPO, characterEntity);
                ReadCharacterCustomProperties(characterItemPO, characterEntity);
                ReadJobPO(characterItemPO, characterEntity);
                ReadBagPO(characterItemPO, characterEntity);

                // Exactly four elements are copied into the character's existing statueBuff array;
                // Array.Copy throws if either array holds fewer than four.
                if (characterItemPO.statueBuff != null)
                {
                    Array.Copy(characterItemPO.statueBuff, characterEntity.CharacterInfo.statueBuff, 4);
                }

                // The attendance flag restored by ReadCharacterBasePO is mirrored into the set
                // directly, so neither the sub-modules nor OnAttendanceCountChanged are notified
                // during a load.
                if (characterEntity.IsAttendance)
                {
                    attendanceList.Add(characterEntity);
                }

                // Every sub-module reads its own part of the saved item for this entity.
                foreach (var subModule in subModuleCollection)
                {
                    subModule.LoadCharacterItemPO(characterEntity, characterItemPO);
                }
            }

            // Runs only after every entity exists, so sub-modules can resolve references between
            // characters.
            foreach (var subModule in subModuleCollection)
            {
                subModule.LoadCharacterEntities(archiveContext, characterEntities);
            }

            // Second pass over the same items. Anything restored here can rely on all entities and
            // on the sub-modules' loaded state.
            foreach (CharacterItem_PO characterItemPO in data.Character.CharacterItemPOs)
            {
                long uniqueId = characterItemPO.UniqueId;
                if (characterEntities.TryGetValue(uniqueId, out CharacterEntity characterEntity))
                {
                    // Non-cat characters load their other and extended properties before buffs and
                    // tags are applied below.
                    if (characterItemPO.Job.JobType != CharacterJobType.cat)//加载在校属性之前需要初始化其他属性
                    {
                        characterEntity.CharacterInfo.LoadOtherProperty(characterItemPO.otherProperty);
                        characterEntity.CharacterInfo.LoadExtendedProperty(characterItemPO.ExtendedProperty);    
                    }
                    else
                    {
                        if (characterItemPO.Appearance.Stature == 0)
                            characterItemPO.Appearance.Stature = 0f;

                        // Cats saved with zero fat or zero physique get defaults of 0.2 and 0.1 on
                        // the saved appearance.
                        if (characterItemPO.Appearance.fat == 0)
                            characterItemPO.Appearance.fat = 0.2f;
                        
                        if (characterItemPO.Appearance.Physique == 0)
                            characterItemPO.Appearance.Physique = 0.1f;
                    }

                    // Buffs and tags are restored here rather than in the first pass, after the
                    // sub-modules have loaded.
                    ReadBuffInstancePO(characterItemPO, characterEntity);
                    ReadTagPO(characterItemPO, characterEntity);
                    characterEntity.CharacterInfo.SetPlatformUser(characterItemPO.platformUserID);

                    // The icon is generated last, after every other field of the character has
                    // been restored.
                    characterEntity.CharacterInfo.GenerateIcon();
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole character payload on each save. The locked types are copied into a
        /// new list, so later unlocks do not change data already handed to the archive.
        /// </summary>
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<CharacterModuleArchiveData>();
            Character_PO characterPO = CreateCharacterPO();
            data.Character = characterPO;
            data.LockPropertyTypes = new List<CharacterCustomPropertyType>(this.LockPropertyType);
            foreach (var subModule in subModuleCollection)
            {
                // Sub-modules save their module-level data after the per-character items have been
                // built.
                subModule.SaveCharacterEntities(archiveContext, characterEntities);
            }
        }

        #region 序列化/反序列化

        /// <summary>
        /// Builds one saved item per registered entity that has a job; entities without a job are
        /// left out of the archive.
        /// </summary>
        private Character_PO CreateCharacterPO()
        {
            Character_PO data = new Character_PO();
            foreach (var (characterId, characterEntity) in characterEntities)
            {
                if (characterEntity.Job != null)
                {
                    var characterItem = new CharacterItem_PO();

                    // Each Write helper fills its own part of the item and mirrors the matching
                    // Read helper used in OnLoadArchive.
                    WriteCharacterBasePO(characterItem, characterEntity);
                    WriteCharacterCustomProperties(characterItem, characterEntity);
                    WriteBuffInstancePO(characterItem, characterEntity);
                    WriteBagPO(characterItem, characterEntity);
                    WriteTagPO(characterItem, characterEntity);
                    WriteJobPO(characterItem, characterEntity);

                    // The item is added to the list before the sub-modules write into it, and they
                    // fill the same instance.
                    data.CharacterItemPOs.Add(characterItem);


                    foreach (var subModule in subModuleCollection)
                    {
                        subModule.SaveCharacterItemPO(characterEntity, characterItem);
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// 将角色的基础数据写入到PO中
        /// </summary>
        /// <param name="characterItemPO">角色的PO数据</param>
        /// <param name="characterEntity">角色数据</param>
        private static void WriteCharacterBasePO(CharacterItem_PO characterItemPO, CharacterEntity characterEntity)
        {
            Character _data = characterEntity.CharacterInfo;

            // Location holds x, y and z at indices 0 to 2 and the Y rotation at index 3;
            // ReadCharacterBasePO reads the same layout.
            ArchiveUtil.FillVector3(characterItemPO.Location, characterEntity.Position, 0);
            characterItemPO.Location[3] = characterEntity.RotationY;
            characterItemPO.UniqueId = _data.Id;
            characterItemPO.IsSpecial = _data.IsSpecial;
            characterItemPO.IsModCharacter = _data.IsModCharacter;
            characterItemPO.IsGreat = _data.isGreat;
            // A character without a platform user stores a null id.
            characterItemPO.platformUserID = _data.platformUser?.id;
            characterItemPO.Name = _data.Name;
            // Age is narrowed to a byte, so only values from 0 to 255 survive a save and load.
            characterItemPO.Age = (byte) _data.Age;
            characterItemPO.Appearance = _data.Appearance;
            characterItemPO.jobSuitID = _data.jobSuitID;
            // Two bytes hold sex at index 0 and sexual orientation at index 1; the read side casts
            // each back to Sex.
            characterItemPO.Sex[0] = (byte) _data.Sex;
            characterItemPO.Sex[1] = (byte) _data.SexualOrientation;

            // The inner call fills NatureMatrix with Nature and returns the same array, and the
            // outer call then writes NaturePro into it starting at index 2.
            ArchiveUtil.FillVector2(
                ArchiveUtil.FillVector2(
                    characterItemPO.NatureMatrix,
                    _data.Nature
                ),
                _data.NaturePro,
                2);

            characterItemPO.MoralityType = _data.MoralityType;
            characterItemPO.Money = _data.Money;
            characterItemPO.FamilyCircumstancesType = _data.FamilyCircumstancesType;
            characterItemPO.CommutingType = _data.rawCommutingType;
            // A new BasePropertyConfig is built from the live base property; ReadCharacterBasePO
            // copies it back with SetTo.
            characterItemPO.BaseProperty = new BasePropertyConfig(_data.baseProperty);
            // The extended property is serialized here; OnLoadArchive restores it in the second
            // pass, and only for non-cat characters.
            characterItemPO.ExtendedProperty = _data.ExtendedProperty.Save();
            characterItemPO.statueBuff = _data.statueBuff;
            characterItemPO.IsGoOut = characterEntity.IsGoOut;
            characterItemPO.WantGoHome = characterEntity.WantToGoHome;
            characterItemPO.IsSleep = characterEntity.IsSleep;
            characterItemPO.IsAttendance = characterEntity.IsAttendance;
            characterItemPO.IsVisable = characterEntity.IsVisible;
            characterItemPO.Satisfaction = _data.Satisfaction;
            // Only the raw value is stored, and the read side assigns it back through RawValue.
            characterItemPO.ManagementDifficulty = _data.ManagementDifficulty.RawValue;

            characterItemPO.confessFailCounter = _data.confessFailCounter;
            characterItemPO.loseFriendCounter = _data.loseFriendCounter;

            characterItemPO.selectCount = characterEntity.SelectCount;
        }

        /// <summary>
        /// Restores the fields written by WriteCharacterBasePO onto an existing entity. The id is
        /// not read here, because the entity was created with it.
        /// </summary>
        private static void ReadCharacterBasePO(CharacterItem_PO characterItemPO,
            CharacterEntity characterEntity)
        {
            Character curCharacter = characterEntity.CharacterInfo;

            curCharacter.Name = characterItemPO.Name;
            curCharacter.Age = characterItemPO.Age;
            curCharacter.isGreat = characterItemPO.IsGreat;
            curCharacter.IsSpecial = characterItemPO.IsSpecial;
            curCharacter.IsModCharacter = characterItemPO.IsModCharacter;

            curCharacter.Appearance = characterItemPO.Appearance;
            // Suit and commuting type go through setter methods instead of direct field writes, so
            // any extra work those methods do runs on load.
            curCharacter.SetSuit(characterItemPO.jobSuitID);

            curCharacter.Sex = (Sex) characterItemPO.Sex[0];
            curCharacter.SexualOrientation = (Sex) characterItemPO.Sex[1];

            curCharacter.MoralityType = characterItemPO.MoralityType;
            curCharacter.Money = characterItemPO.Money;
            curCharacter.FamilyCircumstancesType = characterItemPO.FamilyCircumstancesType;
            curCharacter.SetCommutingType(characterItemPO.CommutingType);
            curCharacter.Satisfaction = characterItemPO.Satisfaction;
            curCharacter.ManagementDifficulty.RawValue = characterItemPO.ManagementDifficulty;

            curCharacter.confessFailCounter = characterItemPO.confessFailCounter;
            curCharacter.loseFriendCounter = characterItemPO.loseFriendCounter;

            characterEntity.SelectCount = characterItemPO.selectCount;

            // Copies the saved values into the character's existing baseProperty object instead of
            // replacing it.
            characterItemPO.BaseProperty.SetTo(curCharacter.baseProperty);

            // Position and rotation come from the four-slot Location array written by
            // WriteCharacterBasePO.
            characterEntity.SetPosition(ArchiveUtil.ToVector3(characterItemPO.Location));
            characterEntity.SetRotation(characterItemPO.Location[3]);

            characterEntity.IsGoOut = characterItemPO.IsGoOut;
            characterEntity.WantToGoHome = characterItemPO.WantGoHome;
            characterEntity.IsAttendance = characterItemPO.IsAttendance;

            // Sleep is restored through SetIsSleepOnlyValue rather than by calling Sleep.
            characterEntity.SetIsSleepOnlyValue(characterItemPO.IsSleep);
            characterEntity.SetVisable(characterItemPO.IsVisable);
        }

        /// <summary>
        /// 将角色的动态属性写入到角色数据中
        /// </summary>
        /// <param name="characterItemPO">角色的PO数据</param>
        /// <param name="characterEntity">角色数据</param>
        private static void WriteCharacterCustomProperties(CharacterItem_PO characterItemPO,
            CharacterEntity characterEntity)
        {
            // The array is sized to the dictionary's count, and index advances once per entry, so
            // every slot is filled.
            characterItemPO.CustomProperties =
                new CustomProperty_PO[characterEntity.CharacterInfo.CharacterCustomProperties.Count];
            int index = 0;
            foreach (var (key, characterCustomProperty) in characterEntity.CharacterInfo.CharacterCustomProperties)
            {
                // Each property is stored as JsonUtility JSON, so only fields that JsonUtility
                // serializes survive a save.
                characterItemPO.CustomProperties[index++] = new CustomProperty_PO()
                {
                    PropertyType = characterCustomProperty.PropertyType,
                    Data = JsonUtility.ToJson(characterCustomProperty)
                };
            }
        }

        /// <summary>
        /// 将角色动态属性从角色PO数据读取到游戏数据中
        /// </summary>
        /// <param name="characterItemPO">角色的PO数据</param>
        /// <param name="characterEntity">角色数据</param>
        private static void ReadCharacterCustomProperties(CharacterItem_PO characterItemPO,
            CharacterEntity characterEntity)
        {
            // Saved JSON overwrites the entity's existing property objects. Saved property types
            // the entity no longer provides are skipped, which makes the load tolerant of removed
            // property types.
            for (int i = 0; i < characterItemPO.CustomProperties.Length; i++)
            {
                var characterCustomProperty = characterItemPO.CustomProperties[i];
                var property = characterEntity.GetCharacterCustomProperty(characterCustomProperty.PropertyType);
                if (property != null)
                    JsonUtility.FromJsonOverwrite(characterCustomProperty.Data, property);
            }
        }

        /// <summary>
        /// Stores each buff's config id and remaining time. If anything throws, the exception is
        /// logged and the array keeps whatever entries were written before the failure.
        /// </summary>
        private static void WriteBuffInstancePO(CharacterItem_PO characterItemPO, CharacterEntity characterEntity)
        {
            try
            {
                characterItemPO.Buffs = new BuffInstance_PO[characterEntity.CharacterInfo.Buffs.Count];
                for (int i = 0; i < characterEntity.CharacterInfo.Buffs.Count; i++)
                {
                    CharacterBuffItem characterBuffItem = characterEntity.CharacterInfo.Buffs[i];
                    float leftTime = characterBuffItem.GetLeftTime();
                    var buffInstancePO = new BuffInstance_PO
                    {
                        configId = characterBuffItem.BuffData.id,
                        RemainingTime = leftTime
                    };
                    characterItemPO.Buffs[i] = buffInstancePO;
                }
            }
            catch (Exception e)
            {
                Log.CLogger.LogException(e);
            }
        }

        private void ReadBuffInstancePO(CharacterItem_PO characterItemPO, CharacterEntity characterEntity)
        {
            // Entries with a config id of 0 are ignored; the others are re-added with their saved
            // remaining time.
            for (int index = 0; index < characterItemPO.Buffs.Length; index++)
            {
                BuffInstance_PO buffInstancePO = characterItemPO.Buffs[index];
                if (buffInstancePO.configId != 0)
                {
                    characterEntity.AddBuff(buffInstancePO.configId, buffInstancePO.RemainingTime, true);
                }
            }
        }

        /// <summary>
        /// Items are stored by InstanceId only; the item objects themselves are saved by
        /// GameItemModule.
        /// </summary>
        private void WriteBagPO(CharacterItem_PO characterItemPo, CharacterEntity characterEntity)
        {
            characterItemPo.bagData = new long[characterEntity.BagItem.Count];
            for (int index = 0; index < characterEntity.BagItem.Count; index++)
            {
                characterItemPo.bagData[index] = characterEntity.BagItem[index].InstanceId;
            }

            characterItemPo.ownerData = new long[characterEntity.OwnerItem.Count];
            for (int index = 0; index < characterEntity.OwnerItem.Count; index++)
            {
                characterItemPo.ownerData[index] = characterEntity.OwnerItem[index].InstanceId;
            }
        }

        /// <summary>
        /// Resolves saved item ids against GameItemModule's ItemList. The class is marked to come
        /// after GameItemModule, and this lookup needs its items to be loaded already.
        /// </summary>
        private void ReadBagPO(CharacterItem_PO characterItemPo, CharacterEntity characterEntity)
        {
            for (int i = 0; i < characterItemPo.bagData.Length; i++)
            {
                long guid = characterItemPo.bagData[i];
                // An id of 0 or an item that no longer exists is skipped, so a missing item
                // silently leaves the bag shorter.
                if (guid != 0 && GameItemModule.Instance.ItemList.TryGetValue(guid, out var gameItemInstance))
                {
                    characterEntity.AddBagItem(gameItemInstance, false, CharacterBonePart.RightHand, -1, false);
                }
            }

            for (int i = 0; i < characterItemPo.ownerData.Length; i++)
            {
                long guid = characterItemPo.ownerData[i];
                // Owned items only get their owner reference restored; unknown ids, including 0,
                // simply miss the lookup.
                if (GameItemModule.Instance.ItemList.TryGetValue(guid, out var gameItemInstance))
                {
                    gameItemInstance.ownerCharacter = characterEntity;
                }
            }
        }

        /// <summary>
        /// Saves only the tag ids taken from the tag dictionary's values; failures are logged and
        /// the array keeps the ids written so far.
        /// </summary>
        private static void WriteTagPO(CharacterItem_PO characterItemPO, CharacterEntity characterEntity)
        {
            try
            {
                List<CharacterTagItem> dataTags =
                    new List<CharacterTagItem>(characterEntity.CharacterInfo.Tags.Values);
                characterItemPO.TagsData = new long[dataTags.Count];
                for (int i = 0; i < dataTags.Count; i++)
                {
                    characterItemPO.TagsData[i] = dataTags[i].Tag.id;
                }
            }
            catch (Exception e)
            {
                Log.CLogger.LogException(e);
            }
        }

        private void ReadTagPO(CharacterItem_PO characterItemPO, CharacterEntity characterEntity)
        {
            // A null tag array is tolerated and zero ids are skipped; every other id is resolved
            // through TagAndBuffModule.
            if (characterItemPO.TagsData != null)
            {
                for (int i = 0; i < characterItemPO.TagsData.Length; i++)
                {
                    long tagId = characterItemPO.TagsData[i];
                    if (tagId != 0)
                    {
                        characterEntity.AddTag(TagAndBuffModule.Instance.GetTag(tagId));
                    }
                }
            }
        }

        /// <summary>
        /// Only jobs that opt into generic serialization store their type and JSON. Every other
        /// case, including a missing job, is written as CharacterJobType.all, which ReadJobPO
        /// skips, so the character keeps the job it already has.
        /// </summary>
        private static void WriteJobPO(CharacterItem_PO characterItemPo, CharacterEntity characterEntity)
        {
            JobInstance_PO jobInstancePO = default(JobInstance_PO);
            CharacterProfession job = characterEntity.CharacterInfo.Job;
            if (job != null && job.UseGenericSerialization)
            {
                jobInstancePO.JobType = job.JobType;
                jobInstancePO.Data = UnityEngine.JsonUtility.ToJson(job);
            }
            else
            {
                jobInstancePO.JobType = CharacterJobType.all;
            }

            characterItemPo.Job = jobInstancePO;
        }

        /// <summary>
        /// Rebuilds the job from the saved type and JSON. The types all, parent and npc are skipped
        /// entirely.
        /// </summary>
        private void ReadJobPO(CharacterItem_PO characterItemPO, CharacterEntity characterEntity)
        {
            switch (characterItemPO.Job.JobType)
            {
                case CharacterJobType.all:
                case CharacterJobType.parent:
                case CharacterJobType.npc:
                    break;
                default:
                    // An existing job is reused and overwritten. Otherwise the factory creates one
                    // for the saved type, and a null result leaves the character without a job.
                    CharacterProfession characterProfession = characterEntity.Job ??
                                                              Singleton<CharacterProfessionFactory>.Instance
                                                                  .CreateCharacterProfession(characterItemPO.Job
                                                                      .JobType);

                    if (characterProfession == null)
                        break;

                    // Empty JSON keeps the job's default field values.
                    if (!string.IsNullOrEmpty(characterItemPO.Job.Data))
                    {
                        JsonUtility.FromJsonOverwrite(characterItemPO.Job.Data, characterProfession);
                    }

                    characterEntity.SetJob(characterProfession);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Attaches cached job slots once every module has finished loading. Each cached profession
        /// whose character entity is set is placed into every slot that OrganizationModule can
        /// resolve from the saved guid, and unresolved guids are skipped.
        /// </summary>
        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            if (characterJobSlotIdCaches is {Count: > 0})
            {
                foreach (var (characterProfession, jobSlots) in characterJobSlotIdCaches)
                {
                    if (characterProfession.CharacterEntity is {} characterEntity)
                    {
                        foreach (var jobSlotInfo in jobSlots)
                        {
                            if (OrganizationModule.Instance.TryGetJobSlotFromGuid(jobSlotInfo.SlotId, out var jobSlot))
                            {
                                jobSlot.SetupCharacter(characterEntity);
                            }
                        }
                    }
                }

                // The cache is dropped after use, so later SetCharacterJobIfEmpty calls no longer
                // defer to it.
                characterJobSlotIdCaches = null;
            }

            // Listeners fire after the slots are attached and are then removed, so each
            // subscription lasts for one load.
            OnLoadCompletely?.Invoke();
            OnLoadCompletely = null;
        }


        #region 特殊角色接口

        /// <summary>
        /// 补充伟人角色实例
        /// </summary>
        /// <param name="staff"></param>
        public CharacterEntity AddGreatStaff(SecificCharacterAsset staff)
        {
            // Builds the character from the asset and returns null when that fails, before
            // anything is registered.
            Character character = Character.CreateCharacterFromConfig(staff);

            if (character == null)
            {
                return null;
            }

            // Staff custom properties are generated before registration, so sub-modules see them
            // in AddCharacterEntity.
            CharacterGeneratorConfig.GenStaffCustomProperty(character);
            var entity = this.AddCharacterInstance(character);
            // The new entity is woken immediately and the player is then shown a localized
            // confirmation with the character's name and icon.
            entity.WakeUp(false);
            CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("精英招募成功", null),
                Framework.I18nMgr.GetFormartText("伟人入职soft弹窗描述", "<color=#3278A0>{0}</color>招募成功！快去学校里看看吧。", new object[] { character.CharacterName }),
                character.Icon
            );
            return entity;
        }

        /// <summary>
        /// Registers a character, and does nothing new if its id is already known: it returns the
        /// existing entity and ignores the passed Character object.
        /// </summary>
        public CharacterEntity AddCharacterInstance(Character curCharacter)
        {
            if (characterEntities.TryGetValue(curCharacter.Id, out var entity))
                return entity;

            // Great students are recorded in the recruit sub-module's generatedEliteStudents set
            // by id.
            if (curCharacter.isGreat && curCharacter.Job is Student)
                StudentRecruitSubModule.generatedEliteStudents.Add(curCharacter.Id);

            CharacterEntity characterEntity = new CharacterEntity(curCharacter);
            characterList.Add(characterEntity);
            characterEntities.Add(characterEntity.Id, characterEntity);
            // New entities start at the world origin until something moves them.
            characterEntity.SetPosition(Vector3.zero);

            foreach (var subModule in subModuleCollection)
            {
                subModule.AddCharacterEntity(characterEntity);
            }

            // Only sets a flag; the next OnUpdate invokes onCharacterListChange once, so adding
            // three characters in one frame produces a single callback.
            onCharacterListChangeTag = true;

            return characterEntity;
        }

        /// <summary>
        /// Unregisters a character and tears it down. Remove with an out value replaces the
        /// parameter with the stored entity, so teardown runs on the registered instance, and an
        /// unknown id returns with nothing changed.
        /// </summary>
        public void RemoveCharacterInstance(CharacterEntity curCharacter)
        {
            if (!characterEntities.Remove(curCharacter.Id, out curCharacter))
                return;

            characterList.Remove(curCharacter);
            onCharacterListChangeTag = true;
            // The destroy flag is set before any callback runs, so code reached from the teardown
            // can see the entity as destroyed.
            curCharacter.isDestroy = true;


            // The steps run in order: BeforeRemove, sub-module removal, attendance logout, job
            // shutdown, the OnCharacterRemove event, then AfterRemove. An exception is logged and
            // skips the remaining steps, but the entity stays unregistered.
            try
            {
                curCharacter.BeforeRemove();


                foreach (var subModule in subModuleCollection)
                {
                    subModule.RemoveCharacterEntity(curCharacter);
                }

                if (curCharacter.IsAttendance)
                    AttendanceLogout(curCharacter);

                curCharacter.Job?.Shutdown();

                OnCharacterRemove?.Invoke(curCharacter);

                curCharacter.AfterRemove();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The proximity queries and octree updates are forwarded unchanged to the collision
        /// sub-module; a count of -1 is passed through as given.
        /// </summary>
        public void GetNearbyCharacter(Vector3 worldPos, Vector3 range,
            HashSet<CharacterEntity> characterEntities, int count = -1)
        {
            characterCollisionSubModule.GetNearbyCharacter(worldPos, range, characterEntities, count);
        }

        public void GetNearbyCharacter(Vector3 worldPos, Vector3 range,
            List<CharacterEntity> list, int count = -1)
        {
            characterCollisionSubModule.GetNearbyCharacter(worldPos, range, list, count);
        }

        /// <summary>
        /// Octree maintenance is forwarded to the collision sub-module by grid position; the int3
        /// overload serves Unity.Mathematics callers.
        /// </summary>
        public void SetCharacterToOcTree(Vector3Int gridPos, CharacterEntity characterEntity)
        {
            characterCollisionSubModule.SetCharacterToOcTree(gridPos, characterEntity);
        }

        public void UpdateCharacterOcTree(Vector3Int gridPos, CharacterEntity characterEntity)
        {
            characterCollisionSubModule.UpdateCharacterOcTree(gridPos, characterEntity);
        }

        public void UpdateCharacterOcTree(int3 gridPos, CharacterEntity characterEntity)
        {
            characterCollisionSubModule.UpdateCharacterOcTree(gridPos, characterEntity);
        }

        public void RemoveCharacterToOcTree(CharacterEntity characterEntity)
        {
            characterCollisionSubModule.RemoveCharacterToOcTree(characterEntity);
        }
        #endregion

        #region 事件

        /// <summary>
        /// 休息结束时调用
        /// </summary>
        /// <param name="day"></param>
        private void OnEndRest(int day)
        {
            // Puts commuting characters to sleep and clears their behaviours when rest ends.
            // Characters without a job, cats, the president while third-person mode is on, and
            // Stay commuters are skipped.
            for (var i = 0; i < characterList.Count; i++)
            {
                var characterEntity = characterList[i];

                if (characterEntity.Job == null ||
                    characterEntity.Job.JobType == CharacterJobType.cat) continue;

                if (characterEntity.Job.JobType == CharacterJobType.president && ThirdPersonMode.Instance.isEnable)
                    continue;

                // Listed commuting types break out of the switch and fall through to Sleep. Stay's
                // continue applies to the for loop, skipping the character, and any unlisted value
                // also falls through to Sleep.
                switch (characterEntity.CharacterInfo.CommutingType)
                {
                    case CommutingType.Foot:
                    case CommutingType.Bicycle:
                    case CommutingType.Bus:
                    case CommutingType.Subway:
                    case CommutingType.PrivateCar:
                    case CommutingType.MajorPublicInstitution:
                    case CommutingType.Airplane:
                        break;
                    case CommutingType.Stay:
                        continue;
                }

                characterEntity.Sleep(false);
                characterEntity.ClearAllBehaviour();
            }
        }

        /// <summary>
        /// 天数刷新时调用1
        /// </summary>
        /// <param name="day"></param>
        private void OnGameDayStart(int day)
        {
            // The log line includes the current day hours.
            Log.CLogger.Log("唤醒所有角色" + TimeModule.Instance.DayHours);
            // Each character gets its own try block, so one failure is logged and the loop carries
            // on with the next character.
            for (var i = 0; i < characterList.Count; i++)
            {
                var characterEntity = characterList[i];
                try
                {
                    // Cats are skipped only when CharacterInfo.Job is set; a character without a
                    // job still goes through the switch.
                    if (characterEntity.CharacterInfo.Job != null &&
                        characterEntity.Job.JobType == CharacterJobType.cat)
                        continue;

                    switch (characterEntity.CharacterInfo.CommutingType)
                    {
                        // Characters who stay on site have their day state reset, are woken, and
                        // get one queued behaviour by id after their behaviours are cleared.
                        case CommutingType.Stay:
                            characterEntity.ResetCharacterStateByDayEnd();
                            characterEntity.WakeUp();
                            characterEntity.ClearAllBehaviour();
                            characterEntity.AddBehaviourById(5317844695206905753); // 回到床上
                            break;
                        case CommutingType.Foot:
                        case CommutingType.Bus:
                        case CommutingType.Subway:
                        case CommutingType.PrivateCar:
                        case CommutingType.MajorPublicInstitution:
                        case CommutingType.Airplane:
                        // Every other commuting type, including Bicycle and unlisted values, ends
                        // up here: sleep is cleared, behaviours are dropped and the character is
                        // woken.
                        default:
                            characterEntity.Sleep(false);
                            characterEntity.ClearAllBehaviour();
                            characterEntity.WakeUp(false);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// 天数刷新时调用2和3
        /// </summary>
        /// <param name="day"></param>
        private void OnGameDayEnd(int day)
        {
            // The log line includes the current day hours.
            Log.CLogger.Log("所有角色回家" + TimeModule.Instance.DayHours);
            for (var i = 0; i < characterList.Count; i++)
            {
                var characterEntity = characterList[i];
                // The same skip rules as OnEndRest apply: no job, cats, and Stay commuters through
                // the loop-level continue.
                if (characterEntity.Job == null ||
                    characterEntity.Job.JobType == CharacterJobType.cat) continue;

                switch (characterEntity.CharacterInfo.CommutingType)
                {
                    case CommutingType.Foot:
                    case CommutingType.Bicycle:
                    case CommutingType.Bus:
                    case CommutingType.Subway:
                    case CommutingType.PrivateCar:
                    case CommutingType.MajorPublicInstitution:
                    case CommutingType.Airplane:
                        break;
                    case CommutingType.Stay:
                        continue;
                }

                try
                {
                    // A character still occupying an interaction slot has its node marked failed
                    // and finished, the interaction ended, and Hosting cleared, before behaviours
                    // are reset.
                    if (characterEntity.Hosting != null && characterEntity.Hosting.curSlot != null)
                    {
                        if (characterEntity.Hosting.node != null)
                        {
                            characterEntity.Hosting.node.Failed = true;
                            characterEntity.Hosting.node.finishIntractive = true;
                        }

                        characterEntity.Hosting.curSlot.EndInteractive(characterEntity.Hosting);
                        characterEntity.Hosting = null;
                    }

                    // Sleeping characters keep their behaviours; the hosting release above still
                    // applies to them.
                    if (characterEntity.IsSleep) continue;

                    characterEntity.ClearAllBehaviour();
                    // Only characters who are out and whose job type has a behaviour config get
                    // the go-home group; the others are left with no behaviours.
                    if (characterEntity.IsGoOut &&
                        CharacterBehaviourSubModule.TryGetJobBehaviourConfig(characterEntity.Job.JobType,
                            out var jobConfig))
                    {
                        characterEntity.AddBehaviourGroupById(jobConfig.GoHomeBehaviourId, null, -1f, 999999f);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        #endregion

        /// <summary>
        /// 可以外出
        /// </summary>
        /// <param name="characterEntity"></param>
        public bool CheckCanGoOut(CharacterEntity characterEntity)
        {
            // The checks run in order: cats may always go out, and everyone else needs a non-rest
            // period, a started game day and no active dispatch.
            if (characterEntity.Job.JobType == CharacterJobType.cat) return true;
            if (TimeModule.Instance.IsRest) return false;
            if (!TimeModule.Instance.IsGameDayStart) return false;
            if (characterEntity.IsInDispatch) return false;
            return true;
        }

        /// <summary>
        /// Validity means being registered by id, so an entity removed through
        /// RemoveCharacterInstance becomes invalid even though the object still exists.
        /// </summary>
        public bool IsValidCharacter(CharacterEntity characterEntity)
        {
            if (characterEntity == null) return false;
            return characterEntities.ContainsKey(characterEntity.Id);
        }

        public bool IsValidCharacter(long id)
        {
            return characterEntities.ContainsKey(id);
        }

        public bool TryGetCharacterEntity(long id, out CharacterEntity characterEntity)
        {
            return characterEntities.TryGetValue(id, out characterEntity);
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public CharacterEntity GetCharacterEntity(long id) => characterEntities.GetValueOrDefault(id);

        #region IUpdatable接口实现
        /// <summary>
        /// Runs once per frame. The list-change callback is flushed before the map check, so it
        /// still fires while no map is loaded, and the flag is reset even if a listener throws.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            if (onCharacterListChangeTag)
            {
                try
                {
                    onCharacterListChange?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                onCharacterListChangeTag = false;
            }

            if (!MapModule.Instance.MapIsLoaded)
                return;

            // Satisfaction advances with unscaled real time, so Time.timeScale does not affect it,
            // while the frame-spread updater below uses TimeModule's game delta.
            float unscaledDeltaTime = Time.unscaledDeltaTime;

            foreach (var character in characterList)
            {
                character.UpdateSatisfaction(unscaledDeltaTime);
            }

            float gameDeltaTime = TimeModule.Instance.GameDeltaTime;
            characterFrameSpreadUpdater.Update(gameDeltaTime);
            try
            {
                // Behaviour update exceptions are logged so they do not stop the rest of the frame
                // loop.
                characterBehaviourSubModule.Update();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        #endregion

        /// <summary>
        /// Hides every bag item carried by students and staff; other jobs are left unchanged, and
        /// each item's failure is logged separately.
        /// </summary>
        public void HideAllCharacterBagItem()
        {
            foreach (var characterEntity in characterList)
            {
                if (characterEntity.Job is Student or Staff)
                {
                    foreach (var characterEntityBagItem in characterEntity.BagItem)
                    {
                        try
                        {
                            characterEntityBagItem.isVisable = false;
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides only bag, shoe and hat items for students and staff in the given list. Null lists,
        /// null entities and null bags are skipped.
        /// </summary>
        public void HideAllCharacterSpecialBagItem(IReadOnlyList<CharacterEntity> characterEntities)
        {
            if (characterEntities == null) return;
            foreach (var characterEntity in characterEntities)
            {
                if (characterEntity == null) continue;
                if (characterEntity.Job is Student or Staff)
                {
                    if (characterEntity.BagItem != null)
                        foreach (var gameItemInstance in characterEntity.BagItem)
                        {
                            try
                            {
                                // The item type is tested bit by bit. An item whose type has the
                                // Shoe bit but not the Bag bit is caught by the second branch and
                                // hidden too, while an item with none of the three bits stays
                                // visible.
                                if (((int) gameItemInstance.template.type &
                                     (int) ItemType_Cloth.ItemType_Cloth_Bag) > 0)
                                {
                                    gameItemInstance.Visable = false;
                                }
                                else if (((int) gameItemInstance.template.type &
                                          (int) ItemType_Cloth.ItemType_Cloth_Shoe) > 0)
                                {
                                    gameItemInstance.Visable = false;
                                }
                                else if (((int) gameItemInstance.template.type &
                                          (int) ItemType_Cloth.ItemType_Cloth_Hat) > 0)
                                {
                                    gameItemInstance.Visable = false;
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                }
            }
        }

        #region 基于动态属性获取角色动画

        /// <summary>
        /// Static scratch collections shared by every call on every instance. The dictionary is
        /// cleared at the start of each de-duplication, and the list at the start of each
        /// GetCurrentCharacterAnimationState.
        /// </summary>
        private static Dictionary<int, int> uniqueAnimationStateDict = new Dictionary<int, int>();
        private static List<CharacterAnimationStateWeight> characterAnimationStateWeights = new List<CharacterAnimationStateWeight>(128);

        /// <summary>
        /// Appends candidate states to the caller's list without clearing it first. With isUnique
        /// set, entries with the same state collapse to the one with the higher weight. The list is
        /// then sorted by weight, highest first. For example, Sad 0.3, Happy 0.5, Sad 0.7 becomes
        /// Sad 0.7, Happy 0.5.
        /// </summary>
        public void GetCharacterAnimationWeightList(CharacterEntity characterEntity, List<CharacterAnimationStateWeight> animationStateWeights, bool isUnique = true)
        {
            InternalGetCharacterAnimationWeightList(characterEntity, animationStateWeights);

            if (animationStateWeights.Count > 1)
            {
                if (isUnique)
                {
                    uniqueAnimationStateDict.Clear();
                    for (int i = 0; i < animationStateWeights.Count; i++)
                    {
                        var weight = animationStateWeights[i];
                        int state = (int) weight.State;
                        if (uniqueAnimationStateDict.TryGetValue(state, out var existWeightIndex))
                        {
                            // On a tie the later entry replaces the earlier one, because the
                            // replacement runs unless the stored weight is strictly greater.
                            if (!(animationStateWeights[existWeightIndex].Weight > weight.Weight))
                            {
                                animationStateWeights[existWeightIndex] = weight;
                            }

                            // The duplicate is removed and i is stepped back so the element that
                            // moved into this index is examined next. Stored indices stay valid
                            // because they all point to positions before i.
                            animationStateWeights.RemoveAt(i);
                            i--;
                            continue;
                        }

                        uniqueAnimationStateDict[state] = i;
                    }
                }

                animationStateWeights.Sort(characterAnimationStateSortMethod);
            }
        }

        /// <summary>
        /// b is compared with a, which sorts weights in descending order.
        /// </summary>
        private static Comparison<CharacterAnimationStateWeight> characterAnimationStateSortMethod =
            (a, b) => Comparer<float>.Default.Compare(b.Weight, a.Weight);

        /// <summary>
        /// Picks the single highest-weighted state without sorting. It returns Normal when there
        /// are no candidates and the first one on ties, because the comparison is strictly greater.
        /// </summary>
        public CharacterAnimationState GetCurrentCharacterAnimationState(CharacterEntity characterEntity)
        {
            characterAnimationStateWeights.Clear();
            InternalGetCharacterAnimationWeightList(characterEntity, characterAnimationStateWeights);

            int count = characterAnimationStateWeights.Count;

            if (count == 0) return CharacterAnimationState.Normal;
            var animationState = characterAnimationStateWeights[0].State;
            if (count == 1) return animationState;
            var weight = characterAnimationStateWeights[0].Weight;
            for (int i = 1; i < count; i++)
            {
                var stateWeight = characterAnimationStateWeights[i];
                if (stateWeight.Weight > weight)
                {
                    animationState = stateWeight.State;
                    weight = stateWeight.Weight;
                }
            }

            return animationState;
        }

        /// <summary>
        /// Collects candidate weights in a fixed order: custom properties implementing
        /// ICustomCharacterAnimation for each type listed by CharacterPropertyModule, then the
        /// animation state sub-module, then the current behaviour's overrides, then the interaction
        /// slot's wait state. The parameter shadows the static scratch list of the same name.
        /// </summary>
        private void InternalGetCharacterAnimationWeightList(CharacterEntity characterEntity,
            List<CharacterAnimationStateWeight> characterAnimationStateWeights)
        {
            var properties = characterEntity.CharacterInfo.CharacterCustomProperties;
            var customAnimationTypes = CharacterPropertyModule.Instance.CustomAnimationTypes;
            int count = customAnimationTypes.Count;
            for (int i = 0; i < count; i++)
            {
                if (properties.TryGetValue(customAnimationTypes[i], out var property) &&
                    property is ICustomCharacterAnimation customCharacterAnimation)
                {
                    customCharacterAnimation.CalcAnimation(characterAnimationStateWeights);
                }
            }

            characterAnimationStateSubModule.GetAnimationState(characterEntity, characterAnimationStateWeights);

            var currentBehaviour = characterEntity.currentBehaviour;
            // With no current behaviour the count is 0 and no overrides are added.
            count = currentBehaviour?.OverwrideAnimationState.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                characterAnimationStateWeights.Add(currentBehaviour.OverwrideAnimationState[i]);
            }

            // The slot's wait state is added only when the character occupies an InteractiveSlot
            // that has UseAnimationState set.
            if (characterEntity?.Hosting?.curSlot is InteractiveSlot slot && slot.UseAnimationState)
            {
                characterAnimationStateWeights.Add(slot.WaitAnimationState);
            }
        }

        /// <summary>
        /// Returns null when the winning state has no config element.
        /// </summary>
        public CharacterAnimationStateConfigElement GetCharacterAnimationStateConfigElement(
            CharacterEntity characterEntity)
        {
            var state = (int) GetCurrentCharacterAnimationState(characterEntity);
            if (!characterAnimationStateConfigElements.TryGetValue(state, out var config))
                return null;
            return config;
        }

        /// <summary>
        /// Adds a weight interpolated within the state's configured range. Mathf.Lerp clamps t to 0
        /// to 1, so a range of 0.2 to 1.0 with t at 0.5 gives 0.6, and t at 2 gives 1.0. A state
        /// without config adds nothing.
        /// </summary>
        public void AddStateByValue(ICollection<CharacterAnimationStateWeight> list, CharacterAnimationState state,
            float t)
        {
            if (!characterAnimationStateConfigElements.TryGetValue((int) state, out var config))
                return;
            list.Add(new CharacterAnimationStateWeight()
            {
                State = state,
                Weight = Mathf.Lerp(config.weightRange.x, config.weightRange.y, t)
            });
        }

        /// <summary>
        /// Same lookup as the element getters, reported through a bool instead of null.
        /// </summary>
        public bool TryGetCharacterAnimationStateConfigElement(CharacterAnimationState animationState,
            out CharacterAnimationStateConfigElement element)
        {
            return characterAnimationStateConfigElements.TryGetValue((int) animationState, out element);
        }

        public CharacterAnimationStateConfigElement GetCharacterAnimationStateConfigElement(
            CharacterAnimationState animationState)
        {
            // Returns null when the state has no config element.
            if (!characterAnimationStateConfigElements.TryGetValue((int) animationState, out var config))
                return null;

            return config;
        }

        #endregion

        /// <summary>
        /// 创建临时角色列表(外观预览等)
        /// </summary>
        /// <param name="appearances"></param>
        /// <returns></returns>
        public List<CharacterEntity> CreateTempCharacterList(List<Appearance> appearances)
        {
            // Each temporary character gets a fresh unique id and an NPC job and is registered
            // through AddCharacterInstance, so it is a real registered entity that sub-modules
            // see. Callers must pass the result to RemoveTempCharacterList to unregister them.
            var characterList = new List<CharacterEntity>(appearances.Count);

            foreach (var appearance in appearances)
            {
                Character character = new Character(Utilities.NewUniqueLongId());
                character.SetJob(new NPC());
                var entity = AddCharacterInstance(character);
                // The appearance is set after registration, and the icon is generated from it.
                character.Appearance = appearance;
                character.GenerateIcon();
                characterList.Add(entity);
            }

            return characterList;
        }

        /// <summary>
        /// 移除临时角色列表
        /// </summary>
        /// <param name="characterEntities"></param>
        public void RemoveTempCharacterList(List<CharacterEntity> characterEntities)
        {
            // Removes each entity in turn; an exception for one entity is logged and the rest are
            // still removed.
            foreach (var characterEntity in characterEntities)
            {
                try
                {
                    RemoveCharacterInstance(characterEntity);
                }
                catch (Exception e)
                {
                    Log.CLogger.LogException(e);
                }
            }
        }
    }
}
