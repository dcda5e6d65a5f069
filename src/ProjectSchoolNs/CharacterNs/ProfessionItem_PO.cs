/*
 * Defines the save records for character professions and two extension methods that move job-slot
 * assignments between a profession and its record. WriteJob stores the slots only in the JobSlots
 * array and zeroes the Guid and the three single-slot fields. ReadJob registers slots with the
 * character module: first any nonzero single-slot field, then each JobSlots entry. Staff, teacher
 * and student records extend the base record, and StudentRace_PO snapshots and restores a
 * student's race, target major, source and fee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.Serializtion;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class ProfessionItem_PO
    {
        /// <summary>
        /// 唯一编号
        /// </summary>
        [Obsolete("use UniqueId")]
        public SerializedGuid Id;

        public long UniqueId;
        public CharacterJobType JobType;

        [Obsolete] public long MainJobSlotId;

        [Obsolete] public long ClubJobSlotId;

        [Obsolete] public long SubJobSlotId;

        /// <summary>
        /// 槽位信息列表
        /// </summary>
        public CharacterJobSlotInfo[] JobSlots;
    }

    public static class ProfessionItemEx
    {
        /// <summary>
        /// 保存该职业，将其对应的岗位id和主副职都保存
        /// </summary>
        /// <param name="professionItemPO"></param>
        /// <param name="characterEntity"></param>
        /// <param name="characterProfession"></param>
        public static void WriteJob(this ProfessionItem_PO professionItemPO,
            CharacterEntity characterEntity,
            CharacterProfession characterProfession)
        {
            professionItemPO.Id = default;
            // The record is keyed by the entity's id, not by the profession.
            professionItemPO.UniqueId = characterEntity.Id;
            professionItemPO.JobType = characterProfession.JobType;
            // Only slots whose value is non-null and has a nonzero Id are kept. For example,
            // {Main: slot 42, Club: null, Dorm: slot 0} becomes one entry {Main, 42}.
            professionItemPO.JobSlots = characterProfession.JobSlotDict
                .Where(t => (t.Value?.Id ?? 0) != 0)
                .Select(t => new CharacterJobSlotInfo { JobNumber = t.Key, SlotId = t.Value.Id })
                .ToArray();
            // Because these fields are zeroed, ReadJob on a record written here registers nothing
            // from them and uses only JobSlots.
            professionItemPO.MainJobSlotId = 0;
            professionItemPO.ClubJobSlotId = 0;
            professionItemPO.SubJobSlotId = 0;
        }

        /// <summary>
        /// 将职业中的岗位注册到module中，用于查询
        /// </summary>
        /// <param name="professionItemPO"></param>
        /// <param name="characterProfession"></param>
        public static void ReadJob(this ProfessionItem_PO professionItemPO,
            CharacterProfession characterProfession)
        {
            // The single-slot fields map as follows: MainJobSlotId to Main, ClubJobSlotId to Club,
            // and SubJobSlotId to Dorm. A zero value means no slot.
            if (professionItemPO.MainJobSlotId != 0)
            {
                Module<CharacterModule>.Instance.RegisterCharacterJobSlotInfo(characterProfession, new()
                {
                    JobNumber = JobNumber.Main,
                    SlotId = professionItemPO.MainJobSlotId,
                });
            }

            if (professionItemPO.ClubJobSlotId != 0)
            {
                Module<CharacterModule>.Instance.RegisterCharacterJobSlotInfo(characterProfession, new()
                {
                    JobNumber = JobNumber.Club,
                    SlotId = professionItemPO.ClubJobSlotId,
                });
            }

            if (professionItemPO.SubJobSlotId != 0)
            {
                Module<CharacterModule>.Instance.RegisterCharacterJobSlotInfo(characterProfession, new()
                {
                    JobNumber = JobNumber.Dorm,
                    SlotId = professionItemPO.SubJobSlotId,
                });
            }

            // A null or empty JobSlots is skipped as a whole. Individual entries with SlotId 0 are
            // also skipped.
            if (professionItemPO.JobSlots is { Length: > 0 })
            {
                foreach (var jobSlot in professionItemPO.JobSlots)
                {
                    if (jobSlot.SlotId != 0L)
                    {
                        // If a record carries a slot both in a single-slot field and in JobSlots,
                        // that slot is passed to RegisterCharacterJobSlotInfo twice.
                        Module<CharacterModule>.Instance.RegisterCharacterJobSlotInfo(characterProfession, jobSlot);
                    }
                }
            }
        }
    }

    [Serializable]
    public class Teacher_PO
    {
        public List<TeacherItem_PO> TeacherItems = new List<TeacherItem_PO>();
    }

    [Serializable]
    public class OtherStaff_PO
    {
        public List<OtherStaffItem_PO> Items = new List<OtherStaffItem_PO>();
    }

    [Serializable]
    public abstract class StaffItem_PO : ProfessionItem_PO
    {
        public int Salary;
        public int expectSalary;
        public int SalaryChangeLevel;
        public int Commission;
        public long raceID;
        public int LastSetSalaryDate;
        /// <summary>
        /// Abilities and CertificateItems start as empty arrays rather than null.
        /// </summary>
        public SerializableTuple<StaffAbilityType, float>[] Abilities =
            System.Array.Empty<SerializableTuple<StaffAbilityType, float>>();

        public CertificateItem[] CertificateItems =
            new CertificateItem[] { };
    }

    [Serializable]
    public class TeacherItem_PO : StaffItem_PO
    {
        public CategoryType CategoryType;

        [LegacyArchiveData] public float TeachingAbility;

        [LegacyArchiveData] public float ResearchingAbility;

        [LegacyArchiveData] public float CultivatingAbility;

        [LegacyArchiveData] public float ManagingAbility;
    }

    [Serializable]
    public class OtherStaffItem_PO : StaffItem_PO
    {
    }

    [Serializable]
    public class Student_PO
    {
        public List<StudentItem_PO> StudentItems = new List<StudentItem_PO>();
    }


    [Serializable]
    public class StudentItem_PO : ProfessionItem_PO
    {
        /// <summary>
        /// Knowledges starts empty, while clubData has no initializer.
        /// </summary>
        public Knowledge_PO[] Knowledges = Array.Empty<Knowledge_PO>();
        public int Grade;

        public StudentClubData[] clubData;
        public int praiseCount;
        public int punishCount;

        public StudentRace_PO race;
    }

    [Serializable]
    public struct StudentRace_PO
    {
        public long raceID;
        public int targetMajorID;
        public long studentSourceID;
        public int fee;

        /// <summary>
        /// studentSourceID falls back to 0 when the student has no source. Race and TargetMajor are
        /// read without a null check, so both must be set before this constructor is called.
        /// </summary>
        public StudentRace_PO(Student student)
        {
            raceID = student.Race.id;
            targetMajorID = student.TargetMajor.id;
            studentSourceID = student.studentSource?.id ?? 0;
            fee = student.RawFee;
        }

        /// <summary>
        /// Fee, target major and source id are restored first. The race is then looked up by id in
        /// the recruit sub-module's dictionary.
        /// </summary>
        public void Load(Student student)
        {
            student.RawFee = fee;
            student.TargetMajor = Module<TargetMajorModule>.Instance.GetTargetMajor(targetMajorID);
            student.studentSourceID = studentSourceID;

            if (Module<CharacterModule>.Instance.StudentRecruitSubModule.studentRaceDict
                    .TryGetValue(raceID, out var studentRace))
            {
                student.SetRace(studentRace);
            }
            else
            {
                // For an unknown race id, an error is logged and SetRace is not called, so the
                // student keeps whatever race it had before.
                Debug.LogError($"没有student race: {raceID}");
            }
        }
    }
}
