/*
 * Hosts the course-planning screen. The first tab leads to the class schedule and tab 1 to the
 * teaching pipeline. While enabled, the panel listens to the teaching pipeline and shows the title
 * of tab 1 only when the pipeline is unlocked. EditClass and OpenTeachingPipeline open the panel
 * from elsewhere: if it is closed they clear the UI state stack and push a panel, then select the
 * tab and the item.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.OrganizationalNs;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CoursePlanerPanel : UIPanelBase
    {
        [SerializeField]
        TabControl tabControl;

        [SerializeField]
        ClassScheduleUI classScheduleUI;
        [SerializeField]
        TeachingPipelinePanel pipelinePage;

        public ClassScheduleUI ClassScheduleUI => classScheduleUI;
        public bool IsActiveClassSchedule => classScheduleUI.gameObject.activeInHierarchy;
        public void SelectPage(string pageName)
        {
            tabControl.SelectTab(pageName);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Module<TeachingPipelineModule>.Instance.TeachingPipeline.OnChanged += OnTeachingPipelineChanged;
            // Called once directly so the tab title is correct before any change event arrives.
            OnTeachingPipelineChanged();
        }

        protected override void OnDisable()
        {
            // Mirrors OnEnable so a disabled panel stops reacting to pipeline changes.
            Module<TeachingPipelineModule>.Instance.TeachingPipeline.OnChanged -= OnTeachingPipelineChanged;
            base.OnDisable();
        }

        private void OnTeachingPipelineChanged()
        {
            tabControl.TabTitles[1].gameObject.SetActive(Module<TeachingPipelineModule>.Instance.TeachingPipeline.IsUnlock);
        }

        public void EditClass(Class curClass)
        {
            // Turned off before the first tab is selected and the class is forced.
            classScheduleUI.EnableSelectTab = false;
            if (!isOpen)
            {
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.CoursePanel);
            }
            tabControl.SelectFirstTab();
            classScheduleUI.ForceSelectClass(curClass);
        }

        public void OpenTeachingPipeline(TeachingPipeline teachingPipeline)
        {
            if (!isOpen)
            {
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(this);
            }
            // The tab is selected by index here, matching the index used for the title in
            // OnTeachingPipelineChanged.
            tabControl.SelectTab(1);
            pipelinePage.Select(teachingPipeline);
        }
    }
}
