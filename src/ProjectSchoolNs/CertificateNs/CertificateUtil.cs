/*
 * Provides one extension method that maps the teaching kinds of a certificate big type onto course
 * category types and reports whether the mapping succeeded.
 */
using FrameworkNs;
using Zennerix.School.CertificateSystem;

namespace ProjectSchoolNs.CertificateNs
{
    public static class CertificateUtil
    {
        /// <summary>
        /// Returns true with the matching category for the culture, science, art and sports kinds;
        /// for example, teaching_art yields CategoryType.arts.
        /// </summary>
        public static bool TryConvert2CategoryType(this CertificateBigType certificateBigType, out ProjectSchoolNs.CourseNs.CategoryType categoryType)
        {
            switch (certificateBigType)
            {
                case CertificateBigType.teaching_culture:
                    categoryType = ProjectSchoolNs.CourseNs.CategoryType.culture;
                    return true;
                case CertificateBigType.teaching_science:
                    categoryType = ProjectSchoolNs.CourseNs.CategoryType.science;
                    return true;
                case CertificateBigType.teaching_art:
                    categoryType = ProjectSchoolNs.CourseNs.CategoryType.arts;
                    return true;
                case CertificateBigType.teaching_sports:
                    categoryType = ProjectSchoolNs.CourseNs.CategoryType.sports;
                    return true;
                // Any other big type returns false but still writes CategoryType.other, so a
                // caller that ignores the result reads other rather than a meaningless value.
                default:
                    categoryType = ProjectSchoolNs.CourseNs.CategoryType.other;
                    return false;
            }
        }

    }

}
