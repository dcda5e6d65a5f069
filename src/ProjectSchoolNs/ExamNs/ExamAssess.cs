/*
 * Exam grades from perfect at 0 down to horrible at 4.
 */
namespace ProjectSchoolNs.ExamNs
{
    public enum ExamAssess
    {
        perfect,
        great,
        normal,
        bad,
        horrible,
    }
}
