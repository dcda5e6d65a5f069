/*
 * Holds the course data table: four category point counters, the course lists for each category,
 * subject icons, study formula factors and warning definitions. After the asset loads,
 * ILoadableConfig.OnLoad turns the serialized lists into lookup maps. TryGetCourse and
 * GetSubjectTypeIcon then read from those maps. CourseCategoryPoint keeps one integer per
 * category. It can be read and written by field, by CategoryType or by a numeric index.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs
{
    /// <summary>
    /// Compares CategoryType values directly and hashes each one to its underlying integer, so two
    /// equal values always share a hash.
    /// </summary>
    public class CategoryTypeComparer : EqualityComparer<CategoryType>
    {
        public override bool Equals(CategoryType x, CategoryType y)
        {
            return x == y;
        }

        public override int GetHashCode(CategoryType obj)
        {
            return (int)obj;
        }
    }

    [Serializable]
    public struct CourseCategoryPoint
    {
        [ExcelUtilities.SimpleExcelProperty("理")]
        public int Science;

        [ExcelUtilities.SimpleExcelProperty("文")]
        public int Culture;

        [ExcelUtilities.SimpleExcelProperty("体")]
        public int Sports;

        [ExcelUtilities.SimpleExcelProperty("艺")]
        public int Arts;

        /// <summary>
        /// Indices 0 to 3 map to Science, Culture, Sports and Arts, the same order as the
        /// CategoryType cases below; reading any other index returns 0.
        /// </summary>
        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return Science;
                    case 1:
                        return Culture;
                    case 2:
                        return Sports;
                    case 3:
                        return Arts;
                }
                return 0;
            }
            set
            {
                switch (index)
                {
                    case 0:
                        Science += value;
                        break;
                    case 1:
                        Culture += value;
                        break;
                    case 2:
                        Sports += value;
                        break;
                    case 3:
                        Arts += value;
                        break;
                }
            }
        }

        /// <summary>
        /// Reading an unlisted category returns 0, and writing to one is silently ignored; the
        /// setter replaces the field's value.
        /// </summary>
        public int this[CategoryType index]
        {
            get
            {
                switch (index)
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
            set
            {
                switch (index)
                {
                    case CategoryType.science:
                        Science = value;
                        break;
                    case CategoryType.culture:
                        Culture = value;
                        break;
                    case CategoryType.sports:
                        Sports = value;
                        break;
                    case CategoryType.arts:
                        Arts = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Adds to the field for the category, one point by default; a negative value subtracts,
        /// and unlisted categories are ignored.
        /// </summary>
        public void Add(CategoryType categoryType, int value = 1)
        {
            switch (categoryType)
            {
                case CategoryType.science:
                    Science += value;
                    break;
                case CategoryType.culture:
                    Culture += value;
                    break;
                case CategoryType.sports:
                    Sports += value;
                    break;
                case CategoryType.arts:
                    Arts += value;
                    break;
            }
        }

        /// <summary>
        /// Sum of all four fields, for example Science 3, Culture 2, Sports 0 and Arts 1 give 6.
        /// </summary>
        public int TotalPoint => Culture + Science + Arts + Sports;
    }

    /// <summary>
    /// Serialized lists are edited in the asset. The private maps stay null until OnLoad runs, so
    /// lookups made before that rely on the null handling in each getter.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Course/CourseConfig")]
    public class CourseConfig : ScriptableObject, IConfig, ILoadableConfig, IBeforeBuildConfig
    {
        public List<SubjectTypeIconConfig> SubjectTypeIconConfigs = new List<SubjectTypeIconConfig>();
        public List<Course> CultureList = new List<Course>();
        public List<Course> ScienceList = new List<Course>();
        public List<Course> ArtsList = new List<Course>();
        public List<Course> SportsList = new List<Course>();
        public List<Course> OtherList = new List<Course>();
        public float noSeatKnowledgeFactor = 0.5f;

        /// <summary>
        /// Built only in OnLoad: subject icon configs keyed by SubjectType, and every course from
        /// all five lists keyed by course Id.
        /// </summary>
        private Dictionary<SubjectType, SubjectTypeIconConfig> subjectTypeIconConfigMap;
        private Dictionary<long, Course> courseMap;

        [CharacterNs.CharacterBehaviourSelecter]
        public long DefaultStudentBehaviour;
        [EventCircleNs.EventCircleSelector]
        public long NoClassRoomEventCircleId;

        public Dictionary<long, Course> CourseMap => courseMap;

        public ScheduleNs.Schedule classSchedule;

        [CourseSelector] public long DefaultClubCourseId;

        public StudentStudyFormulaFactor[] StudyFormulaFactors;

        public CourseWarningDefinition[] warnings;

        /// <summary>
        /// When two icon configs share a Type, the later one in SubjectTypeIconConfigs wins. The
        /// map is filled in a local variable and only then assigned to the field.
        /// </summary>
        void ILoadableConfig.OnLoad()
        {
            Dictionary<SubjectType, SubjectTypeIconConfig> subjectTypeIconConfigMap = new Dictionary<SubjectType, SubjectTypeIconConfig>();
            foreach (var subjectTypeIconConfig in SubjectTypeIconConfigs)
            {
                subjectTypeIconConfigMap[subjectTypeIconConfig.Type] = subjectTypeIconConfig;
            }
            this.subjectTypeIconConfigMap = subjectTypeIconConfigMap;
            courseMap = new Dictionary<long, Course>();
            // Indexer assignment instead of Add, so a repeated course Id overwrites the earlier
            // entry instead of throwing.
            void Set(Course course)
            {
                courseMap[course.Id] = course;
            }
            // Lists are merged in the order Science, Culture, Arts, Sports, Other. A course Id
            // that appears twice ends up pointing at the course from the later list.
            foreach (var course in ScienceList)
            {
                Set(course);
            }
            foreach (var course in CultureList)
            {
                Set(course);
            }
            foreach (var course in ArtsList)
            {
                Set(course);
            }
            foreach (var course in SportsList)
            {
                Set(course);
            }
            foreach (var course in OtherList)
            {
                Set(course);
            }
        }

        /// <summary>
        /// Returns null when OnLoad has not built the map yet or when the subject has no icon
        /// config; otherwise isBig picks BigIcon over SmallIcon.
        /// </summary>
        public Sprite GetSubjectTypeIcon(SubjectType subjectType, bool isBig)
        {
            if (subjectTypeIconConfigMap == null)
            {
                return null;
            }
            if (subjectTypeIconConfigMap.TryGetValue(subjectType, out var subjectTypeIconConfig))
            {
                if (isBig)
                {
                    return subjectTypeIconConfig.BigIcon;
                }
                return subjectTypeIconConfig.SmallIcon;
            }
            return null;
        }


        /// <summary>
        /// Returns the live serialized list, not a copy. OtherList cannot be reached here, and any
        /// category outside the four cases returns null.
        /// </summary>
        public List<Course> GetCourseListFromCatgory(CategoryType categoryType)
        {
            switch (categoryType)
            {
                case CategoryType.science:
                    return ScienceList;
                case CategoryType.culture:
                    return CultureList;
                case CategoryType.sports:
                    return SportsList;
                case CategoryType.arts:
                    return ArtsList;
            }
            return null;
        }

        /// <summary>
        /// Id 0 is reserved as "no course" and never looked up. Any other id needs courseMap, which
        /// exists only after OnLoad has run.
        /// </summary>
        public bool TryGetCourse(long id, out Course course)
        {
            if (id == 0)
            {
                course = null;
                return false;
            }

            return courseMap.TryGetValue(id, out course);
        }

        /// <summary>
        /// Reads the factor at index 1, so StudyFormulaFactors must hold at least two entries.
        /// </summary>
        public float GetCourseDelta()
        {
            return StudyFormulaFactors[1].Factor;
        }
    }

    /// <summary>
    /// Pairs a warning type with its localized message and icon.
    /// </summary>
    [Serializable]
    [I18nText]
    public class CourseWarningDefinition
    {
        public CourseWarningType type;
        public I18nText messageI18n;
        public Sprite icon;
    }
}
