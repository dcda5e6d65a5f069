/*
 * Collects the classes whose lesson plan lacks a teacher or a facility, shows how many there are,
 * and lists their names in the tooltip. Check rebuilds that list from LessonModule whenever any
 * class lesson plan state changes. GetTipsData and OnClick read the cached list, so they reflect
 * the last Check. A click opens the course panel editor for one flagged class, moving to the next
 * class on each click.
 */
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.UINs.ReminderNs;
using FrameworkNs.UtilitiesNs;

public class ClassLessonPlanErrorReminder : ReminderUIBase {

    int selectIndex;

    /// <summary>
    /// Cached result of the last Check; it is cleared and refilled on every call.
    /// </summary>
    List<Class> noCourseClassList = new();

    public TextMeshProUGUI Counter;
    public new void Start() { 
        ReminderTween.onBackArrived += PutInDarkRoom;

        Module<LessonModule>.Instance.OnAnyClassLessonPlanStateChanged += Check;
        ShowReminder = false;
        Check();
    }

    void OnDestroy() {
        // OnDestroy can run after LessonModule is gone, and reading the event on a null instance
        // would throw.
        if(Module<LessonModule>.Instance == null) {
            return;
        }
        Module<LessonModule>.Instance.OnAnyClassLessonPlanStateChanged -= Check;
    }

    public override void Check() {
        noCourseClassList.Clear();

        foreach(var c in Module<LessonModule>.Instance.ClassLessonPlanStateErrors) {
            if(Module<LessonModule>.Instance.TryGetClassLessonPlanFromClass(c, out var classLessonPlan)) {
                // Only a missing teacher or facility counts; classes with other error states, or
                // with no lesson plan found, are left out.
                if(classLessonPlan.ClassLessonPlanState.UnsetTeacher || classLessonPlan.ClassLessonPlanState.UnsetFacility) {
                    noCourseClassList.Add(c);
                }
            }
        }
        ShowReminder = noCourseClassList.Count > 0;
        // The counter is written even when the reminder is hidden, so it reads "0" then.
        Counter.text = noCourseClassList.Count.ToString();
    }

    public override void DestoryTipsData(GameObject destoryObject) {
        Helpers.DestroySelf(destoryObject);
    }

    public override GameObject GetTipsData() {
        using(StringUtility.Scope scope = StringUtility.NewStringBuilderScope()) {
            scope.Sb.AppendLine(Framework.I18nMgr.GetText("班级课程表状态异常:"));

            foreach(var c in noCourseClassList) {
                // Each class name goes on its own tab-indented line under the header.
                scope.Sb.Append('\t');
                scope.Sb.AppendLine(c.GetName());
            }
            return TipsUtility.GetTextTips(scope.Sb.ToString());
        }
    }

    public override void OnClick() {
        if(noCourseClassList.Count <= 0) {
            return;
        }

        try {
            // Same round-robin as the bully reminder: with 2 classes and an index of 5, it clamps
            // to 1, edits the second class, then wraps to 0.
            selectIndex = Mathf.Clamp(selectIndex, 0, noCourseClassList.Count - 1);
            UI_Main.Instance.CoursePanel.EditClass(noCourseClassList[selectIndex]);
            selectIndex++;
            if(selectIndex >= noCourseClassList.Count) {
                selectIndex = 0;
            }
        } catch(Exception e) {
            Debug.LogException(e);
        }
    }
}
