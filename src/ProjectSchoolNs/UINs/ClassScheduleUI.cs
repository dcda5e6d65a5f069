/*
 * Runs a class timetable screen. It builds one tab per non-broken class and lists course cards
 * grouped by base category and by course type. Clicking a card places that course into the
 * selected class's next free matching lesson slot. While enabled, it takes over the map selector
 * and the object inspector, saving their flags on enable and restoring them on disable. It also
 * subscribes to lesson and organization events so card counts, tab names and the clear button stay
 * current. Selecting a tab sets curClass, which every button and card handler reads; curClass is
 * reset to null on each enable and disable, so nothing acts until a tab is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CourseNs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using static FrameworkNs.Framework;
using FrameworkNs.UINs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.UINs;
using Zennerix;

namespace ProjectSchoolNs.UINs
{
    public class ClassScheduleUI : MonoBehaviour
    {
        /// <summary>
        /// The class whose plan the handlers edit; it is null until SelectClass runs from a tab.
        /// </summary>
        Class curClass;
        /// <summary>
        /// These delegates are built once in Awake and handed to every tab, so each list refresh
        /// reuses the same instances instead of creating new ones from the method groups.
        /// </summary>
        Action<Class> selectClassCallback;
        Func<Class, GameObject> tabTitleGetTipsCallback;
        SimpleElementContainer<CTabTitle> classSelectTitleContainer;
        /// <summary>
        /// Maps each listed class to its tab so that a rename updates only that tab; it is cleared
        /// and refilled on every RefreshClassList.
        /// </summary>
        Dictionary<Class, CTabTitle> tabTitleDict = new ();
        /// <summary>
        /// When false, OnEnable does not open the first tab, so a caller can pick one with
        /// ForceSelectClass instead; OnDisable sets it back to true, so the setting lasts for one
        /// opening only.
        /// </summary>
        public bool EnableSelectTab { get; set; } = true;

        [SerializeField] TabControl classSelectControl;
        [SerializeField] CTabTitle classSelectTitlePrefab;

        [SerializeField] CourseCardUI baseCourseCardUI;
        [SerializeField] CourseCardUI matinCourseCardUI;
        [SerializeField] GameObject matinGo;
        [SerializeField] CourseCardUI comprehensiveCourseCardUI;
        [SerializeField] GameObject comprehensiveGo;
        [SerializeField] ClassLessonPlanUI classLessonPlanUI;
        public ClassLessonPlanUI ClassLessonPlanUI => classLessonPlanUI;

        [SerializeField] GameObject contentPanel;
        [SerializeField] GameObject emptyPanel;
        [SerializeField] Button clearBtn;
        [SerializeField] Button autoPlayBtn;

        private void Awake()
        {
            selectClassCallback = SelectClass;
            tabTitleGetTipsCallback = GetTabTitleTips;

            // All three card lists send clicks to the same handler; the two buttons are optional
            // and are wired only if assigned.
            baseCourseCardUI.OnClickCourseCard += OnClickCourseCard;
            matinCourseCardUI.OnClickCourseCard += OnClickCourseCard;
            comprehensiveCourseCardUI.OnClickCourseCard += OnClickCourseCard;
            if(clearBtn)
                clearBtn.onClick.AddListener(OnClickClear);

            if(autoPlayBtn)
                autoPlayBtn.onClick.AddListener(OnClickAutoPlan);
        }

        void OnClickAutoPlan()
        {
            // Auto planning needs a selected class with at least one member; otherwise only a tip
            // is shown and no dialog opens.
            if (curClass == null || curClass.ClassMember.MemberCount == 0)
            {
                Singleton<UIManager>.Instance.ShowTips(I18nMgr.GetText("没有学生"));
                return;
            }

            string title = I18nMgr.GetText("自动排课");
            string text = I18nMgr.GetText("key自动排课二次确认", "确定给这个班级自动排课吗？");
            var neededConfig = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfigPositive(() =>
                {
                    // These two calls run only when the confirm button is pressed, and curClass is
                    // read at that moment, not when the box was opened.
                    Module<LessonModule>.Instance.AutoClassLessonPlan(curClass);
                    Module<LessonModule>.Instance.SetClassLessonPlanDirty(curClass);
                }),
                CommonButton.NewCancelConfig()
            };
            CommonMessageBox.NewBox(title, text, "removeIcon", neededConfig,
                true, null, "CommonMessageBox", true, true, 999f);
        }
        
        void OnClickClear()
        {
            // Unlike auto planning, clearing only requires a selected class, not any members.
            if (curClass == null)
            {
                Singleton<UIManager>.Instance.ShowTips(I18nMgr.GetText("没有学生"));
                return;
            }

            string title = I18nMgr.GetText("重置课程");
            string text = I18nMgr.GetText("key重置课表", "确定要清空重置此班级的课表吗？这个操作无法撤销。");
            var neededConfig = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfirmConfigNegative(() =>
                {
                    // Resets the plan the module holds for this class, then shows a tip and marks
                    // the plan dirty, all on confirm only.
                    Module<LessonModule>.Instance.GetClassLessonPlanFromClass(curClass).ResetPlan();
                    Singleton<UIManager>.Instance.ShowTips(I18nMgr.GetText("课程已重置"));
                    Module<LessonModule>.Instance.SetClassLessonPlanDirty(curClass);
                }),
                CommonButton.NewCancelConfig()
            };
            CommonMessageBox.NewBox(title, text, "removeIcon", neededConfig,
                true, null, "CommonMessageBox", true, true, 999f);
        }
        
        /// <summary>
        /// True only when a class is selected and its plan is not in the default state; it decides
        /// whether the clear button can be pressed.
        /// </summary>
        bool HasNormalLesson
        {
            get
            {
                if (curClass == null)
                    return false;

                return !Module<LessonModule>.Instance.GetClassLessonPlanFromClass(curClass).IsDefaut();
            }
        }

        private void OnEnable()
        {
            // Clearing curClass first makes the card and button handlers ignore input until a tab
            // is opened; the auto button follows the AutoPlan unlock state each time the screen
            // opens.
            curClass = null;
            autoPlayBtn.interactable = Module<LessonModule>.Instance.AutoPlan.IsUnlock;
            RefreshClassList();
            RefreshCourseList();

            if (EnableSelectTab)
                classSelectControl.SelectFirstTab();
            
            // Locks the inspector and turns off map select, hover and drag for as long as the
            // screen is open; the previous flags go into the fields at the end of the class and
            // are put back in OnDisable.
            ObjectInspectorPanel.Instance.Islock = true;
            oldCanSelect = Module<MapModule>.Instance.MapSelecterSubModule.CanSelect;
            oldCanOver = Module<MapModule>.Instance.MapSelecterSubModule.CanOver;
            oldCanDrag = Module<MapModule>.Instance.MapSelecterSubModule.CanDrag;
            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
            Module<MapModule>.Instance.MapSelecterSubModule.CanOver = false;
            Module<MapModule>.Instance.MapSelecterSubModule.CanDrag = false;

            Module<LessonModule>.Instance.OnCourseCountChanged += RefreshCourseList;
            Module<LessonModule>.Instance.OnAnyClassLessonPreviewChanged += OnAnyClassLessonCountChanged;
            Module<OrganizationModule>.Instance.OnOrganizationNameChanged += OnOrganizationNameChanged;
            // Called once directly so the clear button matches the current plan before any event
            // fires.
            OnAnyClassLessonCountChanged();
        }

        private void OnDisable()
        {
            EnableSelectTab = true;

            // Removes exactly the handlers added in OnEnable; the pairs must match, or the modules
            // would keep calling into the disabled panel.
            Module<LessonModule>.Instance.OnCourseCountChanged -= RefreshCourseList;
            Module<LessonModule>.Instance.OnAnyClassLessonPreviewChanged -= OnAnyClassLessonCountChanged;
            Module<OrganizationModule>.Instance.OnOrganizationNameChanged -= OnOrganizationNameChanged;
            
            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = oldCanSelect;
            Module<MapModule>.Instance.MapSelecterSubModule.CanOver = oldCanOver;
            Module<MapModule>.Instance.MapSelecterSubModule.CanDrag = oldCanDrag;
            ObjectInspectorPanel.Instance.Islock = false;
            // Receives curClass before it is nulled, so the inspector leaves schedule mode for the
            // class it was showing.
            ObjectInspectorPanel.Instance.organizationInspector.ExitClassScheduleMode(curClass);
            curClass = null;
        }

        void OnOrganizationNameChanged(OrganizationBase org)
        {
            // Only renames of classes matter; other organizations, and classes with no live tab,
            // are ignored.
            if (org is not Class @class)
                return;

            if (!tabTitleDict.TryGetValue(@class, out var ctabTitle) || ctabTitle == null)
                return;

            ctabTitle.SetData(@class.GetName(), @class.GetIcon());
        }

        public void ForceSelectClass(Class curClass)
        {
            int idx = 0;
            // This ordering must match the one in RefreshClassList so the index lines up with the
            // tab. If the class is not in the list, idx ends past the last tab. Broken classes are
            // skipped here because they get no tab in RefreshClassList.
            foreach (var @class in Module<OrganizationModule>.Instance.ClassSubModule.ClassList.OrderBy(t=> (ulong)t.gridLevel * 100ul + t.InstanceNumber))
            {
                if (@class.isBroken)
                    continue;
                if (@class == curClass)
                    break;
                idx++;
            }
            classSelectControl.SelectTab(idx);
        }

        void RefreshClassList()
        {
            // Every tab is rebuilt from scratch: the lookup and the control's titles are emptied,
            // then pooled title elements are taken again for the classes in order.
            tabTitleDict.Clear();
            classSelectControl.TabTitles.Clear();

            // The element container is created on the first refresh and kept for later ones.
            classSelectTitleContainer ??= new SimpleElementContainer<CTabTitle>(classSelectTitlePrefab, classSelectControl.TabTitleContainer);
            using (var scope = classSelectTitleContainer.InitVisibleElementByScope())
            {
                using var listScope = CollectionPool.GetCollectionScope<List<CTabTitle>>(out var result);
                // Sort key is gridLevel*100 + InstanceNumber, so level 2 instance 5 (205) comes
                // before level 3 instance 1 (301) while instance numbers stay under 100;
                // ForceSelectClass depends on this same key and skip rule.
                foreach (var @class in Module<OrganizationModule>.Instance.ClassSubModule.ClassList.OrderBy(t=> (ulong)t.gridLevel * 100ul + t.InstanceNumber))
                {
                    if (@class.isBroken)
                        continue;
                    string className = @class.GetName();
                    Sprite icon = @class.GetIcon();
                    var tabTitle = scope.TakeOne();
                    // Reset Control and IsOn because the title comes from a reusable pool and may
                    // still hold state from an earlier refresh.
                    tabTitle.Control = null;
                    tabTitle.IsOn = false;
                    tabTitle.SetData(className, icon);
                    tabTitle.SetTipsCallback(@class, tabTitleGetTipsCallback);
                    tabTitle.SetOpenCallback(@class, selectClassCallback);
                    // Gives each tab a red-point path built from the class id.
                    tabTitle.RedPointDisplay.FullName = $"ClassSchedule.S.{@class.Id}";
                    tabTitleDict[@class] = tabTitle;
                    
                    result.Add(tabTitle);
                }
                classSelectControl.AddTabTitles(result);

                // Both panels switch on the raw class count, which includes broken classes that
                // got no tab.
                contentPanel.gameObject.SetActive(Module<OrganizationModule>.Instance.ClassSubModule.ClassList.Count > 0);
                emptyPanel.gameObject.SetActive(Module<OrganizationModule>.Instance.ClassSubModule.ClassList.Count <= 0);
            }
        }

        GameObject GetTabTitleTips(Class c)
        {
            // Only classes listed in ClassLessonPlanStateErrors get a tooltip; returning null
            // means no tip is shown.
            if (!Module<LessonModule>.Instance.ClassLessonPlanStateErrors.Contains(c))
                return null;

            var tips = ObjectTable.GetUIDataInstanceComponment<CourseReminderTips>(nameof(CourseReminderTips), UILayer.MiddleUI, null);
            tips.SetData(new List<Class>() { c });
            return tips.gameObject;
        }

        void SelectClass(Class selectClass)
        {
            // Refreshes the class plan first, so RefreshData below reads the updated plan.
            Module<LessonModule>.Instance.RefreshClassPlanImmediately(selectClass, true);
            curClass = selectClass;
            classLessonPlanUI.RefreshData(selectClass);

            // The lock is lifted only around these inspector calls and set again right after, so
            // it stays locked for the rest of the screen's life.
            ObjectInspectorPanel.Instance.Islock = false;
            ObjectInspectorPanel.Instance.SetData(selectClass);
            ObjectInspectorPanel.Instance.organizationInspector.EnterClassScheduleMode();
            ObjectInspectorPanel.Instance.Islock = true;

            // Updates the clear button for the newly selected class.
            OnAnyClassLessonCountChanged();
        }

        void RefreshCourseList()
        {
            // One pooled list serves every group and is cleared between them.
            using (var scope = CollectionPool.GetCollectionScope<List<CourseCard>>())
            {
                //basicLesson 
                for (int i = 0; i < ClassLessonPlan.CategoryTypes.Length; i++)
                {
                    // Each base category adds at most one card, and only if it has an unlocked
                    // course.
                    AddBaseCourseCard(ClassLessonPlan.CategoryTypes[i], scope.Collection);
                }
                baseCourseCardUI.RefreshCourseCards(scope.Collection);


                //matin lesson 
                scope.Collection.Clear();
                // Matin cards come from unlocked courses of that type that are not hidden and have
                // a count above zero; matinGo is hidden when none qualify.
                foreach (var (_, course) in Module<LessonModule>.Instance.UnlockCourses)
                {
                    if (course.HideInCourseList)
                        continue;
                    if (course.courseType == CourseType.Matin)
                    {
                        int count = Module<LessonModule>.Instance.GetCourseCount(course.Id);
                        if (count == 0)
                            continue;
                        scope.Collection.Add(new CourseCard(course) { Count = count});
                    }
                }
                matinGo.SetActive(scope.HasItem);
                matinCourseCardUI.RefreshCourseCards(scope.Collection);

                //comprehensive lesson 
                scope.Collection.Clear();
                // Comprehensive cards use the same filter, shown or hidden through
                // comprehensiveGo.
                foreach (var (_, course) in Module<LessonModule>.Instance.UnlockCourses)
                {
                    if (course.HideInCourseList)
                        continue;
                    if (course.courseType == CourseType.Comprehensive)
                    {
                        int count = Module<LessonModule>.Instance.GetCourseCount(course.Id);
                        if (count == 0)
                            continue;
                        scope.Collection.Add(new CourseCard(course) { Count = count});
                    }
                }
                comprehensiveGo.SetActive(scope.HasItem);
                comprehensiveCourseCardUI.RefreshCourseCards(scope.Collection);

                //active lesson 
                scope.Collection.Clear();
                // Activities courses are gathered with the same filter.
                foreach (var (_, course) in Module<LessonModule>.Instance.UnlockCourses)
                {
                    if (course.HideInCourseList)
                        continue;
                    if (course.courseType == CourseType.Activities)
                    {
                        int count = Module<LessonModule>.Instance.GetCourseCount(course.Id);
                        if (count == 0)
                            continue;
                        scope.Collection.Add(new CourseCard(course) { Count = count});
                    }
                }
            }
        }

        /// <summary>
        /// The first unlocked course ends the loop, so a category yields one card or none. Its
        /// Count of -1, not 0, means the zero-count guard in OnClickCourseCard never blocks a
        /// category card.
        /// </summary>
        void AddBaseCourseCard(CategoryType catgory, List<CourseCard> card)
        {

            foreach (Course course in Module<LessonModule>.Instance.GetCourseListFromCatgory(catgory))
            {
                if (Module<LessonModule>.Instance.CheckCourseIsUnlock(course))
                {
                    CourseCard addCard = new CourseCard(catgory);
                    addCard.Count = -1;
                    card.Add(addCard);
                    break;
                }
                else
                {
                    continue;
                }

            }
        }

        void OnClickCourseCard(CourseCard courseCard)
        {
            // A count of zero means no copies of the course are left to place.
            if (courseCard.Count == 0)
                return;

            if (curClass == null)
                return;
            ClassLessonPlan plan = Module<LessonModule>.Instance.GetClassLessonPlanFromClass(curClass);
            ClassLessonSlotMask targetLessonSlot = courseCard.SlotType;
            int targetSlotIndex = -1;

            LessonSlot[] classLessonSlots = plan.LessonSlots;
            // The search starts at the current slot number, one further while a lesson is running,
            // so the slot now in progress is skipped.
            int curLessonSlotNumber = Module<LessonModule>.Instance.CurLessonSlotNumber;
            if (Module<LessonModule>.Instance.InLessonTime)
                curLessonSlotNumber += 1;
            for (int i = 0; i < classLessonSlots.Length; i++)
            {
                // Wraps around the plan: with 10 slots and a start of 8, the order checked is 8,
                // 9, 0, 1, and so on up to 7.
                int finalIndex = (i + curLessonSlotNumber) % classLessonSlots.Length;
                var slot = classLessonSlots[finalIndex];
                // SlotType is a bit mask, so a slot matches if it shares any bit with the card's
                // slot type.
                if ((slot.SlotType & targetLessonSlot) != 0)
                {
                    LessonSlot.Layer targetLayer = null;
                    // Category cards and non-overlay courses go to the basic layer; overlay
                    // courses go to the overlay layer of the same slot.
                    if (courseCard.IsCategory)
                        targetLayer = slot.BasicLayer;
                    else
                    {
                        if (courseCard.Course.OverlayCourse)
                            targetLayer = slot.OverlayLayer;
                        else
                            targetLayer = slot.BasicLayer;
                    }

                    // Only the first unset layer is filled. If none is free, nothing changes and
                    // no block is redrawn.
                    if (!targetLayer.IsSet)
                    {
                        targetSlotIndex = finalIndex;
                        courseCard.ConfigCourse(targetLayer);
                        break;
                    }
                }
            }
            // Only the one changed slot block is redrawn rather than the whole plan.
            if (targetSlotIndex >= 0)
                classLessonPlanUI.RefreshLessonSlotBlock(targetSlotIndex);
        }

        void OnAnyClassLessonCountChanged()
        {
            if (clearBtn)
                clearBtn.interactable = HasNormalLesson;
        }

        /// <summary>
        /// Map selector flags saved in OnEnable and restored in OnDisable.
        /// </summary>
        bool oldCanSelect = false;
        bool oldCanOver = false;
        bool oldCanDrag = false;
    }
}
