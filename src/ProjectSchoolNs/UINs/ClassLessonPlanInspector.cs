/*
 * Keeps the course panel in step with an inspector for class organizations. When an organization
 * is set, a class activates the inspector, looks up its lesson plan and passes that plan to every
 * child widget that takes one, while any other non-null organization hides the inspector. Enabling
 * the inspector opens the class editor for the plan's class after a short delay. Disabling it pops
 * the class-schedule state, unless the inspector comes back or another inspector takes over. It
 * also reports the red-point name for a class.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.CourseNs;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class ClassLessonPlanInspector : MonoBehaviour, IDataWidget<ProjectSchoolNs.OrganizationalNs.Organization>, IInspectorWidget<ProjectSchoolNs.OrganizationalNs.Organization>
    {
        public List<IDataWidget<ClassLessonPlan>> modules;
        /// <summary>
        /// Set only through SetData(ClassLessonPlan); the delayed callbacks read it when they fire,
        /// so a plan set right after activation is still seen.
        /// </summary>
        ClassLessonPlan plan;

        private void OnEnable()
        {
            SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(0.01f, true, () =>
            {
                // The component may be destroyed or deactivated during the delay, so each check
                // re-tests state when the callback runs; a panel already open on the class
                // schedule is left alone.
                if (!this) return;
                if (!gameObject.activeInHierarchy) return;
                if (!plan?.CurClass) return;
                if (UI_Main.Instance.CoursePanel.isOpen && UI_Main.Instance.CoursePanel.IsActiveClassSchedule) return;
                UI_Main.Instance.CoursePanel.EditClass(plan.CurClass);
                return;
            });
        }

        private void OnDisable()
        {
            if (!UI_Main.Instance) return;
            if (!UI_Main.Instance.CoursePanel) return;
            if (!UI_Main.Instance.CoursePanel.isOpen) return;
            // Captured now because the callback may run after this object is destroyed; a
            // destroyed inspector whose parent survives, while another inspector exists, leaves
            // the schedule state in place.
            var parent = transform.parent;
            SingletonMonoBehaviour<TaskRunner>.Instance?.RunDelayTask(0.01f, true, () =>
            {
                if (this && gameObject.activeInHierarchy) return;
                if (!this && parent && FindObjectOfType<ClassLessonPlanInspector>()) return;
                if (UI_Main.Instance.CoursePanel.IsActiveClassSchedule)
                {
                    UI_Main.Instance.CoursePanel.PopState();
                }
                return;
            });
        }

        public void SetData(ClassLessonPlan target)
        {
            plan = target;
            // Only a null list triggers discovery, which includes inactive children; a list that
            // is already assigned is used as it is.
            if (modules == null)
            {
                modules = new List<IDataWidget<ClassLessonPlan>>(GetComponentsInChildren<IDataWidget<ClassLessonPlan>>(true));
            }
            foreach (var module in modules)
            {
                module.SetData(target);
            }
        }

        public void SetData(ProjectSchoolNs.OrganizationalNs.Organization data)
        {
            if (data == null) return;
            if (data is ProjectSchoolNs.OrganizationalNs.Class classOrg)
            {
                gameObject.SetActive(true);
                // This local shadows the field; the field is set by the call below.
                var plan = FrameworkNs.Module<LessonModule>.Instance.GetClassLessonPlanFromClass(classOrg);
                SetData(plan);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }
        public void RefreshUI()
        {

        }

        public void GetRedPointFullNames(ProjectSchoolNs.OrganizationalNs.Organization data, ICollection<string> fullNames)
        {
            if (data is ProjectSchoolNs.OrganizationalNs.Class classOrg)
            {
                fullNames.Add($"ClassSchedule.S.{classOrg.Id}");
            }
        }
    }
}
