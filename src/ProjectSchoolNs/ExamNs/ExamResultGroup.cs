/*
 * Specialises ExamResultGroup for each level at which results are gathered. GradeExamResult is one
 * grade with its class results. MajorExamResult is one major with its per-grade results, and
 * MajorGradeExamResult is that major within a single grade. SchoolExamResult is the whole school,
 * holding its grade results, major results keyed by long, student lists and contribution rewards.
 * Every level inherits the outcome lists, pass rate and rating, so the same rating logic applies
 * throughout.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using UnityExtensions;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// 年级考试结果
    /// </summary>
    public class GradeExamResult : ExamResultGroup
    {
        public int Grade;



        public List<ClassExamResult> ClassResult = new List<ClassExamResult>();

        public GradeExamResult(int grade)
        {
            Grade = grade;
        }
    }


    /// <summary>
    /// 专业考试结果
    /// </summary>
    public class MajorExamResult : ExamResultGroup
    {
        public StudentSourceInstance studentSource;
        public List<MajorGradeExamResult> GradeResult;
        public int displayIndex;

        /// <summary>
        /// Creates entries for grades 0, 1 and 2 up front, each sharing this major's source, so
        /// GradeResult starts with three items where index i holds grade i.
        /// </summary>
        public MajorExamResult( StudentSourceInstance source)
        {
            studentSource = source;

            GradeResult = new List<MajorGradeExamResult>();


            GradeResult.Add(new MajorGradeExamResult(0,source));
            GradeResult.Add(new MajorGradeExamResult(1,source));
            GradeResult.Add(new MajorGradeExamResult(2,source));
        }
    }

    /// <summary>
    /// 专业年级考试结果
    /// </summary>
    public class MajorGradeExamResult : ExamResultGroup
    {
        public StudentSourceInstance studentSource;
        public int Grade;

        public MajorGradeExamResult(int grade,StudentSourceInstance source)
        {
            Grade = grade;
            studentSource = source;
        }
    }

    /// <summary>
    /// 学校考试结果
    /// </summary>
    public class SchoolExamResult : ExamResultGroup
    {
        public int Year;
        public int Month;
        public int InfluenceAdded;
        public int ScoreRank;

        public List<GradeExamResult> GradeResult = new List<GradeExamResult>();

        public List<CharacterEntity> NotInvolvedStudents = new List<CharacterEntity>(); // 未参与考试的学生
        public List<CharacterEntity> AttendedStudents = new List<CharacterEntity>(); // 参与考试的学生
        public List<CharacterEntity> GraduateStudents = new List<CharacterEntity>(); // 毕业学生

        public Dictionary<long, MajorExamResult> MajorResult = new Dictionary<long, MajorExamResult>();
        
        public List<ExamContributionReward> ContributionRewards = new List<ExamContributionReward>();
        public SchoolExamResult(int year, int month)
        {
            Year = year;
            Month = month;
        }

        /// <summary>
        /// Linear scan that returns the first entry whose Grade matches, or null when none does, so
        /// callers must check for null; a later entry with a duplicate grade is never returned.
        /// </summary>
        public GradeExamResult GetGradeExamResult(int grade)
        {
            for (int i = 0; i < GradeResult.Count; i++)
            {     
                if (GradeResult[i].Grade == grade)
                {
                    return GradeResult[i];
                }
            }

            return null;
        }
    }
}
