/*
 * Reports whether the current character's lesson has started or ended, working only through the
 * runtime GetCourseDataBehaviour. Each query first resolves the lesson with GetCurLesson, then
 * answers CourseIsStart or CourseIsFinish from it. With no lesson the character counts as not
 * started and as finished.
 */
using BehaviourNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    using FrameworkNs;
    using ProjectSchoolNs.CharacterNs;
    using ProjectSchoolNs.CharacterNs.BehaviourNs;
    using ProjectSchoolNs.CourseNs;
    using ProjectSchoolNs.OrganizationalNs;

    /// <summary>
    /// Get当前课程的相关数据
    /// </summary>
    public class GetCourseData : AbstractCharacterBehaviourNode
    {
        

        //The port shows whether the lesson officially opens.
        public bool CourseIsStart;
        //The port shows whether the lesson is officially over.
        public bool CourseIsFinish;

        protected override  ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GetCourseDataBehaviour();
        }

        public class GetCourseDataBehaviour : GeneraicCharacterBehaviourNodeBehaviour<GetCourseData>
        {
            /// <summary>
            /// Lookup order: first a Lesson stored in memory under CurrentLesson. Next, for a
            /// student, the lesson of their class while that class is in the NormalLesson state.
            /// Last, for a teacher, their entry in TeacherLessonDict. Null when LessonModule is
            /// missing or nothing matches.
            /// </summary>
            Lesson GetCurLesson()
            {
                if (Module<LessonModule>.Instance == null)
                {
                    return null;
                }

                if (TryGetMemoryValue("CurrentLesson", out Lesson result))
                {
                    return result;
                }
                //如果是学生的话，进入课程状态的时候才传值。也可以用memory的值结合课程状态的判断；如果是老师的话，直接进入课程下一个状态的时候才给值
                if (CharacterEntity.CharacterInfo.Job.JobType == CharacterJobType.student)
                {
                    // A student job type is cast straight to Student; a student without a class
                    // gets no lesson from this branch.
                    Class cla = ((Student)CharacterEntity.CharacterInfo.Job).OwnerClass;
                    if (cla != null && Module<LessonModule>.Instance.TryGetLessonStataContextByClass(cla, out LessonStateContext stateContext) && stateContext.State == LessonState.NormalLesson)
                    {
                        result = stateContext.Lesson;
                        return result;
                    }
                }
                if (CharacterEntity.CharacterInfo.Job.JobType == CharacterJobType.teacher)
                {
                    if (Module<LessonModule>.Instance.TeacherLessonDict.TryGetValue(this.CharacterEntity, out result))
                    {
                        return result;
                    }
                }
                
                return null;
            }

            protected override object OnGetValue(NodePort nodePort)
            {
                Lesson curLesson = GetCurLesson();
                switch (nodePort.fieldName)
                {
                    case nameof(Node.CourseIsStart):
                        // No lesson reads as not started here but as finished in the case below.
                        if (curLesson == null)
                        {
                            return false;
                        }
                        return curLesson.isInCourse;
                    
                    case nameof(Node.CourseIsFinish):
                        if (curLesson == null)
                        {
                            return true;
                        }                        
                        
                        return curLesson.isEnd;
                    
                }
                // Ports other than the two flags get null.
                return null;
            }
        }
    }
}
