/*
 * Models exam outcomes at two scales. CategoryVS holds four per-category float scores and supports
 * lookup, accumulation, summing and division. ExamResultGroup sorts student results into fail,
 * fail-dot-six, passed and perfect lists, then derives counts, a pass rate and a five-level
 * ExamAssess from them. ExamResultRecord keeps the same counts as plain serializable numbers and
 * rates them with the same thresholds. Pass rate, rating and CalculateScore read only the passed
 * and fail lists, so a student counts only if placed in one of those two, and CalculateScore
 * should run after they are filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// Value type, so assignment or passing it makes an independent copy; the enumerator yields the
    /// four fields as (category, value) pairs in the order culture, science, arts, sports.
    /// </summary>
    public struct CategoryVS : IEnumerable<(CategoryType, float)>
    {
        /// <summary>
        /// 语文
        /// </summary>
        public float Culture;

        /// <summary>
        /// 数学
        /// </summary>
        public float Science;

        /// <summary>
        /// 艺术
        /// </summary>
        public float Arts;

        /// <summary>
        /// 体育
        /// </summary>
        public float Sports;

        /// <summary>
        /// Recomputed on every read from the four fields.
        /// </summary>
        public float Total => Culture + Science + Arts + Sports;

        /// <summary>
        /// Maps a category to its field; any CategoryType not matched below yields 0 rather than an
        /// error.
        /// </summary>
        public float Get(CategoryType categoryType)
        {
            switch (categoryType)
            {
                case CategoryType.science:
                    return Science;
                case CategoryType.culture:
                    return Culture;
                case CategoryType.sports:
                    return Sports;
                case CategoryType.arts:
                    return Arts;
            }

            return 0;
        }

        /// <summary>
        /// Unmatched categories are ignored and leave every field unchanged.
        /// </summary>
        public void Set(CategoryType categoryType, float v)
        {
            switch (categoryType)
            {
                case CategoryType.science:
                    Science = v;
                    break;
                case CategoryType.culture:
                    Culture = v;
                    break;
                case CategoryType.sports:
                    Sports = v;
                    break;
                case CategoryType.arts:
                    Arts = v;
                    break;
            }
        }

        /// <summary>
        /// Adds v to the chosen field, e.g. Science 10 followed by Append(science, 5) gives 15;
        /// unmatched categories change nothing.
        /// </summary>
        public void Append(CategoryType categoryType, float v)
        {
            switch (categoryType)
            {
                case CategoryType.science:
                    Science += v;
                    break;
                case CategoryType.culture:
                    Culture += v;
                    break;
                case CategoryType.sports:
                    Sports += v;
                    break;
                case CategoryType.arts:
                    Arts += v;
                    break;
            }
        }

        /// <summary>
        /// Field-by-field sum; with the division operator below, callers can total several results
        /// and then divide by their count.
        /// </summary>
        public static CategoryVS operator +(CategoryVS a, CategoryVS b)
        {
            return new CategoryVS()
            {
                Culture = a.Culture + b.Culture,
                Science = a.Science + b.Science,
                Arts = a.Arts + b.Arts,
                Sports = a.Sports + b.Sports,
            };
        }
        
        public static CategoryVS operator /(CategoryVS a, float b)
        {
            // Divisors of 1 or less, including 0 and negatives, return a unchanged, so dividing by
            // a count of 0 never yields infinities; e.g. a/0 and a/1 both give a, while a/4
            // quarters each field.
            if(b<=1)
                return a;
            
            
            return new CategoryVS()
            {
                Culture = a.Culture / b,
                Science = a.Science / b,
                Arts = a.Arts / b,
                Sports = a.Sports / b,
            };
        }

        public IEnumerator<(CategoryType, float)> GetEnumerator()
        {
            yield return (CategoryType.culture, Culture);
            yield return (CategoryType.science, Science);
            yield return (CategoryType.arts, Arts);
            yield return (CategoryType.sports, Sports);
        }

        /// <summary>
        /// Non-generic IEnumerable member, forwarded to the generic iterator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// 考试结果
    /// </summary>
    public abstract class ExamResult
    {
        /// <summary>
        /// 分科成绩
        /// </summary>
        public CategoryVS CategoryValue;

        /// <summary>
        /// 专业进度
        /// </summary>
        public float MajorProgress;

        /// <summary>
        /// Each subclass supplies its own rating.
        /// </summary>
        public abstract ExamAssess ExamAssess { get; }
    }

    /// <summary>
    /// 考试成绩GROUP
    /// </summary>
    public class ExamResultGroup : ExamResult
    {
        public int SchoolScore;

        /// <summary>
        /// Only FailResults and PassedResults feed TotalCount, PassRate and CalculateScore; the
        /// fail-dot-six and perfect lists only supply their own counts.
        /// </summary>
        public List<StudentExamResult> FailResults = new List<StudentExamResult>();
        public List<StudentExamResult> FailDotSixResults = new List<StudentExamResult>();
        public List<StudentExamResult> PassedResults = new List<StudentExamResult>();
        public List<StudentExamResult> PerfectResults = new List<StudentExamResult>();

        public int PassedCount => PassedResults.Count;
        public int FailCount => FailResults.Count;
        public int PerfectCount => PerfectResults.Count;
        public int FailDotSixCount => FailDotSixResults.Count;

        public int TotalCount => FailResults.Count + PassedResults.Count;

        /// <summary>
        /// Passed over passed-plus-failed, e.g. 30 passed and 10 failed gives 0.75; an empty group
        /// returns 0 instead of dividing by zero.
        /// </summary>
        public float PassRate
        {
            get
            {
                if (TotalCount > 0)
                    return ((float) PassedCount) / TotalCount;

                return 0;
            }
        }

        /// <summary>
        /// Sums SchoolScore over passed and failed students and adds each student's MajorProgress
        /// onto the field, then divides that field by the number of students visited; with no
        /// students the division is skipped and SchoolScore ends at 0.
        /// </summary>
        public void CalculateScore()
        {
            SchoolScore = 0;
            int cnt = 0;
            foreach (var studentExamResult in PassedResults.Concat(FailResults))
            {
                this.SchoolScore += studentExamResult.SchoolScore;
                MajorProgress += studentExamResult.MajorProgress;
                cnt++;
            }

            if (cnt > 0)
                MajorProgress /= cnt;
        }
        
        /// <summary>
        /// Buckets the pass rate with strict less-than bounds, so 0.75 rates great and exactly 0.8
        /// rates perfect; an empty group has rate 0 and rates horrible.
        /// </summary>
        public override ExamAssess ExamAssess
        {
            get
            {
                var passRate = PassRate;

                if (passRate < 0.2f)
                {
                    return ExamAssess.horrible;
                }
                else if (passRate < 0.4f)
                {
                    return ExamAssess.bad;
                }
                else if (passRate < 0.6f)
                {
                    return ExamAssess.normal;
                }
                else if (passRate < 0.8f)
                {
                    return ExamAssess.great;
                }
                else
                {
                    return ExamAssess.perfect;
                }
            }
        }
    }

    /// <summary>
    /// 考试战绩
    /// </summary>
    [Serializable]
    public class ExamResultRecord
    {
        public long Ticks;
        public int ScoreRank;
        public int FailCount;
        public int PassedCount;
        public int NormalGraduateCount;

        public int TotalCount => FailCount + PassedCount;

        /// <summary>
        /// Same formula as ExamResultGroup.PassRate but over stored counts, e.g. FailCount 5 and
        /// PassedCount 15 give 0.75; no students gives 0.
        /// </summary>
        public float PassRate
        {
            get
            {
                if (TotalCount > 0)
                    return ((float) PassedCount) / TotalCount;

                return 0;
            }
        }

        /// <summary>
        /// Same thresholds as ExamResultGroup.ExamAssess, so a record rates the same as a group
        /// with matching passed and fail counts.
        /// </summary>
        public ExamAssess ExamAssess
        {
            get
            {
                var passRate = PassRate;

                if (passRate < 0.2f)
                {
                    return ExamAssess.horrible;
                }
                else if (passRate < 0.4f)
                {
                    return ExamAssess.bad;
                }
                else if (passRate < 0.6f)
                {
                    return ExamAssess.normal;
                }
                else if (passRate < 0.8f)
                {
                    return ExamAssess.great;
                }
                else
                {
                    return ExamAssess.perfect;
                }
            }
        }
    }
}
