/*
 * Manages crowd characters. On load it indexes every configured MassesConfig by id. Base-class
 * entity hooks add characters whose job is Masses to MassesList, and once started, each real-time
 * second runs their base schedules unless the organization module has a schedule override.
 * Schedules are built lazily and cached per config id. Saving writes one record per Masses job
 * with its config id, and loading maps those ids back to configs and re-registers the characters.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;

using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.MassesNs
{
    public class MassesSubModule : CharacterSubModule, IUpdatable
    {
        /// <summary>
        /// Characters driven by Tick; filled by OnAddMasses, and emptied on unload and before an
        /// archive load rebuilds it.
        /// </summary>
        public readonly List<CharacterEntity> MassesList = new List<CharacterEntity>();
        public MassesSubModuleConfig Config;
        private readonly Dictionary<long, MassesConfig> massesConfigs = new Dictionary<long, MassesConfig>();
        private readonly Dictionary<long, ScheduleInstance> scheduleInstances = new Dictionary<long, ScheduleInstance>();
        /// <summary>
        /// One-slot buffer reused for every character passed to schedule evaluation, instead of a
        /// new array per character per tick.
        /// </summary>
        private readonly CharacterEntity[] tmpCharacterEntity = new CharacterEntity[1];

        protected override void OnLoad()
        {
            base.OnLoad();

            Config = GetConfig<MassesSubModuleConfig>();

            foreach (MassesConfig item in Config.MassesConfigs)
            {
                // A later config with a duplicate id overwrites the earlier one.
                massesConfigs[item.id] = item;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Each real-time second change calls Tick with the new value; the previous value is
            // ignored.
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            tmpCharacterEntity[0] = null;

            MassesList.Clear();
        }

        private void OnRealTimeSecondChanged(int pre, int cur)
        {
            Tick(cur);
        }

        private void Tick(int tickCount)
        {
            // During an override no masses schedule is evaluated at all, not even its events.
            if (Module<OrganizationModule>.Instance.ScheduleOverWrider != null)
            {
                //使用组织日程表
                return;
            }

            foreach (CharacterEntity item in MassesList)
            {
                // A null base schedule means the job has no config, for example when a saved
                // config id matched no loaded config.
                if (item.Job.BaseSchedule == null)
                {
                    continue;
                }

                // The shared instance is evaluated once per character: three characters of one
                // config evaluate the same ScheduleInstance three times per tick.
                item.Job.BaseSchedule.EvaluateEvent(tickCount, null, null);

                tmpCharacterEntity[0] = item;
                item.Job.BaseSchedule.EvaluateScheduleFromOrganization(tickCount, tmpCharacterEntity, null);
            }
        }

        /// <summary>
        /// Creates count new characters from config, registers each with the character module at
        /// pos, and returns them in a group named after the config asset plus a suffix; a count of
        /// 0 returns an empty group.
        /// </summary>
        public List<CharacterEntity> AddMassesCharacter(int count, MassesConfig config, Vector3 pos = default)
        {
            CharacterGroup group = new CharacterGroup();
            group.GroupName = config.name + "组";
            for (int i = 0; i < count; i++)
            {
                Character character = GenerateMasses(config);
                CharacterEntity masses = Module<CharacterModule>.Instance.AddCharacterInstance(character);
                masses.SetPosition(pos);
                group.Add(masses);
            }

            return group;
        }

        public void RemoveMassesCharacter(CharacterEntity character)
        {
            Module<CharacterModule>.Instance.RemoveCharacterInstance(character);
        }

        /// <summary>
        /// Builds an unregistered character with a fresh unique id, a Masses job bound to config,
        /// and a generated appearance and icon; the name is null when config has no name generator.
        /// </summary>
        public Character GenerateMasses(MassesConfig config)
        {
            Character character = new Character(Utilities.NewUniqueLongId())
            {
                Age = CydaLin.Kit.GetRandomRange(1, 1)
            };
            character.Name.Value = config.nameConfig?.GenerateName();
            Masses masses = new Masses();
            masses.config = config;
            character.SetJob(masses);
            character.Appearance = config.GenConfig.GenAppearance();
            character.GenerateIcon();

            return character;
        }

        public void OnUpdate(float dt)
        {

        }

        /// <summary>
        /// Puts the character under masses control: listed for ticking, made visible, woken, marked
        /// as attending so that its base schedule applies, and with logic pause cleared.
        /// </summary>
        public void OnAddMasses(CharacterEntity masses)
        {
            MassesList.Add(masses);
            masses.SetVisable(true);
            masses.WakeUp(false);
            //启用基础日程表
            masses.IsAttendance = true;
            masses.isLogicPause = false;
        }

        public void OnRemoveMasses(CharacterEntity masses)
        {
            MassesList.Remove(masses);
        }
        /// <summary>
        /// Archive record registered under its identity string; it holds one item per masses
        /// character.
        /// </summary>
        [System.Serializable]
        [ArchiveDataIdentity("Character.Masses")]
        public class MassesModuleArchiveData : ArchiveData
        {
            public Masses_PO masses;
        }

        [System.Serializable]
        public class Masses_PO
        {
            public List<MassesItem_PO> massesItem = new List<MassesItem_PO>();
        }

        [System.Serializable]
        public class MassesItem_PO : ProfessionItem_PO
        {
            /// <summary>
            /// Resolved back to a config on load through the id index built in OnLoad.
            /// </summary>
            public long configID;
            public bool IsAttendance;
        }
        
        /// <summary>
        /// Only entities whose job is already Masses when they are added join MassesList, so the
        /// job must be set before the entity is added.
        /// </summary>
        protected override void OnAddCharacterEntity(CharacterEntity entity)
        {
            base.OnAddCharacterEntity(entity);
            if (entity.CharacterInfo.Job is Masses)
            {
                OnAddMasses(entity);
            }
        }

        protected override void OnRemoveCharacterEntity(CharacterEntity entity)
        {
            base.OnRemoveCharacterEntity(entity);
            if (entity.CharacterInfo.Job is Masses)
            {
                OnRemoveMasses(entity);
            }
        }

        /// <summary>
        /// Returns the cached instance for the config's id, creating it from the config's schedule
        /// on first request; a null config gives null.
        /// </summary>
        public ScheduleInstance GetSchedule(MassesConfig massesConfig)
        {
            if (massesConfig == null)
            {
                return null;
            }

            if (!scheduleInstances.TryGetValue(massesConfig.id, out var scheduleInstance))
            {
                scheduleInstance = new ScheduleInstance(massesConfig.schedule);
                scheduleInstances[massesConfig.id] = scheduleInstance;
            }

            return scheduleInstance;
        }
        
        protected override void OnLoadCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnLoadCharacterEntities(archiveContext, characterEntities);

            if (archiveContext.IsNewArchive)
            {
                return;
            }

            MassesModuleArchiveData archiveData = archiveContext.GetData<MassesModuleArchiveData>();

            // When there are no saved items, MassesList is left as it is rather than cleared.
            if (archiveData.masses == null || archiveData.masses.massesItem.Count <= 0)
            {
                return;
            }

            MassesList.Clear();
            foreach (MassesItem_PO massesItem in archiveData.masses.massesItem)
            {
                long id = massesItem.UniqueId;
                // Records whose UniqueId is 0 fall back to a long id derived from their GUID Id.
                if (id == 0 && !massesItem.Id.IsEmpty)
                {
                    id = Utilities.ConvertGuid2Int64(massesItem.Id.ToGuid());
                }

                // Saved items with no matching entity are skipped; matching ones get a fresh
                // Masses job, join MassesList and have their base schedule refreshed.
                if (characterEntities.TryGetValue(id, out CharacterEntity characterInfo))
                {
                    var masses = new Masses();
                    ReadJob(masses, massesItem);
                    characterInfo.SetJob(masses);
                    OnAddMasses(characterInfo);
                    //刷新日程数据
                    characterInfo.GetBaseSchedule();
                }
            }
        }

        protected override void OnSaveCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnSaveCharacterEntities(archiveContext, characterEntities);

            MassesModuleArchiveData archiveData = archiveContext.GetData<MassesModuleArchiveData>();

            archiveData.masses = CreateMassesPO(characterEntities);
        }

        private Masses_PO CreateMassesPO(IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            var po = new Masses_PO();

            // Every entity with a Masses job is saved, whether or not it is in MassesList.
            foreach ((_, CharacterEntity characterInfo) in characterEntities)
            {
                if (characterInfo.CharacterInfo.Job is Masses masses)
                {
                    var massesItem_PO = new MassesItem_PO();
                    WriteJob(massesItem_PO, characterInfo, masses);
                    po.massesItem.Add(massesItem_PO);
                }
            }

            return po;
        }

        private static void WriteJob(MassesItem_PO massesItem_PO, CharacterEntity entity, Masses masses)
        {
            ProfessionItemEx.WriteJob(massesItem_PO, entity, masses);
            // A missing masses.config is written as the default id.
            massesItem_PO.configID = masses.config?.id ?? 0;
        }

        /// <summary>
        /// Restores the shared profession fields, then the config; an unknown configID leaves
        /// config null, so BaseSchedule is null and Tick skips the character.
        /// </summary>
        private void ReadJob(Masses masses, MassesItem_PO massesItem)
        {
            ProfessionItemEx.ReadJob(massesItem, masses);

            if (massesConfigs.TryGetValue(massesItem.configID, out MassesConfig config))
            {
                masses.config = config;
            }
        }
    }
}
