/*
 * Saves and restores the recruit markets' pending candidates (students, teachers and other staff)
 * as one archive entry. It also maps configured recruit conditions to stable save keys. OnLoad
 * builds two-way dictionaries between RecruitCondition config objects and value keys (Level =
 * config index, Type = 1, Index = position in conditionsV2), plus a commuting-type lookup.
 * SaveCharacter reads the forward map and LoadCharacter the reverse, so OnLoad has to run before
 * any archive is saved or loaded. OnSaveArchive turns each candidate into a _PO item through
 * SaveCharacter, while OnLoadArchive clears each market and rebuilds its candidates through
 * LoadCharacter, then schedules a next-frame property migration for version-0 student data.
 * OnUpdate turns the onStaffChangeTag flag into at most one OnStaffChange call per update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.Serializtion;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.Core.GameLoop;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.U2D;
using Newtonsoft.Json;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.TagBuffNs;

namespace ProjectSchoolNs.CharacterNs
{
    public class CommonRecruitSubModule : CharacterSubModule, IUpdatable, IArchiveableModule
    {
        /// <summary>
        /// Raised from OnUpdate, not at the moment staff change; code that changes staff sets
        /// onStaffChangeTag instead.
        /// </summary>
        public event Action OnStaffChange;

        /// <summary>
        /// Setting this flag several times before the next update still produces only one
        /// OnStaffChange call, after which it is reset to false.
        /// </summary>
        public bool onStaffChangeTag;

        /// <summary>
        /// Maps a configured condition object to its save key. It is filled from conditionsR at the
        /// end of OnLoad and read by SaveCharacter.
        /// </summary>
        readonly Dictionary<RecruitCondition, RecruitableCharacterStudentItem_PO.RecruitCondition> conditions = new();
        /// <summary>
        /// Reverse of conditions, relying on the struct's value equality; LoadCharacter uses it to
        /// turn a saved key back into the configured condition object.
        /// </summary>
        readonly Dictionary<RecruitableCharacterStudentItem_PO.RecruitCondition,RecruitCondition> conditionsR = new();
        /// <summary>
        /// One configured condition per commuting type; a later config entry with the same type
        /// overwrites an earlier one.
        /// </summary>
        public readonly Dictionary<CommutingType, RecruitCondition> commutingConditionDict = new();

        protected override void OnLoad()
        {
            base.OnLoad();
            var recruitCondition = GetConfig<RecruitConditionConfig>();
            if (!recruitCondition.config.IsNullOrEmpty())
            {
                // Keys come from list positions: the third condition of the second config gets
                // Level 1, Index 2, Type 1, with CommutingType left at its default.
                for (int i = 0; i < recruitCondition.config.Count; i++)
                {
                    var config = recruitCondition.config[i];
                    if (!config.conditionsV2.IsNullOrEmpty())
                    {
                        for (int j = 0; j < config.conditionsV2.Count; j++)
                        {
                            var pair = config.conditionsV2[j];
                            // A null condition is skipped but still uses up its index j, so later
                            // entries keep keys tied to their list position.
                            if(pair.Condition == null)
                                continue;
                            var info = new RecruitableCharacterStudentItem_PO.RecruitCondition()
                            {
                                Level = @i,
                                Type = 1,
                                Index = j,
                            };
                            conditionsR[info] = pair.Condition;
                        }
                    }
                }
            }
            // The forward map is derived afterwards. If one condition object sits under two keys,
            // the key enumerated last is the one saved.
            foreach (var (info, condition) in conditionsR)
            {
                conditions[condition] = info;
            }

            foreach (var tmp in recruitCondition.commutingConditions)
            {
                commutingConditionDict[tmp.commutingType] = tmp.condition;
            }
        }

        void IUpdatable.OnUpdate(float dt)
        {
            if (onStaffChangeTag)
            {
                OnStaffChange?.Invoke();
                onStaffChangeTag = false;
            }
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            // The recruiters' progress values are copied straight back, matching what
            // OnSaveArchive stores.
            var archiveData = archiveContext.GetData<StaffRucruitSubModuleArchiveData>();
            Module<CharacterModule>.Instance.teacherRecruitSubModule.recruiter.progress = archiveData.TeacherProgress;
            Module<CharacterModule>.Instance.otherStaffRecruitSubModule.recruiter.progress = archiveData.OtherStaffProgress;
            var studentSRS = Module<CharacterModule>.Instance.StudentRecruitSubModule;
            // Each market list is cleared before refilling, so loading replaces candidates rather
            // than appending. A null or empty archive array leaves that market empty.
            studentSRS.RecruitableStudentList.Clear();
            if (!archiveData.Students.IsNullOrEmpty())
            {
                foreach (var item in archiveData.Students)
                {
                    var character = LoadCharacter(item);
                    // Students get their price back; teacher and other-staff entries below get
                    // marketIndex instead, mirroring SaveCharacter.
                    studentSRS.RecruitableStudentList.Add(new RecruitableCharacter(character)
                    {
                        price = item.price,
                    });
                }
            }

            // Runs on the next frame, after this method returns. The closure reads
            // studentSRS.RecruitableStudentList as it is at that time.
            Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
            {
                // For archives written before version 1, each base property is shifted by the
                // midpoint of (source race range − current race range). Example: a source range of
                // (10,20) minus a current range of (6,14) gives (4,6), so an amount of 5 is
                // applied.
                if (archiveData.Version == 0)
                {
                    foreach (var recruitableCharacter in studentSRS.RecruitableStudentList)
                    {
                        // Both bonus values are passed by ref through all four ModifyBaseProperty
                        // calls and are discarded afterwards.
                        var bonus1 = 0f;
                        var bonus2 = 0f;
                        var current = (Student) recruitableCharacter.Character.Job;
                        var currentRace = current.Race;
                        var raceConfig = current.studentSource.race;
                        var Corporeity = raceConfig.MemoryAbilityRange - currentRace.MemoryAbilityRange;
                        var ammount = (Corporeity.x + Corporeity.y) / 2;
                        recruitableCharacter.Character.ModifyBaseProperty(ammount, BasePropertyType.Memory, ref bonus1, ref bonus2);
                        var Perceptivity = raceConfig.PerceptivityAbilityRange - currentRace.PerceptivityAbilityRange;
                        ammount = (Perceptivity.x + Perceptivity.y) / 2;
                        recruitableCharacter.Character.ModifyBaseProperty(ammount, BasePropertyType.Perceptivity, ref bonus1, ref bonus2);
                        var Intelligence = raceConfig.IntelligenceAbilityRange - currentRace.IntelligenceAbilityRange;
                        ammount = (Intelligence.x + Intelligence.y) / 2;
                        recruitableCharacter.Character.ModifyBaseProperty(ammount, BasePropertyType.Intelligence, ref bonus1, ref bonus2);
                        // Reaction is computed from the Corporeity ranges and applied to
                        // Corporeity.
                        var Reaction = raceConfig.CorporeityAbilityRange - currentRace.CorporeityAbilityRange;
                        ammount = (Reaction.x + Reaction.y) / 2;
                        recruitableCharacter.Character.ModifyBaseProperty(ammount, BasePropertyType.Corporeity, ref bonus1, ref bonus2);
                    }
                    // Marks this archive object as migrated, so a later load of the same object
                    // skips the adjustment.
                    archiveData.Version = 1;
                }
            });

            var teacherSRS = Module<CharacterModule>.Instance.teacherRecruitSubModule;
            teacherSRS.RecruitableStaffList.Clear();
            if (!archiveData.Teachers.IsNullOrEmpty())
            {
                foreach (var item in archiveData.Teachers)
                {
                    var character = LoadCharacter(item);
                    teacherSRS.RecruitableStaffList.Add(new RecruitableCharacter(character)
                    {
                        marketIndex = item.marketIndex,
                    });
                }
            }

            var otherSRS = Module<CharacterModule>.Instance.otherStaffRecruitSubModule;
            otherSRS.RecruitableStaffList.Clear();
            if (!archiveData.OthersStaffs.IsNullOrEmpty())
            {
                foreach (var item in archiveData.OthersStaffs)
                {
                    var character = LoadCharacter(item);
                    otherSRS.RecruitableStaffList.Add(new RecruitableCharacter(character)
                    {
                        marketIndex = item.marketIndex,
                    });
                }
            }

            // studentSources holds a JSON array written by OnSaveArchive. Ids already present in
            // the live dictionary are merged into that instance; the rest are stored in
            // deserializedStudentSources under their id.
            if (archiveData.studentSources!=null)
            {
                var instances = JsonConvert.DeserializeObject<StudentSourceInstance[]>(archiveData.studentSources);
                foreach (var instance in instances)
                {
                    // Entries that are null or have no config are ignored.
                    if(instance==null || instance.config==null) continue;
                    if (Module<StudentSourcesModule>.Instance.studentSourceInstanceDict.TryGetValue(instance.id,
                            out var instance2))
                    {
                        StudentSourceInstance.Load(instance,instance2);
                    }
                    else
                    {
                        Module<StudentSourcesModule>.Instance.deserializedStudentSources[instance.id] = instance;
                    }
                }
            }

            studentSRS.disabledTag = archiveData.disabledTag;
            studentSRS.forceAddTag = archiveData.forcedAddTag;
            
            // The saved elite list is appended to the current one; the list is not cleared first.
            Module<CharacterModule>.Instance.StudentRecruitSubModule.generatedEliteStudents
                .AddRange(archiveData.generatedGreatPeople);
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var studentSRS = Module<CharacterModule>.Instance.StudentRecruitSubModule;
            // Each candidate list is projected through SaveCharacter. A candidate that throws is
            // logged and becomes null.
            var archiveData = archiveContext.GetData<StaffRucruitSubModuleArchiveData>();
            archiveData.TeacherProgress = Module<CharacterModule>.Instance.teacherRecruitSubModule.recruiter.progress;
            archiveData.OtherStaffProgress = Module<CharacterModule>.Instance.otherStaffRecruitSubModule.recruiter.progress;
            archiveData.Teachers = Module<CharacterModule>.Instance.teacherRecruitSubModule.RecruitableStaffList.Select(tmp =>
            {
                try
                {
                    return this.SaveCharacter(tmp);
                }
                catch (Exception e)
                {
                    Log.CLogger.LogException(e);
                }
                return null;
            }).OfType<RecruitableCharacterTeacherItem_PO>().ToArray();
            archiveData.OthersStaffs = Module<CharacterModule>.Instance.otherStaffRecruitSubModule.RecruitableStaffList.Select(
                tmp =>
                {
                    try
                    {
                        return this.SaveCharacter(tmp);
                    }
                    catch (Exception e)
                    {
                        Log.CLogger.LogException(e);
                    }
                    return null;
                }).OfType<RecruitableCharacterOtherStaffItem_PO>().ToArray();
            archiveData.Students = studentSRS.RecruitableStudentList.Select(tmp =>
            {
                try
                {
                    return this.SaveCharacter(tmp);
                }
                catch (Exception e)
                {
                    Log.CLogger.LogException(e);
                }
                return null;
            }).OfType<RecruitableCharacterStudentItem_PO>().ToArray();
            // Only source instances with a nonzero id are written, as one JSON string that
            // OnLoadArchive deserializes back.
            archiveData.studentSources = JsonConvert.SerializeObject(
                Module<StudentSourcesModule>.Instance.studentSourceInstanceDict.Values
                    .Where(t => t.id != 0).ToArray());

            archiveData.disabledTag = studentSRS.disabledTag;
            archiveData.forcedAddTag = studentSRS.forceAddTag;
            
            // Appends onto the archive object's list.
            archiveData.generatedGreatPeople.AddRange(studentSRS.generatedEliteStudents);
            
            // Version 1 tells OnLoadArchive that the student property migration is not needed.
            archiveData.Version = 1;
        }

        /// <summary>
        /// Creates a _PO item whose concrete type follows the character's job: Student, Teacher or
        /// OtherStaff. Any other job returns null, which the save selectors filter out.
        /// Job-specific fields are filled first, then staff fields, then the fields common to every
        /// candidate.
        /// </summary>
        RecruitableCharacterItem_PO SaveCharacter(RecruitableCharacter recruitableCharacter)
        {
            RecruitableCharacterItem_PO archiveItem;
            var character = recruitableCharacter.Character;
            switch (character.Job)
            {
                case Student student:
                    {
                        var sdata = new RecruitableCharacterStudentItem_PO()
                        {
                            Level = student.Level,
                            race = new StudentRace_PO(student),
                            price = recruitableCharacter.price
                        };
                        // The key is written only when the character's condition is a configured
                        // one; otherwise Condition keeps its default struct value.
                        if (character.condition != null && conditions.TryGetValue(character.condition,out var result))
                        {
                            sdata.Condition = result;
                        }
                        // Tag ids are collected into tagData. If this throws, the error is logged
                        // and the item is still returned with whatever tagData holds.
                        try
                        {
                            var tags = new List<CharacterTagItem>(character.Tags.Values);
                            sdata.tagData = new long[tags.Count];
                            for (var i = 0; i < tags.Count; i++)
                            {
                                sdata.tagData[i] = tags[i].Tag.id;
                            }
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogException(e);
                        }
                        archiveItem = sdata;
                        break;
                    }
                case Teacher teacher:
                    // Teacher items set only CategoryType here. The legacy ability fields stay at
                    // 0, and abilities go through the shared Abilities array below.
                    var data = new RecruitableCharacterTeacherItem_PO
                    {
                        CategoryType = teacher.CategoryType,
                    };
                    archiveItem = data;
                    break;
                case OtherStaff otherStaff:
                    archiveItem = new RecruitableCharacterOtherStaffItem_PO();
                    break;
                default:
                    return null;
            }

            // Teacher and other-staff items both derive from RecruitableCharacterStaffItem_PO, so
            // this block fills salary, abilities, certificates, race and market slot for both.
            if (archiveItem is RecruitableCharacterStaffItem_PO recruitableCharacterStaffItem)
            {
                if (recruitableCharacter.Character.Job is Staff staff)
                {
                    // Raw values are stored, which LoadCharacter writes back into the same raw
                    // fields.
                    recruitableCharacterStaffItem.Salary = staff.RawSalary;
                    recruitableCharacterStaffItem.expectSalary = staff.RawexpectSalary;
                    recruitableCharacterStaffItem.Commission = staff.Commission;
                    recruitableCharacterStaffItem.Abilities =
                        new FrameworkNs.Serializtion.SerializableTuple<StaffAbilityType, float>[staff.abilityDict.Count];
                    var j = 0;
                    foreach (var pair in staff.abilityDict)
                    {
                        recruitableCharacterStaffItem.Abilities[j] =
                            new(pair.Key, pair.Value.RawValue);
                        j++;
                    }

                    // Only certificates whose state is Unlock are kept, stored as their ids.
                    recruitableCharacterStaffItem.UnlockCertificateIds = staff.Certificates.Where(tmp =>
                            tmp.Value.State == CertificateState.Unlock)
                        .Select(tmp => tmp.Key).ToArray();
                    recruitableCharacterStaffItem.raceID = staff.staffRace.id;
                    recruitableCharacterStaffItem.marketIndex = recruitableCharacter.marketIndex;
                }
            }

            archiveItem.Id = character.Id;
            archiveItem.IsSpecial = character.IsSpecial;
            archiveItem.IsModCharacter = character.IsModCharacter;
            archiveItem.IsGreat = character.isGreat;
            // Null when the character has no platform user.
            archiveItem.platformUserID = character.platformUser?.id;
            archiveItem.Name = character.CharacterName;
            archiveItem.BaseProperty = new BasePropertyConfig(character.baseProperty);
            archiveItem.CommutingType = character.rawCommutingType;
            archiveItem.MoralityType = character.MoralityType;
            archiveItem.FamilyCircumstancesType = character.FamilyCircumstancesType;
            archiveItem.Age = character.Age;
            archiveItem.Sex = character.Sex;
            archiveItem.Appearance = character.Appearance;
            archiveItem.ManagementDifficulty = character.ManagementDifficulty.RawValue;
            // Only TagsConfig is filled with the tag keys; the Tags field keeps its default empty
            // array.
            archiveItem.TagsConfig = character.Tags.Keys.Select(tmp => tmp).ToArray();
            archiveItem.ExtendedProperty = character.ExtendedProperty.Save();
            return archiveItem;
        }

        /// <summary>
        /// Rebuilds a Character from a saved item in roughly the reverse order of SaveCharacter. It
        /// first obtains a base character, then applies the common fields, then creates a job
        /// matching the item's subtype and applies job and staff fields, and finally generates its
        /// icon.
        /// </summary>
        Character LoadCharacter(RecruitableCharacterItem_PO recruitableCharacterItem)
        {
            var id = recruitableCharacterItem.Id;
            // A zero id is replaced by a fresh unique id. That id is used only when a plain
            // Character is constructed below.
            if (id==0) id = Utilities.NewUniqueLongId();
            Character character = null;
            // Mod characters are created by SpecifiedCharacterSubModule from the saved id, and
            // special ones from the config asset with that id. If that yields null, or neither
            // flag is set, a plain Character is built.
            if (recruitableCharacterItem.IsModCharacter)
            {
                character = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.CreateCharacter(recruitableCharacterItem.Id);
            }
            else if (recruitableCharacterItem.IsSpecial)
            {
                character = Character.CreateCharacterFromConfig(Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterByAssetID(recruitableCharacterItem.Id));
            }

            if (character == null)
            {
                character = new Character(id);
            }

            // Saved values are applied after creation, so they override whatever the config-based
            // path produced.
            character.IsSpecial = recruitableCharacterItem.IsSpecial;
            character.isGreat = recruitableCharacterItem.IsGreat;
            character.IsModCharacter = recruitableCharacterItem.IsModCharacter;
            character.Name.Value = recruitableCharacterItem.Name;
            recruitableCharacterItem.BaseProperty.SetTo(character.baseProperty);
            character.SetCommutingType(recruitableCharacterItem.CommutingType);
            character.SetMoralityType(recruitableCharacterItem.MoralityType);
            character.FamilyCircumstancesType = recruitableCharacterItem.FamilyCircumstancesType;
            character.Age = recruitableCharacterItem.Age;
            character.Sex = recruitableCharacterItem.Sex;
            character.Appearance = recruitableCharacterItem.Appearance;
            character.ManagementDifficulty.RawValue = recruitableCharacterItem.ManagementDifficulty;
            // The obsolete otherProperty is still passed in alongside ExtendedProperty.
            character.LoadOtherProperty(recruitableCharacterItem.otherProperty);
            character.LoadExtendedProperty(recruitableCharacterItem.ExtendedProperty);

            character.SetPlatformUser(recruitableCharacterItem.platformUserID);
            // Tag ids are resolved through TagAndBuffModule; unresolved ids are skipped, and
            // TryAdd ignores a tag id that is already present.
            if (!recruitableCharacterItem.Tags.IsNullOrEmpty())
            {
                for (int i = 0; i < recruitableCharacterItem.Tags.Length; i++)
                {
                    var config = recruitableCharacterItem.TagsConfig[i];
                    var tag = Module<TagAndBuffModule>.Instance.GetTag(config);
                    if (tag != null)
                        character.Tags.TryAdd(tag.id, new CharacterTagItem(tag));
                }
            }
            switch (recruitableCharacterItem)
            {
                case RecruitableCharacterStudentItem_PO recruitableCharacterStudentItem:
                    {
                        // The job is set before the level and race are applied to it.
                        var student = new Student();
                        character.SetJob(student);
                        student.Level = recruitableCharacterStudentItem.Level;
                        recruitableCharacterStudentItem.race.Load(student);
                        // A key that is not configured, such as the default struct, leaves
                        // character.condition as it is.
                        if (conditionsR.TryGetValue(recruitableCharacterStudentItem.Condition, out var savedCondition))
                            character.condition = savedCondition;
                        if (recruitableCharacterStudentItem.tagData!=null)
                        {
                            for (int i = 0; i < recruitableCharacterStudentItem.tagData.Length; i++)
                            {
                                var data = recruitableCharacterStudentItem.tagData[i];
                                // Zero ids are skipped; other ids are resolved and added through
                                // AddTag.
                                if(data==0)continue;
                                var tag = Module<TagAndBuffModule>.Instance.GetTag(data);
                                character.AddTag(tag);
                            }
                        }

                        break;
                    }
                case RecruitableCharacterTeacherItem_PO recruitableCharacterTeacherItem:
                    {
                        var teacher = new Teacher();
                        character.SetJob(teacher);
                        teacher.CategoryType = recruitableCharacterTeacherItem.CategoryType;
                        // Legacy ability fields override the defaults only when positive. Newer
                        // saves leave them at 0 and rely on the Abilities array applied later.
                        if (recruitableCharacterTeacherItem.TeachingAbility > 0)
                            teacher.TeachingAbility.RawValue = recruitableCharacterTeacherItem.TeachingAbility;
                        if (recruitableCharacterTeacherItem.ResearchingAbility > 0)
                            teacher.ResearchingAbility.RawValue = recruitableCharacterTeacherItem.ResearchingAbility;
                        if (recruitableCharacterTeacherItem.CultivatingAbility > 0)
                            teacher.CultivatingAbility.RawValue = recruitableCharacterTeacherItem.CultivatingAbility;
                        if (recruitableCharacterTeacherItem.ManagingAbility > 0)
                            teacher.ManagingAbility.RawValue = recruitableCharacterTeacherItem.ManagingAbility;
                        TeacherRaceConfig teacherRace;
                        // An unknown raceID leaves Race unset. The break leaves only the switch,
                        // so the staff fields below still load.
                        if (!Module<CharacterModule>.Instance.TeacherSubModule.raceDict.TryGetValue(recruitableCharacterTeacherItem.raceID, out teacherRace))
                            break;
                        teacher.Race = teacherRace;

                        break;
                    }
                case RecruitableCharacterOtherStaffItem_PO recruitableCharacterOtherStaffItem:
                    {
                        OtherStaff otherStaff = new OtherStaff();
                        character.SetJob(otherStaff);
                        OtherStaffRaceConfig otherStaffRace;
                        if (Module<CharacterModule>.Instance.OtherStaffSubModule.raceDict.TryGetValue(
                                recruitableCharacterOtherStaffItem.raceID,
                                out otherStaffRace))
                            otherStaff.Race = otherStaffRace;
                        break;
                    }
            }

            if (recruitableCharacterItem is RecruitableCharacterStaffItem_PO recruitableCharacterStaffItem)
            {
                if (character.Job is Staff staff)
                {
                    staff.RawSalary = recruitableCharacterStaffItem.Salary;
                    staff.RawexpectSalary = recruitableCharacterStaffItem.expectSalary;
                    // A saved expectSalary of 0 falls back to the salary; for example, Salary 3000
                    // with expectSalary 0 gives 3000 for both.
                    if (staff.RawexpectSalary == 0) staff.RawexpectSalary = staff.RawSalary;
                    staff.Commission = recruitableCharacterStaffItem.Commission;
                    if (!recruitableCharacterStaffItem.Abilities.IsNullOrEmpty())
                        foreach (var ability in recruitableCharacterStaffItem.Abilities)
                        {
                            // GetOrCreateAbility lets saved ability types that the fresh job lacks
                            // still receive their values.
                            staff.GetOrCreateAbility(ability.item1).RawValue = ability.item2;
                        }

                    for (var i = 0; i < recruitableCharacterStaffItem.UnlockCertificateIds.Length; i++)
                    {
                        var certificateId = recruitableCharacterStaffItem.UnlockCertificateIds[i];
                        // An id is skipped when HasCertificateFunction(other, id) holds for some
                        // other saved id. For example, with ids [A, B] and
                        // HasCertificateFunction(A, B) true, only A is unlocked here.
                        if (recruitableCharacterStaffItem.UnlockCertificateIds.Any(id =>
                                id != certificateId &&
                                Module<CultivationModule>.Instance.HasCertificateFunction(id, certificateId)))
                        {
                            continue;
                        }

                        staff.UnlockCertificate(certificateId, false);
                    }
                }
            }

            // Called last, after every property and the job have been applied.
            character.GenerateIcon();
            return character;
        }
    }

    /// <summary>
    /// Archive entry stored under the identity "Character.Staff". Its fields match what
    /// OnSaveArchive writes and OnLoadArchive reads; Version comes from the ArchiveData base.
    /// </summary>
    [Serializable]
    [ArchiveDataIdentity("Character.Staff")]
    public class StaffRucruitSubModuleArchiveData : ArchiveData
    {
        public float TeacherProgress;
        public float OtherStaffProgress;
        public RecruitableCharacterStudentItem_PO[] Students;
        public RecruitableCharacterTeacherItem_PO[] Teachers;
        public RecruitableCharacterOtherStaffItem_PO[] OthersStaffs;
        /// <summary>
        /// Holds a JSON array of StudentSourceInstance rather than a typed array.
        /// </summary>
        public string studentSources;

        public long disabledTag;
        public long forcedAddTag;
        
        
        /// <summary>
        /// Initialized to an empty list so OnSaveArchive can append to it on a fresh object.
        /// </summary>
        public List<long> generatedGreatPeople = new();
        
    }

    /// <summary>
    /// Fields shared by every candidate kind; the subtype decides which job LoadCharacter creates.
    /// </summary>
    [Serializable]
    public class RecruitableCharacterItem_PO
    {
        public long Id;
        public bool IsSpecial;
        public bool IsGreat;
        public bool IsModCharacter;
        public string platformUserID;

        public string Name;
        public BasePropertyConfig BaseProperty;

        public CommutingType CommutingType;
        public MoralityType MoralityType;
        public FamilyCircumstancesType FamilyCircumstancesType;


        public Sex Sex;
        public int Age;
        public Appearance Appearance;

        public float ManagementDifficulty;

        /// <summary>
        /// LoadCharacter checks this array's length before reading TagsConfig.
        /// </summary>
        public SerializedGuid[] Tags = Array.Empty<SerializedGuid>();
        public long[] TagsConfig = Array.Empty<long>();

        /// <summary>
        /// Still read on load through LoadOtherProperty, but never written by SaveCharacter.
        /// </summary>
        [Obsolete("Use ExtendedProperty")]
        public OtherProperty_PO otherProperty;
        public ExtendedProperty_PO ExtendedProperty;
    }

    [Serializable]
    public class RecruitableCharacterStudentItem_PO : RecruitableCharacterItem_PO
    {
        public int Level;
        public StudentRace_PO race;
        /// <summary>
        /// Tag ids taken from character.Tags on save; zero entries are skipped on load.
        /// </summary>
        public long[] tagData;
        [Serializable]
        public struct RecruitCondition : IEquatable<RecruitCondition>
        {
            public int Type;
            public int Level;
            public int Index;
            public CommutingType CommutingType;

            public bool Equals(RecruitCondition other)
            {
                return Type == other.Type && Level == other.Level && Index == other.Index &&
                       CommutingType == other.CommutingType;
            }

            public override bool Equals(object obj)
            {
                return obj is RecruitCondition other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Type, Level, Index, (int)CommutingType);
            }
        }
        /// <summary>
        /// Left at its default value when no configured condition matched on save.
        /// </summary>
        public RecruitCondition Condition;

        public CurrencyPacket price;
    }

    /// <summary>
    /// Base for teacher and other-staff items. Abilities and UnlockCertificateIds default to empty
    /// arrays, so loading never sees null from a fresh object.
    /// </summary>
    [Serializable]
    public abstract class RecruitableCharacterStaffItem_PO : RecruitableCharacterItem_PO
    {
        public int Salary;
        public int expectSalary;
        public long raceID;
        public int Commission;
        public SerializableTuple<StaffAbilityType, float>[] Abilities = Array.Empty<SerializableTuple<StaffAbilityType, float>>();
        public long[] UnlockCertificateIds = Array.Empty<long>();
        /// <summary>
        /// Restored onto RecruitableCharacter.marketIndex by OnLoadArchive.
        /// </summary>
        public int marketIndex;
    }

    [Serializable]
    public class RecruitableCharacterTeacherItem_PO : RecruitableCharacterStaffItem_PO
    {
        /// <summary>
        /// Written only by older saves. LoadCharacter applies each of these only when it is
        /// positive.
        /// </summary>
        [LegacyArchiveData]
        public float TeachingAbility;
        [LegacyArchiveData]
        public float ResearchingAbility;
        [LegacyArchiveData]
        public float CultivatingAbility;
        [LegacyArchiveData]
        public float ManagingAbility;
        public CategoryType CategoryType;
    }
    /// <summary>
    /// Adds no fields; its type alone makes LoadCharacter create an OtherStaff job.
    /// </summary>
    [Serializable]
    public class RecruitableCharacterOtherStaffItem_PO : RecruitableCharacterStaffItem_PO
    {
    }
}
