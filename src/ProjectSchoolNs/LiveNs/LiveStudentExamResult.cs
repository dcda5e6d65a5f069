/*
 * A plain data holder; its three public fields are set from outside.
 */
using ProjectSchoolNs.ExamNs;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 观众学生在一次考试中的名次和达到的奖励档
    /// </summary>
    public class LiveStudentExamResult
    {
        public StudentExamResult result;
        public int rank;
        public LiveExamLevelConfig level;
    }
}
