/*
 * Puts a character back into the lesson it belongs to. The target comes from the TargetCharactrer
 * input and defaults to the running character. A student whose class is in a normal lesson gets a
 * slot index from the lesson's student list. Depending on the lesson's display type, the student
 * then either gets lesson behaviour or joins the event circle as an actor. A teacher found in
 * TeacherLessonDict is handled the same way with the lesson's teacher. Other jobs, or characters
 * with no matching lesson, end without changes.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CourseNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class RepairCoursesNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public Empty outNode;

        public bool TargetCharactrer;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new RepairCoursesNodeBehaviour();
        }

        public class RepairCoursesNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<RepairCoursesNode>
        {
            protected override void OnStart()
            {
                // Falls back to the running character when nothing is connected.
                var c = GetInputValue<CharacterEntity>(nameof(Node.TargetCharactrer),CharacterEntity);

                switch (c.CharacterInfo.Job)
                {
                    case Student student:
                    {
                        if (LessonModule.Instance.TryGetLessonStataContextByClass(student.OwnerClass, out var lsc))
                        {
                            // Only a normal lesson is rejoined; any other lesson state ends the
                            // node without changes.
                            if (lsc.State == LessonState.NormalLesson)
                            {
                                var lesson = lsc.Lesson;

                                // Index stays 0 when the character is not in lesson.Student, so it
                                // takes the first slot; with duplicates the last match wins. For
                                // students A, B, C and target B, index becomes 1.
                                int index = 0;
                                int i = 0;
                                foreach (var studentaa in lesson.Student)
                                {
                                    if (studentaa == c)
                                    {
                                        index = i;
                                    }

                                    i++;
                                }

                                var type = lesson.CourseDisplayConfig.DisplayType;
                                switch (type)
                                {
                                    case CourseDisplayType.UseBehaviour:
                                    {
                                        lesson.AddStudentBehaviour(c, index);
                                        // After lesson behaviour is added, the entry at index 0 is
                                        // broken only when the group holds more than one entry; a
                                        // single entry is left running.
                                        if (c.characterBehaviourGroup.Count > 1)
                                        {
                                            c.characterBehaviourGroup[0].Break();
                                        }

                                        break;
                                    }
                                    case CourseDisplayType.UseEventCircle:
                                    {
                                        // Without an event circle instance the student is not
                                        // added anywhere.
                                        if (lesson.CourseEventCircleInstance !=null)
                                        {
                                            // The role string "scource" is passed exactly as
                                            // written, together with the slot index.
                                            lesson.CourseEventCircleInstance.AddActor("scource",c,index);
                                        }

                                        break;
                                    }
                                    default:
                                    {
                                        break;
                                    }
                                }
                                
                            }
                        }
                        break;
                    }
                    case Teacher _:
                    {
                        if (LessonModule.Instance.TeacherLessonDict.TryGetValue(c, out var lesson))
                        {
                            var type = lesson.CourseDisplayConfig.DisplayType;
                            switch (type)
                            {
                                case CourseDisplayType.UseBehaviour:
                                {
                                    // Teachers need no slot index; AddTeacherBehaviour takes no
                                    // arguments.
                                    lesson.AddTeacherBehaviour();
                                    break;
                                }
                                case CourseDisplayType.UseEventCircle:
                                {
                                    if (lesson.CourseEventCircleInstance != null)
                                    {
                                        // Adds lesson.Teacher under "teacher" with index -1
                                        // instead of a slot from a list.
                                        lesson.CourseEventCircleInstance.AddActor("teacher",lesson.Teacher,-1);
                                    }
                                    break;
                                }
                                default:
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    }
                    
                }
                
                End();
            }

            protected override void OnUpdate()
            {
                // An update repeats the whole rejoin and ends again.
                OnStart();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outNode);
            }
        }
    }
}
