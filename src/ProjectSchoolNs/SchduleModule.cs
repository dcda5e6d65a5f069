/*
 * Adds a schedule bar to the inspector of a class organization. The provider builds a SchduleBar
 * for the inspected Class, and the bar fills its CourseElementBlock cells from the class lesson
 * plan for the current day. While enabled it listens for schedule changes and for lessons starting
 * and ending, and folds these into one refresh two frames later. Its edit button opens the course
 * panel for the class.
 */
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.OrganizationalNs;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.CourseNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.TimeNs;

namespace ProjectSchoolNs
{
	[OdinSerializeFlag]
    public class SchduleModule : OrganizationWidget
    {
        public override void GetInspectorWidgetProviders(System.Collections.Generic.List<ProjectSchoolNs.UINs.IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(
                () =>
                {
                    SchduleBar schduleBar = ObjectTable.GetUIDataInstance("SchduleBar", UILayer.MiddleUI).GetComponent<SchduleBar>();
                    // The inspected organization is cast to Class, so it must be one.
                    schduleBar.SetData((Class)organization);
                    return schduleBar.gameObject;
                }, 0));
        }
    }
    
    public class SchduleBar : MonoBehaviour
    {
        public Button Edit;
        public CourseElementBlock[] blocks;

        [System.NonSerialized] public Class curClass;
        /// <summary>
        /// Nonzero while a delayed refresh is pending; Refresh resets it to 0 so that a later event
        /// can schedule a new one.
        /// </summary>
        private int taskId;

        private void Awake()
        {
            Edit.onClick.RemoveAllListeners();
            Edit.onClick.AddListener(OnClickEdit);
        }

        private void OnClickEdit()
        {
            EditSubject(curClass);
        }


        private void OnEnable()
        {
            Module<LessonModule>.Instance.OnLessonSchedulesChanged += DelayRefresh;
            Module<LessonModule>.Instance.OnEndLesson += OnLessonStateChanged;
            Module<LessonModule>.Instance.OnStartLesson += OnLessonStateChanged;
        }

        private void OnDisable()
        {
            Module<LessonModule>.Instance.OnLessonSchedulesChanged -= DelayRefresh;
            Module<LessonModule>.Instance.OnEndLesson -= OnLessonStateChanged;
            Module<LessonModule>.Instance.OnStartLesson -= OnLessonStateChanged;
        }

        private void OnLessonStateChanged(Lesson lesson)
        {
            DelayRefresh();
        }

        private void DelayRefresh()
        {
            // Several events within the two-frame delay produce only one scheduled Refresh.
            if (taskId == 0)
            {
                taskId = Singleton<TimerManager>.Instance.AddDelayFrameCall(2, Refresh, TimerScope.Page);
            }
        }

        public void SetData(Class curClass)
        {
            this.curClass = curClass;
            Refresh();
        }

        private void Refresh()
        {
            taskId = 0;
            if (curClass == null) return;
            if (Module<LessonModule>.Instance == null) return;
            // Without a lesson plan for the class, the cells keep their previous contents.
            if (!Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(curClass, out ClassLessonPlan plan)) return;

            var lessons = plan.GetLessonSlotsByDay(Module<TimeModule>.Instance.Day);
            // Slot i goes to cell i, so blocks needs at least as many entries as the day has
            // slots; null cells are skipped.
            for (var index = 0; index < lessons.Length; index++)
            {
                var slot = lessons[index];
                if (blocks[index])
                {
                    blocks[index].SetData(curClass, slot);
                }
            }
        }

        private void EditSubject(Class curClass)
        {
            UI_Main.Instance.CoursePanel.EditClass(curClass);
        }
    }
}
