/*
 * Lists lesson-plan state for a list of classes, using one pooled ClassLessonPlanStateElement per
 * class that has a lesson plan. The element container is created on first use from the serialized
 * prefab and root, and is reused afterwards.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CourseReminderTips : MonoBehaviour
    {
        [SerializeField]
        ClassLessonPlanStateElement classLessonPlanStateElementPrefab;
        [SerializeField]
        Transform classLessonPlanStateElementRoot;

        SimpleElementContainer<ClassLessonPlanStateElement> classLessonPlanStateElements;
        public void SetData(List<Class> classes)
        {
            if(classLessonPlanStateElements == null)
            {
                 classLessonPlanStateElements = new SimpleElementContainer<ClassLessonPlanStateElement>(classLessonPlanStateElementPrefab, classLessonPlanStateElementRoot);
            }
            using (var scope = classLessonPlanStateElements.InitVisibleElementByScope())
            {
                foreach (var c in classes)
                {
                    // An element is taken only after the plan lookup succeeds, so a class without
                    // a plan gets no element and the count can be lower than the class count.
                    if (Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(c, out var teacherClassPlan))
                    {
                        var element = scope.TakeOne();
                        element.SetData(teacherClassPlan);
                    }
                }
            }
        }
       

    }
}
