using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// 最终考试结果
    /// </summary>
    public class FinalExamResult
    {
    }
}
