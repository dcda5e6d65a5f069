/*
 * Mission condition on staffing. It either waits until the recruitable list for students or
 * teachers is empty, or until the student or teacher headcount reaches a set count. Every staff
 * change event recomputes progress, and tracing opens the recruitment panel on the matching tab.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using XNode;
using ProjectSchoolNs;
using FrameworkNs;
using ProjectSchoolNs.UINs;
using FrameworkNs.UINs;
using UnityEngine.SceneManagement;
using ProjectSchoolNs.WorldNs;
using static UnityEngine.GraphicsBuffer;
using ProjectSchoolNs.CharacterNs;
using static UnityEngine.VFX.VFXTypes;
using UnityEngine.UI;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class MissionCondition_recruitStaff : ConditionNode
    {

        /// <summary>
        /// When set, progress is a 0 or 1 flag and OnStart fixes the target at 1.
        /// </summary>
        public bool recruitAll;

        public int count;


        /// <summary>
        /// Flags are tested student first, then teacher, so a value holding both behaves as
        /// student.
        /// </summary>
        public CharacterJobType type;


        protected override string OnGetMissionText()
        {
            if (recruitAll)
            {

                return Framework.I18nMgr.GetText("录取所有学生");
            }
            else if (type.HasFlag(CharacterJobType.student))
            {
                return Framework.I18nMgr.GetFormartText("任务项：学生数量", "学生数量达到{0}人", TargetValue);


            }
            else if (type.HasFlag(CharacterJobType.teacher))
            {
                return Framework.I18nMgr.GetFormartText("任务项：教师数量", "教师数量达到{0}人", TargetValue);
            }
            else if (type.HasFlag(CharacterJobType.otherStaff))
            {
                return Framework.I18nMgr.GetFormartText("任务项：职员数量", "职员数量达到{0}人", TargetValue);
            }
            else
            {
                return "error";
            }


        }


        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            // A type with neither the student nor the teacher flag leaves CurrentValue unchanged
            // here.
            if (type.HasFlag(CharacterJobType.student))
            {
                if (recruitAll)
                {
                    // Becomes 1 only once nobody is left to recruit; any remaining candidate keeps
                    // it at 0.
                    CurrentValue = Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList.Count > 0 ? 0 : 1;

                }
                else
                {
                    // Uses the current headcount, not hires since the start: with count 10 and 7
                    // students already enrolled, progress starts at 7.
                    CurrentValue = Module<CharacterModule>.Instance.StudentSubModule.studentList.Count;
                }
            }
            else if (type.HasFlag(CharacterJobType.teacher))
            {

                if (recruitAll)
                {
                    CurrentValue = Module<CharacterModule>.Instance.teacherRecruitSubModule.RecruitableStaffList.Count > 0 ? 0 : 1;
                }
                else
                {
                    CurrentValue = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count;
                }
            }
        }

        protected override void OnTrace()
        {
            if (type.HasFlag(CharacterJobType.student))
            {
                CommonUIToolKit.AddPromptBox("招募按钮");
                // All UI states are popped before the recruitment panel is pushed, so it opens
                // alone; tab 0 serves students and tab 1 teachers.
                UI_Main.Instance.PopAllStates();
                
                var rec = UIPanelsCollecter.GetPanel("招募录取面板");
                UI_Main.Instance.PushState(rec);
                rec.GetComponent<TabControl>().SelectTab(0);
            }
            else if (type.HasFlag(CharacterJobType.teacher))
            {
                CommonUIToolKit.AddPromptBox("招募按钮");
                UI_Main.Instance.PopAllStates();

                var rec = UIPanelsCollecter.GetPanel("招募录取面板");
                UI_Main.Instance.PushState(rec);
                rec.GetComponent<TabControl>().SelectTab(1);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The target is set before the initial CheckCondition so that the first comparison
            // uses it.
            TargetValue = recruitAll ? 1 : count;
            Module<CharacterModule>.Instance.commonRecruitSubModule.OnStaffChange += CheckCondition;

            CheckCondition();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<CharacterModule>.Instance.commonRecruitSubModule.OnStaffChange -= CheckCondition;
        }
    }
}
