/*
 * Holds one student's exam outcome: the character, a long class id, IsPass, IsPassDotSix and
 * IsPerfect flags, and school and exam scores, on top of ExamResult's category scores and major
 * progress.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// 学生考试结果
    /// </summary>
    public class StudentExamResult : ExamResult
    {
        public CharacterEntity character;

        [RuntimeOrganizationSelecter] public long Class;

        public bool IsPass;
        public bool IsPassDotSix;
        public bool IsPerfect;

        public int SchoolScore;
        public int ExamScore;

        public StudentExamResult(CharacterEntity character, long id)
        {
            this.character = character;
            Class = id;
        }

        /// <summary>
        /// Fixed at normal for every student; ratings that vary come from the group classes.
        /// </summary>
        public override ExamAssess ExamAssess => ExamAssess.normal;
    }
}
