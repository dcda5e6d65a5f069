/*
 * Builds preset and mod-supplied characters when the module loads and routes them: great teachers
 * and great staff, and every preset student, go into the matching recruit module's elite list;
 * presets that need no recruiting are spawned at once; mod characters are handled by unlock type.
 * Start-unlocked mod characters wait in newGameToAdd until NewArchive spawns them, and
 * Replace-unlocked ones wait in repInLoaded until OnLoadCharacterEntities overwrites the replaced
 * preset's looks and stats. Both queues are emptied after entities load, so OnLoad must run before
 * either hook. Presets are then looked up by name for behaviour events, and CreateCharacter
 * rebuilds a character from a mod id or an asset id.
 */
using System;
using System.Collections.Generic;
using CharacterBehaviour;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.GenerateNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.ModNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class SpecifiedCharacterSubModule : CharacterSubModule
    {
        /// <summary>
        /// Spawned preset entities by asset name; only presets with needStaffRucruit false appear
        /// here.
        /// </summary>
        public Dictionary<string, CharacterEntity> CharacterEntityList = new Dictionary<string, CharacterEntity>();
        /// <summary>
        /// Built characters by asset name for every preset, spawned or not; Replace unlocks look up
        /// their target here.
        /// </summary>
        public Dictionary<string, Character> CharacterList = new Dictionary<string, Character>();
        /// <summary>
        /// Preset assets by asset Id, used by GetCharacterByAssetID and through it by
        /// CreateCharacter; a repeated Id keeps the last asset.
        /// </summary>
        private readonly Dictionary<long, SecificCharacterAsset> CharacterAssetIDList = new Dictionary<long, SecificCharacterAsset>();
        /// <summary>
        /// Mod character configs by UniqueId; CreateCharacter checks this before the preset assets.
        /// </summary>
        private readonly Dictionary<long, CharacterConfig> exCharacterIdDict = new Dictionary<long, CharacterConfig>();

        /// <summary>
        /// Mod configs whose unlock type is Recruit; cleared at the start of each OnLoad.
        /// </summary>
        public List<CharacterConfig> Elites = new List<CharacterConfig>();


        protected override void OnLoad()
        {
            base.OnLoad();
            Elites.Clear();
            var characterModuleConfig = GetConfig<CharacterModuleConfig>();
            for (int i = 0; i < characterModuleConfig.SecificCharacterAssets.Count; i++)
            {
                SecificCharacterAsset e = characterModuleConfig.SecificCharacterAssets[i];
                CharacterConfig characterConfig = e.CharacterConfig;
                Character character = InitCharacter(characterConfig);
                if (character != null)
                {
                    // Dictionary.Add throws on a repeated asset name, so preset names must be
                    // unique.
                    CharacterList.Add(e.name, character);
                    // A great teacher or great staff member joins that elite recruit pool; every
                    // student preset joins the student pool, great or not.
                    if (characterConfig.Profession is TeacherConfig && characterConfig.isGreat)
                    {
                        Module<CharacterModule>.Instance.teacherRecruitSubModule.eliteStaffConfigs.Add(characterConfig);
                    }
                    else if (characterConfig.Profession is StaffConfig && characterConfig.isGreat)
                    {
                        Module<CharacterModule>.Instance.otherStaffRecruitSubModule.eliteStaffConfigs.Add(characterConfig);
                    }
                    else if (characterConfig.Profession is StudentConfig)
                    {
                        Module<CharacterModule>.Instance.StudentRecruitSubModule.eliteStudentConfigs.Add(characterConfig);
                    }

                    // Presets that need no recruiting are spawned now, parked at x = -1000, and
                    // registered with the NPC sub-module when their job is NPC.
                    if (!e.needStaffRucruit)
                    {
                        var newCharacter = Module<CharacterModule>.Instance.AddCharacterInstance(character);
                        newCharacter.SetPosition(new Vector3(-1000, 0, 0));
                        CharacterEntityList.Add(e.name, newCharacter);
                        if (newCharacter.Job is NPC npc)
                        {
                            Owner.NpcSubModule.RegisterNpc(newCharacter, npc);
                        }
                    }

                    CharacterAssetIDList[e.Id] = e;
                }
            }

            foreach (var exAsset in ModManager.Instance.GameContext.CharacterContext.CharacterModAssets)
            {
                var exCharacterConfig = exAsset.Data;
                exCharacterIdDict[exCharacterConfig.UniqueId] = exCharacterConfig;
                CharacterUnlockConfig unlockConfig = exAsset.SerializeData.UnlockConfig;
                // Only mod configs with a valid codeI18n enter the recruit pools, and unlike
                // presets no isGreat check applies.
                if (exCharacterConfig.codeI18n.IsValid)
                {
                    if (exCharacterConfig.Profession is TeacherModData)
                    {
                        Module<CharacterModule>.Instance.teacherRecruitSubModule.eliteStaffConfigs
                            .Add(exCharacterConfig);
                    }
                    else if (exCharacterConfig.Profession is StaffModData)
                    {
                        Module<CharacterModule>.Instance.otherStaffRecruitSubModule.eliteStaffConfigs
                            .Add(exCharacterConfig);
                    }
                    else if (exCharacterConfig.Profession is StudentModData)
                    {
                        Module<CharacterModule>.Instance.StudentRecruitSubModule.eliteStudentConfigs
                            .Add(exCharacterConfig);
                    }
                }


                // Recruit-unlocked mod characters are only listed; no character is built for them
                // here.
                if (unlockConfig.Type == CharacterUnlockConfig.UnlockType.Recruit)
                {
                    Elites.Add(exCharacterConfig);
                }
                else
                {
                    Character character = InitCharacter(exCharacterConfig);
                    if (character != null)
                    {
                        // Start characters wait for NewArchive; Replace characters are matched to
                        // a preset by name and stored under that preset's Id. For any other unlock
                        // type the built character is not kept.
                        switch (unlockConfig.Type)
                        {
                            case CharacterUnlockConfig.UnlockType.Start:
                            {
                                newGameToAdd.Add(character);
                                break;
                            }
                            case CharacterUnlockConfig.UnlockType.Replace:
                            {
                                // An empty or unknown Replace name drops the mod character without
                                // notice.
                                if (!string.IsNullOrEmpty(unlockConfig.Replace) &&
                                    CharacterList.TryGetValue(unlockConfig.Replace, out var replaceCharacter))
                                {
                                    repInLoaded[replaceCharacter.Id] = exCharacterConfig;
                                }

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start-unlocked mod characters built in OnLoad and spawned by NewArchive.
        /// </summary>
        private List<Character> newGameToAdd = new();
        /// <summary>
        /// Maps a preset character's Id to the mod config that overwrites it once entities load.
        /// </summary>
        private Dictionary<long, CharacterConfig> repInLoaded = new();

        public override void NewArchive()
        {
            base.NewArchive();
            // Spawns each queued Start character at x = -1000; the queue is emptied only in
            // OnLoadCharacterEntities.
            foreach (var endCharacter in newGameToAdd)
            {
                Module<CharacterModule>.Instance.AddCharacterInstance(endCharacter).SetPosition(new Vector3(-1000, 0, 0));
            }
        }



        protected override void OnLoadCharacterEntities(ArchiveContext archiveContext,
            IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnLoadCharacterEntities(archiveContext, characterEntities);
            // Overwrites appearance, sex, age, name, family circumstances and base properties of
            // each replaced preset that has an entity; ids with no entity are skipped.
            foreach (var (id, exConfig) in repInLoaded)
            {
                if (Owner.TryGetCharacterEntity(id, out var character))
                {
                    var info = character.CharacterInfo;
                    info.Appearance = exConfig.Appearance;
                    info.Sex = exConfig.Sex;
                    info.Age = exConfig.Age;
                    info.Name = exConfig.CharacterNameI18n;
                    info.FamilyCircumstancesType = exConfig.FamilyCircumstancesType;
                    exConfig.BaseProperty.SetTo(info.baseProperty);
                }
            }

            // Both queues are emptied after each entity load, so a later NewArchive or load sees
            // neither until OnLoad refills them.
            newGameToAdd.Clear();
            repInLoaded.Clear();
        }

        /// <summary>
        /// Only the name-keyed lists and the new-game queue are cleared. The id lookups keep their entries.
        /// </summary>
        protected override void OnUnload()
        {
            CharacterEntityList.Clear();
            CharacterList.Clear();
            newGameToAdd.Clear();
            base.OnUnload();
        }

        private Character InitCharacter(CharacterConfig characterConfig)
        {
            Character C = Character.CreateCharacterFromConfig(characterConfig);
            // A config that carries no id (0) gets a fresh id from NewUniqueLongId.
            if (C.Id == 0)
            {
                C.Id = FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId();
            }

            // Staff jobs get their generated custom properties right after creation.
            if (C.Job is Staff)
            {
                CharacterGeneratorConfig.GenStaffCustomProperty(C);
            }

            return C;
        }

        //根据资产ID获取预设角色
        public SecificCharacterAsset GetCharacterByAssetID(long id)
        {
            if (CharacterAssetIDList.ContainsKey(id))
            {
                return CharacterAssetIDList[id];
            }

            return null;
        }

        public Character GetCharacter(string key)
        {
            if (CharacterList.ContainsKey(key))
            {
                return CharacterList[key];
            }

            return null;
        }

        public CharacterEntity GetCharacterEntity(string key)
        {
            if (CharacterEntityList.ContainsKey(key))
            {
                return CharacterEntityList[key];
            }

            return null;
        }

        /// <summary>
        /// 指定角色事件
        /// </summary>
        public void SpecifiedCharacterEvent(string key, CharacterBehaviourGroupV2 behaviour,
            MemoryLink[] memoryLink = null,
            float staticDeadLine = -1)
        {
            // Requires key to be in CharacterEntityList; otherwise GetCharacterEntity returns null
            // and the call on it throws.
            CharacterEntity characterEntity = GetCharacterEntity(key);
            characterEntity.AddBehaviourGroup(behaviour, memoryLink, staticDeadLine, -1);
        }

        public void SpecifiedCharacterRemoveBehaviour(string key, CharacterBehaviourGroupV2 behaviour)
        {
            // Same requirement on key as SpecifiedCharacterEvent.
            CharacterEntity characterEntity = GetCharacterEntity(key);

            characterEntity.RemoveBehaviourById(behaviour.Id);
        }

        public void ClearSpecifiedCharacterEvent(string key)
        {
            CharacterEntity characterEntity = GetCharacterEntity(key);
            // Breaks only the first behaviour group, so the entity must have at least one.
            characterEntity.characterBehaviourGroup[0].Break();
        }

        /// <summary>
        /// 创建角色
        /// </summary>
        public Character CreateCharacter(long id)
        {
            // Mod ids are checked before preset asset ids; a mod character gets the requested id
            // but no generated staff properties.
            if (exCharacterIdDict.TryGetValue(id, out var character))
            {
                Character c = Character.CreateCharacterFromConfig(character);
                c.Id = id;
                return c;
            }
    
            var secificCharacterAsset = this.GetCharacterByAssetID(id);
            if (secificCharacterAsset == null)
            {
                return null;
            }

            Character C = Character.CreateCharacterFromConfig(secificCharacterAsset.CharacterConfig);
            // Unlike InitCharacter, the id is always set to the requested value, even when the
            // config carries its own.
            C.Id = id;
            if (C.Job is Staff)
            {
                CharacterGeneratorConfig.GenStaffCustomProperty(C);
            }

            return C;
        }
    }
}
