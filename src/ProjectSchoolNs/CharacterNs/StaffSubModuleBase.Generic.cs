/*
 * Keeps the list of staff characters whose job is TStaff, for one job type. When a character
 * entity is added or removed, only entities whose job is a TStaff go on. Those update the shared
 * staffList, the owner's StaffSubModule, the count-change events and the hiring statistic. On
 * archive load, each stored staff record is matched to an already loaded entity by unique id, gets
 * a job object of the recorded type, is filled through ReadJob and is added without per-item
 * notifications; WriteStaff does the reverse when saving. TeacherSubModule applies this to
 * teachers and adds a race lookup built from its config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.StatisticsNs;
using Zennerix.CharacterSystem;
using FrameworkNs.PoolNs;
using FrameworkNs.Serializtion;

namespace ProjectSchoolNs.CharacterNs
{
    public abstract class StaffSubModuleBase<TStaff> : StaffSubModuleBase where TStaff : Staff
    {
        /// <summary>
        /// Passed to Owner.NotifyCharacterCountChanged so the owner knows which job type's count
        /// changed.
        /// </summary>
        protected abstract CharacterJobType jobType { get; }

        public event Action<CharacterEntity> OnStaffAdded;
        public event Action<CharacterEntity> OnStaffRemoved;


        /// <summary>
        /// Entities whose job is not a TStaff stop after the base handling; matching ones are
        /// appended and announced.
        /// </summary>
        protected sealed override void OnAddCharacterEntity(CharacterEntity entity)
        {
            base.OnAddCharacterEntity(entity);

            if (!(entity.Job is TStaff staff))
                return;

            OnAddStaff(entity, staff, true);
        }
        /// <summary>
        /// Load passes addToList false for entities already in staffList, so they are not listed
        /// twice, and notifyChanged false to suppress events and the hire counter. The old count is
        /// taken as Count - 1, so adding a fourth teacher reports (teacher, 3, 4).
        /// </summary>
        protected virtual void OnAddStaff(CharacterEntity entity, Staff staff, bool addToList, bool notifyChanged = true)
        {
            if (addToList)
            {
                staffList.Add(entity);
                Owner.StaffSubModule.OnAddStaff(entity);
            }
            if (notifyChanged)
            {
                OnStaffCountChanged?.Invoke();
                Owner.NotifyCharacterCountChanged(jobType, staffList.Count - 1, staffList.Count);
                OnStaffAdded?.Invoke(entity);
                // Only notified adds count as hires, so staff rebuilt from an archive do not raise
                // this statistic.
                StatisticsModule.Instance.hireStaffCount++;
            }
        }
        protected sealed override void OnRemoveCharacterEntity(CharacterEntity entity)
        {
            base.OnRemoveCharacterEntity(entity);

            if (!(entity.Job is TStaff staff))
                return;

            OnRemoveStaff(entity, staff);
        }

        /// <summary>
        /// 角色不会被销毁（避免出现角色消失异常），但角色会被解除一切任命。
        /// </summary>
        private void OnRemoveStaff(CharacterEntity entity, TStaff staff)
        {
            // Appointments in the main, club and sub organizations are released before the entity
            // leaves staffList.
            entity.DestroyCharacterMark();
            if (staff.MainOrganization != null)
            {
                staff.MainOrganization.RelieveCharacter(entity);
            }
            if (staff.ClubOrganization != null)
            {
                staff.ClubOrganization.RelieveCharacter(entity);
            }
            if (staff.SubOrganization != null)
            {
                staff.SubOrganization.RelieveCharacter(entity);
            }
            staffList.Remove(entity);
            CultivationModule.Instance.TryStopCultivation(entity);
            Owner.StaffSubModule.OnRemoveStaff(entity);
            OnStaffCountChanged?.Invoke();
            OnStaffRemoved?.Invoke(entity);
            // The old count is rebuilt as Count + 1 after removal, so dropping from 4 to 3 reports
            // (jobType, 4, 3).
            Owner.NotifyCharacterCountChanged(jobType, staffList.Count + 1, staffList.Count);
        }

        /// <summary>
        /// Copies salary, commission, certificates and abilities from the record. A later
        /// certificate with the same CertificateId overwrites an earlier one, and null or empty
        /// arrays are skipped. Overrides call this first and then read their own fields.
        /// </summary>
        protected virtual void ReadJob(TStaff staff, StaffItem_PO staffItemPO)
        {
            staffItemPO.ReadJob(staff);
            staff.RawSalary = staffItemPO.Salary;
            staff.RawexpectSalary = staffItemPO.expectSalary;
            staff.LoadSalaryLevel(staffItemPO.SalaryChangeLevel);
            staff.LastSetSalaryDate = staffItemPO.LastSetSalaryDate;
            staff.Commission = staffItemPO.Commission;
            if (!staffItemPO.CertificateItems.IsNullOrEmpty())
            {
                foreach (var certificateItem in staffItemPO.CertificateItems)
                {
                    staff.Certificates[certificateItem.CertificateId] = certificateItem;
                }
            }
            if (!staffItemPO.Abilities.IsNullOrEmpty())
            {
                foreach (var ability in staffItemPO.Abilities)
                {
                    staff.GetOrCreateAbility(ability.item1).RawValue = ability.item2;
                }
            }
        }

        protected sealed override void OnLoadCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnLoadCharacterEntities(archiveContext, characterEntities);

            // A new archive holds no staff records, so nothing is rebuilt.
            if (archiveContext.IsNewArchive)
                return;

            var staffItemPOs = GetStaffItemPOs(archiveContext);
            if (staffItemPOs.IsNullOrEmpty())
                return;

            // A pooled set of entities already listed before loading; it goes back to the pool
            // when the using block ends.
            using (CollectionPool.GetHashSetScope<CharacterEntity>(out var oldStaffHash))
            {
                oldStaffHash.AddRange(staffList);
                foreach (var staffItemPO in staffItemPOs)
                {
                    var characterUniqueId = staffItemPO.UniqueId;
                    // A zero UniqueId with a non-empty Id falls back to an id converted from the
                    // Id GUID, so those records can still be matched.
                    if (characterUniqueId == 0 && !staffItemPO.Id.IsEmpty)
                    {
                        characterUniqueId = staffItemPO.Id.ToGuid().ConvertGuid2Int64();
                    }

                    if (characterEntities.TryGetValue(characterUniqueId, out var characterEntity))
                    {
                        Staff staff = characterEntity.Job as Staff;
                        // The existing job object is reused only when its type matches the record.
                        // Otherwise a new one is created, and an unrecognised type yields null, so
                        // that record is skipped.
                        if (!(staff?.JobType == staffItemPO.JobType))
                        {
                            staff = staffItemPO.JobType switch
                            {
                                CharacterJobType.teacher => new Teacher(),
                                CharacterJobType.otherStaff => new OtherStaff(),
                                CharacterJobType.president => new President(),
                                _ => null,
                            };
                        }

                        if (staff != null)
                        {
                            characterEntity.SetJob(null); // 将 job 设为 null，避免添加时资源的 IsLoaded 属性创建新的资源
                            ReadJob(staff as TStaff, staffItemPO);
                            characterEntity.SetJob(staff);
                            // Runs after ReadJob has set salary and expected salary, which the
                            // satisfaction is refreshed from.
                            staff.RefreshSalarySatisfaction();
                            // Entities present before loading are updated in place, not appended
                            // again.
                            OnAddStaff(characterEntity, staff, !oldStaffHash.Contains(characterEntity), false);
                        }
                    }
                }
                // One count-changed event covers the whole load, since OnAddStaff was told not to
                // notify.
                OnStaffCountChanged?.Invoke();
            } // using
        }

        /// <summary>
        /// Does the reverse of ReadJob. Abilities become an array sized to abilityDict.Count, in
        /// the dictionary's enumeration order, and raceID is written here.
        /// </summary>
        protected void WriteStaff(StaffItem_PO staffItemPO, CharacterEntity entity, Staff staff)
        {
            staffItemPO.WriteJob(entity, staff);
            staffItemPO.Salary = staff.RawSalary;
            staffItemPO.expectSalary = staff.RawexpectSalary;
            staffItemPO.SalaryChangeLevel = staff.SalaryChangeLevel;
            staffItemPO.LastSetSalaryDate = staff.LastSetSalaryDate;
            staffItemPO.Commission = staff.Commission;
            staffItemPO.Abilities = new SerializableTuple<StaffAbilityType, float>[staff.abilityDict.Count];
            int index = 0;
            foreach (var item in staff.abilityDict)
            {
                staffItemPO.Abilities[index] = new SerializableTuple<StaffAbilityType, float>(item.Key, item.Value.RawValue);
                index++;
            }
            staffItemPO.CertificateItems = staff.Certificates.Values.ToArray();
            staffItemPO.raceID = staff.staffRace.id;
        }

        /// <summary>
        /// Each subclass returns the list of records for its own job from the archive.
        /// </summary>
        protected abstract IReadOnlyList<StaffItem_PO> GetStaffItemPOs(ArchiveContext archiveContext);
    }

    public class TeacherSubModule : StaffSubModuleBase<Teacher>
    {
        public TeacherSubModuleConfig TeacherSubModuleConfig;
        public CharacterGroup teacherList => staffList;
        /// <summary>
        /// Race configs keyed by id, filled in OnLoad and used by ReadJob to restore teacher.Race.
        /// </summary>
        public readonly Dictionary<long, TeacherRaceConfig> raceDict = new Dictionary<long, TeacherRaceConfig>();

        protected override CharacterJobType jobType => CharacterJobType.teacher;

        protected override void OnLoad()
        {
            base.OnLoad();
            TeacherSubModuleConfig = GetConfig<TeacherSubModuleConfig>();
            foreach (var teacherRaceConfig in TeacherSubModuleConfig.TeacherRaceConfigs)
            {
                // When ids repeat, the first config is kept and each later one is logged as an
                // error.
                if (!raceDict.TryAdd(teacherRaceConfig.id, teacherRaceConfig))
                {
                    UnityEngine.Debug.LogError($"teacher race id 重复：{teacherRaceConfig.id} {teacherRaceConfig.name}", teacherRaceConfig);
                }
            }
        }
        protected override IReadOnlyList<StaffItem_PO> GetStaffItemPOs(ArchiveContext archiveContext)
        {
            return archiveContext.GetData<TeacherSubModuleArchiveData>().Teacher.TeacherItems;
        }
        protected override void ReadJob(Teacher teacher, StaffItem_PO staffItemPO)
        {
            base.ReadJob(teacher, staffItemPO);
            if (!(staffItemPO is TeacherItem_PO teacherItemPO))
                return;

            teacher.CategoryType = teacherItemPO.CategoryType;
            // Each of these four abilities is overwritten only when its stored value is above
            // zero; zero or negative values leave what the base read produced.
            if (teacherItemPO.TeachingAbility > 0)
            {
                teacher.TeachingAbility.RawValue = teacherItemPO.TeachingAbility;
            }
            if (teacherItemPO.ResearchingAbility > 0)
            {
                teacher.ResearchingAbility.RawValue = teacherItemPO.ResearchingAbility;
            }
            if (teacherItemPO.CultivatingAbility > 0)
            {
                teacher.CultivatingAbility.RawValue = teacherItemPO.CultivatingAbility;
            }
            if (teacherItemPO.ManagingAbility > 0)
            {
                teacher.ManagingAbility.RawValue = teacherItemPO.ManagingAbility;
            }
            // An unknown raceID leaves Race as it was.
            if(raceDict.TryGetValue(staffItemPO.raceID, out var teacherRace))
            {
                teacher.Race = teacherRace;
            }
        }

        protected override void OnSaveCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnSaveCharacterEntities(archiveContext, characterEntities);

            // Each save replaces the teacher data with a new object built from the current
            // entities.
            archiveContext.GetData<TeacherSubModuleArchiveData>().Teacher = CreateTeacherPO(characterEntities);
        }

        private Teacher_PO CreateTeacherPO(IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            var teacherPO = new Teacher_PO();
            // Walks all entities rather than staffList and keeps those whose CharacterInfo.Job is
            // a Teacher.
            foreach (var (_, characterEntity) in characterEntities)
            {
                if (!(characterEntity.CharacterInfo.Job is Teacher teacher))
                    continue;

                var teacherItemPO = new TeacherItem_PO();
                WriteJob(teacherItemPO, characterEntity, teacher);
                teacherPO.TeacherItems.Add(teacherItemPO);
            }
            return teacherPO;
        }

        private void WriteJob(TeacherItem_PO teacherItemPO, CharacterEntity entity, Teacher teacher)
        {
            WriteStaff(teacherItemPO, entity, teacher);
            // Beyond the common staff fields, only CategoryType is written.
            teacherItemPO.CategoryType = teacher.CategoryType;

        }
    }

    /// <summary>
    /// The identity string is the key this data is stored under in the archive.
    /// </summary>
    [Serializable, ArchiveDataIdentity("Character.Teacher")]
    public class TeacherSubModuleArchiveData : ArchiveData
    {
        public Teacher_PO Teacher;
    }
}
