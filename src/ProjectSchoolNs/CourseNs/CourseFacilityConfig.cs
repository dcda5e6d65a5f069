/*
 * Serializable config attached to courses. It states which facility type and furniture a course
 * needs, and how a lesson is shown: either as character behaviours for teacher and student or as
 * an event circle.
 */
using System;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs {
    //课程设施配置与课程所需的behaviour
    [Serializable]
    public class CourseFacilityConfig {
        [HideLabel]
        public FacilityTypeSelectorV2 FacilityType; //设施类型
        public bool NeedFurniture; //需要家具
        public bool UseFurnitureId; //使用家具id
        public long FurnitureId; //家具id
        public FurnitureTypeSelectorV2 FurnitureType; //家具类型
        /// <summary>
        /// Defaults to -1 and is hidden in the inspector, so it can only be set from code.
        /// </summary>
        [HideInInspector]
        public int FacilityLevel = -1; //设施等级
        public bool OverrideDisplay;
        public CourseDisplayConfig CourseDisplayConfig;
    }

    [Serializable]
    public class CourseDisplayConfig {
        public CourseDisplayType DisplayType;
        /// <summary>
        /// These ShowIf attributes only change what the inspector shows. The behaviour Ids appear
        /// for UseBehaviour and the event circle Id for UseEventCircle.
        /// </summary>
        [CharacterBehaviourSelecter]
        [ShowIf("DisplayType", CourseDisplayType.UseBehaviour)]
        public long TeacherSubjectBeaviourId;
        [CharacterBehaviourSelecter]
        [ShowIf("DisplayType", CourseDisplayType.UseBehaviour)]
        public long StudentSubjectBeaviourId;
        [EventCircleSelector]
        [ShowIf("DisplayType", CourseDisplayType.UseEventCircle)]
        public long CourseEventCircleId;
    }
}
