/*
 * One row in a list of classes, showing a class's exam results. RefreshUI fills in the icon, name
 * and grade. For an empty class it swaps the stats for a no-students mark; otherwise it writes the
 * mean score and pass count from the examination result. It sets the state changer to 1 when
 * LessonModule lists the class among its lesson plan errors. The same check turns on tooltips,
 * which GetTipsData builds as a CourseReminderTips for this class, and the button opens the class
 * in the course panel.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.Common;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ClassExamElement : DataUIWidgetBase<Class>
    {

        public Image classIcon;
        public TextMeshProUGUI className;
        public Image gradeIcon;
        public TextMeshProUGUI meanScore;
        public SampleSlider slider;
        public TextMeshProUGUI passCount;
        public GameObjectStateChanger state;
        public Button goToLessonPlaner;

        public GameObject nostudentMark;
        /// <summary>
        /// Tooltips appear only for classes that have lesson plan errors.
        /// </summary>
        protected override bool Tipsable => Module<LessonModule>.Instance.ClassLessonPlanStateErrors.Contains(GenericData);
        protected override void RefreshUI(Class data)
        {
            if (data == null)
            {
                return;
            }
            classIcon.sprite = data.GetIcon(false);
            className.text = data.GetName();
            gradeIcon.sprite = data.gradeIcon;
                
            // With zero members the mark shows, and the parent objects of the grade, mean score
            // and pass count are hidden.
            this.nostudentMark.gameObject.SetActive(data.ClassMember.MemberCount == 0);
            this.gradeIcon.transform.parent.gameObject.SetActive(data.ClassMember.MemberCount != 0);
            this.meanScore.transform.parent.gameObject.SetActive(data.ClassMember.MemberCount != 0);
            this.passCount.transform.parent.gameObject.SetActive(data.ClassMember.MemberCount != 0);
                
            if (data.ClassMember.MemberCount != 0)
            {
                // With no result yet, the row shows "/", an empty slider and "0/0".
                if (data.examinationResult == null)
                {
                    meanScore.text = "/";
                    slider.value = 0;
                    passCount.text =  "0/0";
                }
                else
                {
                    // MajorProgress is treated as a fraction from 0 to 1; 0.756 gives "75/100",
                    // because the int cast truncates, and a slider value of 0.756.
                    meanScore.text = (int)(data.examinationResult.MajorProgress * 100) + "/100";
                    slider.value = data.examinationResult.MajorProgress;
                    passCount.text =  data.examinationResult.PassedCount + "/" + data.examinationResult.TotalCount;
                }   
            }

            state.SetState(Module<LessonModule>.Instance.ClassLessonPlanStateErrors.Contains(data) ? 1 : 0);
            // RefreshUI can run many times on one widget, so old handlers are removed first;
            // without this each refresh would add another EditClass call. The lambda captures this
            // call's data.
            goToLessonPlaner.onClick.RemoveAllListeners();
            goToLessonPlaner.onClick.AddListener(() =>
            {
                UI_Main.Instance.CoursePanel.EditClass(data);
            });
        }

        protected override GameObject GetTipsData()
        {
            // Gets a CourseReminderTips on the middle UI layer that lists only this row's class.
            CourseReminderTips courseReminderTips = ObjectTable.GetUIDataInstanceComponment<CourseReminderTips>("CourseReminderTips",UILayer.MiddleUI);
            courseReminderTips.SetData(new List<Class>(){GenericData});
            return courseReminderTips.gameObject;
        }
    }
}
