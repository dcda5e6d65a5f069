/*
 * Lists a student's knowledge entries, with one CharacterSubjectProgressPanelV2 for each entry,
 * taken from a lazily created pool. The widget subscribes to the student's OnKnowledgeChanged when
 * data arrives and unsubscribes when the data changes, so the list redraws on each change. It
 * hides itself for non-students or when subjectProgressRoot is missing, and shows nullObject when
 * the list is empty.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs;
using FrameworkNs.UINs;
using Zennerix;

public class CharacterSubjectProgressWidgetV2 : DataUIBase<Character>
{
    public Transform subjectProgressRoot;

    public GameObject nullObject;

    SimpleElementContainer<CharacterSubjectProgressPanelV2> characterSubjectProgressPanels;

    CharacterSubjectProgressPanelV2 CreateCharacterSubjectProgressPanel()
    {
        // New panels are created directly under subjectProgressRoot.
        return ObjectTable.GetUIDataInstanceComponment<CharacterSubjectProgressPanelV2>("CharacterSubjectProgressPanelV2",UILayer.MiddleUI,subjectProgressRoot);
    }

    protected override void BeforeChangeData(Character oldData)
    {
        base.BeforeChangeData(oldData);
        if (oldData == null || oldData.Job is not Student target) return;

        target.OnKnowledgeChanged -= RefreshUI;
    }

    protected override void AfterChangeData(Character newData)
    {
        base.AfterChangeData(newData);
        if (newData == null || newData.Job is not Student target) return;

        target.OnKnowledgeChanged += RefreshUI;
    }

    protected override void RefreshUI(Character data)
    {
        // Null data returns without changing visibility, so the widget keeps its previous state.
        if (data == null)
        {
            return;
        }

        if (!subjectProgressRoot)
        {
            gameObject.SetActive(false);
            return;
        }

        if (data.Job is not Student student)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        // The placeholder shows only when the student has no knowledge entries.
        nullObject.SetActive(student.Knowledge.Count == 0);

        if (characterSubjectProgressPanels is null)
        {
            characterSubjectProgressPanels = new(CreateCharacterSubjectProgressPanel);
        }

        // Panels are taken from the scope once per knowledge entry, in the dictionary's
        // enumeration order.
        using var scope = characterSubjectProgressPanels.InitVisibleElementByScope();

        foreach (var (_, progress) in student.Knowledge)
        {
            scope.TakeOne().SetData(progress);
        }



    }
}
