/*
 * Category block that also holds a Toggle reference and adds no logic of its own.
 */
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class SubjectCategoryToggle : SubjectCategoryBlock
    {
        public Toggle toggle;
    }
}
