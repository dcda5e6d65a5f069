/*
 * Describes the exam result group for one class: the constructor copies the class's Id into
 * ClassId and its gridLevel into Grade.
 */
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.ExamNs
{
    public class ClassExamResult:ExamResultGroup
    {
        [RuntimeOrganizationSelecter]
        public long ClassId;

        public int Grade;

        public ClassExamResult(Class organizationClass)
        {
            ClassId = organizationClass.Id;
            Grade = organizationClass.gridLevel;
        }
    }
}
