/*
 * Lets the player pick a group of students through two rows of tabs: a grade row and, for the
 * chosen grade, a row of class filters. Opening a grade tab calls RefreshStudentList, which builds
 * the filter tabs from pooled titles. Opening any filter tab passes its CharacterGroup to
 * OnSelectgroup through SelectGroup. tabTitleDict records which tab shows which class, so a rename
 * received while the panel is enabled updates that tab's label.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.UI;

public class ClassPanel : MonoBehaviour
{
    [SerializeField] private TabControl gradeTitleTabControl;
    [SerializeField] private TabTitle[] gradeTabTitles;

    [SerializeField] private TabControl filterClassTabControl;
    [SerializeField] private CTabTitle filterClassTabTitlePrefab;
    [SerializeField] private Sprite noClassStudentIcon;
    [SerializeField] private Sprite allClassStudentIcon;
    private SimpleElementContainer<CTabTitle> filterClassTabTitles;

    public Action<CharacterGroup> OnSelectgroup;

    Dictionary<Class,CTabTitle> tabTitleDict = new Dictionary<Class, CTabTitle>();

    private void Awake()
    {
        for (var i = 0; i < gradeTabTitles.Length; i++)
        {
            // Tab 0 stands for all grades (-1) and tab i for grade i; the per-iteration copy gives
            // each listener its own grade number.
            var gradeNumber = i == 0 ? -1 : i;
            gradeTabTitles[i].Events.OnOpened.AddListener(() => { RefreshStudentList(gradeNumber); });
        }
    }

    

    private void OnEnable()
    {
        Module<OrganizationModule>.Instance.OnOrganizationNameChanged+=OnOrganizationNameChanged;
    }

    private void OnOrganizationNameChanged(OrganizationBase obj)
    {
        // Ignores renames of other organizations and of classes not shown in the current grade's
        // filter row.
        if (obj is not Class cla) return;
        if (!tabTitleDict.TryGetValue(cla,out CTabTitle tabTitle)) return;
        if (tabTitle == null) return;
        tabTitle.SetData(cla.GetName(),cla.GetIcon(false));
    }

    private void OnDisable()
    {
        Module<OrganizationModule>.Instance.OnOrganizationNameChanged -= OnOrganizationNameChanged;
    }


    private void RefreshGradeTitle()
    {
        gradeTitleTabControl.TabTitles.Clear();
        List<TabTitle> validTabTitles = new List<TabTitle>();

        for (var i = 0; i < gradeTabTitles.Length; i++)
        {
            // The all-grades tab and the grade 1 tab are always shown; higher grades appear only
            // when they have students, so grade 3 with no students is hidden and left out of the
            // tab control.
            if (Module<CharacterModule>.Instance.StudentSubModule.GetStudentCount(i == 0 ? -1 : i) > 0 || i <= 1)
            {
                validTabTitles.Add(gradeTabTitles[i]);
                gradeTabTitles[i].gameObject.SetActive(true);
            }
            else
            {
                gradeTabTitles[i].gameObject.SetActive(false);
            }
        }

        gradeTitleTabControl.AddTabTitles(validTabTitles);
    }

    private void RefreshStudentList(int gradeNumber)
    {
        CharacterGroup AllStudents;
        CharacterGroup noClassStudents;
        
        // Cleared first because the mapping is rebuilt for the new grade; it stays empty in the
        // all-grades view.
        tabTitleDict.Clear();
        
        // The all-grades view has no class filter row and selects the whole student list directly.
        if (gradeNumber == -1)
        {
            filterClassTabControl.gameObject.SetActive(false);

            AllStudents = new CharacterGroup(DataManager.I18nMgr.GetText("全部学生"), allClassStudentIcon, null,
                Module<CharacterModule>.Instance.StudentSubModule.studentList);
            SelectGroup(AllStudents);

            return;
        }

        filterClassTabControl.gameObject.SetActive(true);
        filterClassTabControl.TabTitles.Clear();

        // Created on first use with CreateFilterClassTabTitle, which clones the prefab under the
        // prefab's own parent.
        filterClassTabTitles ??= new SimpleElementContainer<CTabTitle>(CreateFilterClassTabTitle);
        using var elementScope = filterClassTabTitles.InitVisibleElementByScope();

        List<CTabTitle> tabTitles = new List<CTabTitle>();
        {
            AllStudents = new CharacterGroup(DataManager.I18nMgr.GetText("全部学生"), allClassStudentIcon, null,
                Module<CharacterModule>.Instance.StudentSubModule.GetGridList(gradeNumber));
            CTabTitle clubTabTitle = elementScope.TakeOne();
            // Titles are pooled and reused, so old OnOpened listeners are removed before the new
            // group is bound.
            clubTabTitle.Events.OnOpened.RemoveAllListeners();
            clubTabTitle.Events.OnOpened.AddListener(() => { SelectGroup(AllStudents); });
            clubTabTitle.SetData(DataManager.I18nMgr.GetText("全部学生"), allClassStudentIcon);
            tabTitles.Add(clubTabTitle);
        }

        noClassStudents = new CharacterGroup(DataManager.I18nMgr.GetText("未分配学员"), null, null, null);
        GetGradeNotClassStudents(gradeNumber, noClassStudents);
        // The unassigned tab appears only when this grade has at least one student without a main
        // organization.
        if (noClassStudents.Count > 0)
        {
            CTabTitle tabTitle = elementScope.TakeOne();
            tabTitle.Events.OnOpened.RemoveAllListeners();
            tabTitle.Events.OnOpened.AddListener(() => { SelectGroup(noClassStudents); });
            tabTitle.SetData(noClassStudents.groupName, noClassStudentIcon);
            tabTitles.Add(tabTitle);
        }

        if (Module<OrganizationModule>.Instance.ClassSubModule.TryGetGradeClasses(gradeNumber,
                out var classes))
        {
            foreach (var clasp in classes)
            {
                var c = clasp;
                CharacterGroup classGroup = new CharacterGroup(c.GetName(),c.GetIcon(false),null, c.GetAllStudents());
                CTabTitle tabTitle = elementScope.TakeOne();
                tabTitle.Events.OnOpened.RemoveAllListeners();
                tabTitle.Events.OnOpened.AddListener(() => { SelectGroup(classGroup); });
                tabTitle.SetData(c.GetName(), c.GetIcon(false));
                tabTitleDict[c] = tabTitle;
                tabTitles.Add(tabTitle);
            }
        }

        filterClassTabControl.AddTabTitles(tabTitles);
        filterClassTabControl.UnselectTab();
        // Tabs are ordered all students, then unassigned, then one per class, so selecting the
        // first tab shows the whole grade.
        filterClassTabControl.SelectFirstTab();
    }

    private CTabTitle CreateFilterClassTabTitle()
    {
        return Instantiate(filterClassTabTitlePrefab, filterClassTabTitlePrefab.transform.parent);
    }

    private void GetGradeNotClassStudents(int gradeNumber, CharacterGroup noClassStudents)
    {
        // Characters that are not students fail the pattern and are skipped, as are students in
        // other grades or already in an organization.
        foreach (var character in Module<CharacterModule>.Instance.StudentSubModule.studentList)
        {
            var student = character.CharacterInfo.Job as Student;
            if (student is {MainOrganization: null} && student.Level == gradeNumber)
            {
                noClassStudents.Add(character);
            }
        }
    }

    public void RefreshData()
    {
        RefreshGradeTitle();
        gradeTitleTabControl.UnselectTab();
        gradeTitleTabControl.SelectFirstTab();
    }

    public void SelectGroup(CharacterGroup group, bool invokeAction = true)
    {
        OnSelectgroup?.Invoke(group);
    }

    public void SelectFirst()
    {
        gradeTitleTabControl.SelectFirstTab();
    }
}
