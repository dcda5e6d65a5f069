/*
 * Panel for setting up a special tuition process: the player picks a teacher, students and a
 * category. SetData copies the widget's teacher and students into local fields, binds the slots
 * and selector to callbacks that edit those fields, and subscribes to day start/end and widget
 * state events. Each edit calls CheckOpen, which enables the start button only outside rest time,
 * with a teacher set and at least one student. StartProcess writes the local choices back to the
 * widget before the base starts it, and ClosePanel removes the subscriptions.
 */
using Zennerix.OrganizationSystem;
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityEngine.UI;


public class UI_SpecialTuitionWidgetDetialPanel : UI_ProcessWidgetDetialPanel
{
    public UI_CharacterSlot_Single teacherSlot;
    public UI_CharacterSlot_Mutiply StudentsSlot;
    public UI_CatgorySelecter catgorySelecter;
    public CategoryType categoryType;
    public CharacterEntity teacher;
    public List<CharacterEntity> students;
    SpecialTuitionWidget currentSpecialTuitionWidget;

    public GameObject unInteractiveMask;
    public CanvasGroup unInteractiveGroup;
    public override void SetData(ProcesserWidget currentWidget)
    {
        base.SetData(currentWidget);
        if (currentSpecialTuitionWidget != null)
        {
            currentSpecialTuitionWidget.onStateChanged -= CheckStateChange;
        }
        currentSpecialTuitionWidget = (SpecialTuitionWidget)currentWidget;
        
        teacher = currentSpecialTuitionWidget.teacher;
        if (currentSpecialTuitionWidget.students != null)
        {
            // The list is copied, so adding or removing students in the panel leaves the widget's
            // own list untouched until StartProcess writes it back.
            students = new List<CharacterEntity>(currentSpecialTuitionWidget.students);
        }
        else
        {
            students = new List<CharacterEntity>();
        }

        teacherSlot.SetData(teacher, SetTeacher);
        StudentsSlot.SetData(GetStudent, OnAddStudent, OnRemoveStudent, currentSpecialTuitionWidget.maxStudentCount,
            true);
        catgorySelecter.SetData(currentSpecialTuitionWidget.categoryType, OnSelectCatgoryChanged);

        // Removing before adding keeps a single subscription when SetData is called again while
        // the panel stays open.
        Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStateChanged;
        Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayStateChanged;
        Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStateChanged;
        Module<TimeModule>.Instance.OnGameDayEnd += OnGameDayStateChanged;
        
        // This handler is removed from the previously shown widget before being added, and again
        // in ClosePanel.
        currentSpecialTuitionWidget.onStateChanged += CheckStateChange;

        
        CheckOpen();
        // Applies the current state immediately, so the mask and slots match the widget without
        // waiting for its next state change.
        CheckStateChange(currentSpecialTuitionWidget.state);
    }

    void OnGameDayStateChanged(int day)
    {
        // Catching here logs the exception instead of letting it propagate into the TimeModule's
        // event invocation.
        try
        {
        CheckOpen();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public override void ClosePanel()
    {
        base.ClosePanel();
        
        Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStateChanged;
        Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayStateChanged;
        currentSpecialTuitionWidget.onStateChanged -= CheckStateChange;
    }

    void CheckStateChange(ProcesserWidget.State state)
    {
        // Idle leaves the controls usable; process, pause and finish show the mask and stop the
        // canvas group from receiving raycasts, so the selections cannot be changed while running
        // or finished.
        switch (state)
        {
            case ProcesserWidget.State.reseting:
                teacher = null;
                // A new list is assigned here, and the students slot still sees it because it
                // reads students through the GetStudent callback.
                students = new List<CharacterEntity>();
                break;
            case ProcesserWidget.State.idle:
                unInteractiveMask.SetActive(false);
                unInteractiveGroup.blocksRaycasts = true;
                break;
            case ProcesserWidget.State.process:
                unInteractiveMask.SetActive(true);
                unInteractiveGroup.blocksRaycasts = false;
                break;
            case ProcesserWidget.State.pause:
                unInteractiveMask.SetActive(true);
                unInteractiveGroup.blocksRaycasts = false;
                break;
            case ProcesserWidget.State.finish:
                unInteractiveMask.SetActive(true);
                unInteractiveGroup.blocksRaycasts = false;
                break;
        }

        teacherSlot.Refresh();
        StudentsSlot.Refresh();
    }

    public void CheckOpen()
    {
        // Any single failing condition disables the button, so it stays enabled only when all
        // three checks pass.
        startProcessBtn.interactable = true;
        if (Module<TimeModule>.Instance.IsRest)
        {
            startProcessBtn.interactable = false;
        }

        if (teacher == null)
        {
            startProcessBtn.interactable = false;
        }

        if (students.Count == 0)
        {
            startProcessBtn.interactable = false;
        }
    }

    void SetTeacher(CharacterEntity characterEntity)
    {
        this.teacher = characterEntity;
        teacherSlot.Refresh();
        CheckOpen();
    }

    void OnSelectCatgoryChanged(CategoryType categoryType)
    {
        this.categoryType = categoryType;
        CheckOpen();
    }

    void OnRemoveStudent(CharacterEntity characterEntity)
    {
        students.Remove(characterEntity);
        CheckOpen();
    }

    void OnAddStudent(CharacterEntity characterEntity)
    {
        // Additions beyond the widget's cap are ignored: with a maximum of 3 and three students
        // chosen, a fourth is not added, though CheckOpen still runs.
        if (students.Count < currentSpecialTuitionWidget.maxStudentCount)
        {
            students.Add(characterEntity);
        }

        CheckOpen();
    }

    List<CharacterEntity> GetStudent()
    {
        return students;
    }

    public override void StartProcess()
    {
        // The widget takes this same list instance, so the panel and widget share it from this
        // point on.
        currentSpecialTuitionWidget.students = students;
        currentSpecialTuitionWidget.teacher = teacher;
        currentSpecialTuitionWidget.categoryType = categoryType;
        base.StartProcess();
    }
}
