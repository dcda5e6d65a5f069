/*
 * Serializable profession configs that each build their matching CharacterProfession.
 * CreateProfession forwards to the type-specific InternalCreateProfession. Student, NPC and Parent
 * configs copy their own fields. Staff-based configs first run InitJob, which sets salary from the
 * game preset factor, commission, listed abilities and certificates, and then add race or teaching
 * fields.
 */
using FrameworkNs;
using FrameworkNs.Serializtion;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.ScheduleNs;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable, I18nText]
    public abstract class ProfessionConfig
    {
        public abstract CharacterJobType JobType { get; }

        protected abstract CharacterProfession InternalCreateProfession();

        public I18nText NameI18n;
        public I18nText DescriptionI18n;

        public CharacterProfession CreateProfession()
        {
            return InternalCreateProfession();
        }
    }

    [Serializable]
    public class StudentConfig : ProfessionConfig
    {
        public int Grade = 1;

        [FormerlySerializedAs("graduateMissionID")]
        [MissionSelector]
        public long GraduateMissionID;

        public override CharacterJobType JobType => CharacterJobType.student;

        /// <summary>
        /// Grades below 1 are clamped, so Grade 0 gives Level 1.
        /// </summary>
        protected override CharacterProfession InternalCreateProfession() => new Student()
        {
            Level = Mathf.Max(Grade, 1)
        };
    }

    public abstract class StaffConfigBase : ProfessionConfig
    {
        [SerializeField]
        private int Salary;
        [SerializeField]
        private int Commission;

        [SerializeField]
        private SerializableTuple<StaffAbilityType, float>[] abilities;

        [CertificateSelector]
        [SerializeField] private long[] Certifications = new long[0];

        protected void InitJob(Staff staff)
        {
            // The preset salary factor scales Salary and the result is truncated: 1000 × 1.25
            // gives 1250, and 999 × 0.5 gives 499. The expected salary starts equal to it.
            staff.RawSalary = (int)(Salary * (float)Module<GameModeModule>.Instance.GameStartParameter.Preset.salaryFactor);
            staff.RawexpectSalary = staff.RawSalary;
            staff.Commission = Commission;

            // The abilities array is optional. Each pair sets the raw value of an ability,
            // creating the ability if needed.
            if (abilities != null)
            {
                foreach (var ability in abilities)
                {
                    staff.GetOrCreateAbility(ability.item1).RawValue = ability.item2;
                }
            }

            for (int i = 0; i < Certifications.Length; i++)
            {
                var cert = Certifications[i];
                // Each listed certificate is unlocked, passing false as the second argument.
                staff.UnlockCertificate(cert, false);
            }
        }
    }

    [Serializable]
    public class StaffConfig : StaffConfigBase
    {
        public OtherStaffRaceConfig race;

        public override CharacterJobType JobType => CharacterJobType.otherStaff;

        protected override CharacterProfession InternalCreateProfession()
        {
            var staff = new OtherStaff();
            InitJob(staff);
            staff.Race = race;
            return staff;
        }
    }

    [Serializable]
    public class TeacherConfig : StaffConfigBase
    {
        public CategoryType CategoryType;
        public float TeachingAbility;
        public float ResearchingAbility;
        public float CultivatingAbility;
        public float ManagingAbility;
        public TeacherRaceConfig Race;

        public override CharacterJobType JobType => CharacterJobType.teacher;

        protected override CharacterProfession InternalCreateProfession()
        {
            Teacher pTeacher = new Teacher();
            InitJob(pTeacher);
            pTeacher.CategoryType = CategoryType;
            pTeacher.TeachingAbility.RawValue = TeachingAbility;
            pTeacher.ResearchingAbility.RawValue = ResearchingAbility;
            pTeacher.CultivatingAbility.RawValue = CultivatingAbility;
            pTeacher.ManagingAbility.RawValue = ManagingAbility;
            pTeacher.Race = Race;
            return pTeacher;
        }
    }

    [Serializable]
    public class NPCConfig : ProfessionConfig
    {
        public Schedule Schedule;

        public SceneIconElementGroup DefualtMark;

        public override CharacterJobType JobType => CharacterJobType.npc;

        /// <summary>
        /// The NPC reuses the base name and description texts as its title and comment.
        /// </summary>
        protected override CharacterProfession InternalCreateProfession() => new NPC()
        {
            NpcTitleI18n = this.NameI18n,
            NpcCommentI18n = this.DescriptionI18n,
            NPCSchedule = this.Schedule,
            DefualtMark = this.DefualtMark
        };
    }

    [Serializable]
    public class ParentConfig : ProfessionConfig
    {
        public override CharacterJobType JobType => CharacterJobType.parent;

        protected override CharacterProfession InternalCreateProfession() => new Parent();
    }

    [Serializable]
    public class PresidentConfig : TeacherConfig
    {
        public override CharacterJobType JobType => CharacterJobType.president;

        protected override CharacterProfession InternalCreateProfession()
        {
            President pTeacher = new President();
            InitJob(pTeacher);
            pTeacher.CategoryType = CategoryType;
            pTeacher.TeachingAbility.RawValue = TeachingAbility;
            pTeacher.ResearchingAbility.RawValue = ResearchingAbility;
            pTeacher.CultivatingAbility.RawValue = CultivatingAbility;
            pTeacher.ManagingAbility.RawValue = ManagingAbility;
            return pTeacher;
        }
    }
}
