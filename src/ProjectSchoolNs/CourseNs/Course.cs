/*
 * A data asset describing one course: name, comment, icons and colour, category and type, teacher
 * and place requirements, facility configs, knowledge capacity, difficulty, costs, milestones and
 * start/end events. Runtime code reads it mostly through small helpers. CourseColor picks a
 * palette colour by type, GetKnowledgeCapacity scales the stored capacity by the loop-week
 * setting, and OnAcknowledge adds the course's difficulty to a value modifier until progress
 * passes 1.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs {

    [Serializable]
    [CreateAssetMenu(menuName = "DataTable/Course/Course")]
    public class Course : ScriptableObject {
        /// <summary>
        /// The four main categories in a fixed order. CategoryType.other is not included.
        /// </summary>
        public static CategoryType[] CategoryTypeList =
            {CategoryType.culture, CategoryType.science, CategoryType.arts, CategoryType.sports};

        public I18nText CourseNameI18n;
        public Color courseColor; //课程颜色,用来区分课程
        [UniqueId] public long Id;
        public Sprite icon;


        public Sprite iconBig;

        [Multiline(5)]
        public I18nText CommentI18n;

        public bool Consumables;
        public CourseType courseType; //课程类型
        public CategoryType categoryType; //课程类别
        public SubjectType SubjectType; //课程优化类型
        public CourseTeacherType courseTeacherType; //课程教师种类
        public ConditionSelecterV2 OfferCondition;
        public CoursePlaceType placeType; //课程地点
        [CertificateSelector] public long[] Certificate;
        public CourseFacilityConfig[] FacilityConfigs;
        /// <summary>
        /// Base value. GetKnowledgeCapacity multiplies it by LoopWeek before use.
        /// </summary>
        public int KnowledgeCapacity; //知识库总量
        [Obsolete] public int OldKnowledgeCapacity; //old知识库总量
        /// <summary>
        /// When set, ClassCourseState treats the remaining knowledge of upcoming courses as
        /// unlimited.
        /// </summary>
        public bool IsInifiniteKnowledge; //知识库总量是否是无限的

        public float Difficulty; //课时难度

        public CategoryType[] benefitOtherCourse; //增益其他课程的difficult

        [FoldoutGroup("1")] public bool CostCurrency; //是否消耗货币
        [ShowIf("CostCurrency")] [FoldoutGroup("1")]
        public CurrencyPacket CurrencyPacket; //课时费

        [FoldoutGroup("1"), ListDrawerSettings(ShowFoldout = false)]
        public MilestoneConfig[] finishMilestones; //课程结束时点执行的里程碑

        [ItemSelector] public long[] UseItemIds; //使用的道具列表
        [FacilityServiceSelector] public long serviceID;
        public int serviceCost;

        public CourseDisplayConfig CourseDisplayConfig;
        public List<SubjectProgressModify> SubjectProgressModifies;

        //课程开始事件
        [ListDrawerSettings(ShowIndexLabels = true)] [SerializeReference]
        public CourseEvent[] StartCourseEvents;

        //课程结束事件
        [ListDrawerSettings(ShowIndexLabels = true)] [SerializeReference]
        public CourseEvent[] EndCourseEvents;

        public bool OverlayCourse; //重叠的课程

        public bool HideInCourseList;

        /// <summary>
        /// Not saved with the asset, so it must be assigned at runtime.
        /// </summary>
        [NonSerialized]
        public I_GameContentSources sources;

        [PostI18nText]
        public string GetCourseName() {
            return CourseNameI18n.GetText();
        }

        /// <summary>
        /// Base courses take the palette colour of their category. Matin, Comprehensive and
        /// Activities courses take their type's palette colour. Every other type uses the
        /// courseColor set on the asset.
        /// </summary>
        public Color CourseColor {
            get {
                if (courseType == CourseType.BaseCourse) {
                    return ColorPlatteUtil.GetColorByCatgory(categoryType);
                }

                if (courseType == CourseType.Matin) {
                    return ColorPlatteUtil.GetColorByCourse(CourseType.Matin);
                }

                if (courseType == CourseType.Comprehensive) {
                    return ColorPlatteUtil.GetColorByCourse(CourseType.Comprehensive);
                }

                if (courseType == CourseType.Activities) {
                    return ColorPlatteUtil.GetColorByCourse(CourseType.Activities);
                }

                return courseColor;
            }
        }

        [PostI18nText]
        public string GetComment() {
            return CommentI18n.GetText();
        }

        /// <summary>
        /// One progress point of a course, with the attribute gains and category scores tied to it.
        /// </summary>
        [Serializable]
        public struct MilestoneConfig {
            public float Progress; //进度条配置
            public float perceptivity; // 洞察力 (1)
            public float intelligence; // 智力 (2)
            public float memory; // 记忆力 (3)
            public float corporeity; // 体质 (4)
            public int CultureScore; //文化分
            public int ScienceScore; //理科分
            public int ArtsScore; //文科分
            public int SportsScore; //体育分
        }

        public bool isMatin => courseType == CourseType.Matin;

        public int GetKnowledgeCapacity() {
            // Example: KnowledgeCapacity 50 with LoopWeek 2 gives 100.
            return KnowledgeCapacity * Module<GameLoopSpeedModule>.Instance.LoopWeek;
        }

        public bool needTeacher {
            get {
                // Only noNeedTeacher means no teacher. Every other teacher type, including ones
                // added later, requires one.
                switch (courseTeacherType) {
                    case CourseTeacherType.noNeedTeacher:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Above progress 1 the modifier is marked invalid instead of gaining difficulty. At
        /// exactly 1, difficulty is still added. The history note is added only when AddDifficulty
        /// returns a non-null result.
        /// </summary>
        public void OnAcknowledge(ValueModifier input, float progress) {
            if (progress > 1.0f) {
                input.isValid = false;
            }
            else {
                input.AddDifficulty(Difficulty)?.AddHistory(FrameworkNs.Framework.I18nMgr.GetText("课程学习难度"));
            }
        }
    }
}
