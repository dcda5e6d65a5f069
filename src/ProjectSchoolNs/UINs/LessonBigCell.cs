/*
 * A Unity UI cell that shows one course card, which is either a category or a single course, with
 * an icon, a background colour, a count, a tooltip and a red-point badge. RefreshData stores the
 * card and fills in the visuals, then calls RefreshNumber to set the count and whether the button
 * can be clicked. The cell is also a drag source: CreateDragUI clones it under a drag root, and
 * the shared drag handler's begin and end events set isBeingDragged. While that flag is set,
 * Update runs CheckDragging every frame to mark the hovered first-row slot for morning courses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;
using FrameworkNs;
using Zennerix;
using Zennerix.CommonUI;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.RedPointNs;
using TMPro;

// ReSharper disable once CheckNamespace
namespace ProjectSchoolNs.UINs
{
    public class LessonBigCell : MonoBehaviour, I_Tipsable, IEventSystemHandler, IDragableUI, IPutableComponent, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Button clickBtn;
        [SerializeField] private Image Icon;
        [SerializeField] private Image bg;
        [SerializeField] private GameObject courseCountGo;
        [SerializeField] private TextMeshProUGUI courseCount;
        [SerializeField] private TipsBlock tips;
        [SerializeField] private TextMeshProUGUI courseName;
        [SerializeField] private TweenPlayer tween;
        [SerializeField] private RedPointDisplay redPointDisplay;

        /// <summary>
        /// Set only by RefreshData. Most members read it without a null check, so RefreshData must
        /// run before clicks, tips, drags or Update reach them.
        /// </summary>
        private CourseCard courseCard;

        public CourseCard CourseCard => courseCard;

        public Image sourcesMark;

        public event Action<CourseCard> OnClick;

        /// <summary>
        /// True only between a begin-drag event whose first element is this cell and the next
        /// end-drag event of any element.
        /// </summary>
        private bool isBeingDragged;

        /// <summary>
        /// The latest pointer data from OnDragging, whose hovered list CheckDragging scans.
        /// </summary>
        private PointerEventData ped;

        private void Awake()
        {
            clickBtn.onClick.AddListener(OnClickCell);
        }

        private void OnEnable()
        {
            // Resets the hover tween so a re-enabled cell does not keep a half-played hover state.
            if (tween)
            {
                tween.enabled = false;
                tween.normalizedTime = 0;
            }

            // These subscriptions are paired with the removals in OnDisable, so repeated enable
            // and disable cycles do not stack handlers.
            CommonUIDragHander.Instance.onBeginDragElement += OnOtherElementBeginDrage;
            CommonUIDragHander.Instance.onEndDragElement += OnOtherElementEndDrage;
        }

        private void OnDisable()
        {
            // Unity's null check covers a drag handler that has already been destroyed, for
            // example during teardown.
            if (!CommonUIDragHander.Instance)
                return;
            CommonUIDragHander.Instance.onBeginDragElement -= OnOtherElementBeginDrage;
            CommonUIDragHander.Instance.onEndDragElement -= OnOtherElementEndDrage;
        }
        private void OnOtherElementEndDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> element)
        {
            isBeingDragged = false;
        }

        private void OnOtherElementBeginDrage(Component ParentPanel, IReadOnlyList<IPutableComponent> element)
        {
            isBeingDragged =  element.FirstOrDefault() == ((IPutableComponent)this);
        }

        public void OnClickCell()
        {
            OnClick?.Invoke(courseCard);
        }


        public void RefreshData(CourseCard courseCard)
        {
            this.courseCard = courseCard;

            if(sourcesMark!=null)
            {
                // The mark is shown only when the card has a course with sources. A category card,
                // which has no course, hides it.
                sourcesMark.gameObject.SetActive(courseCard.Course && courseCard.Course.sources!=null);
                if(courseCard.Course && courseCard.Course.sources!=null)
                {
                    sourcesMark.sprite = courseCard.Course.sources.GetIcon;
                }
            }

            RefreshNumber();

            if (redPointDisplay && courseCard.Course)
            {
                // Uses the same key pattern that OnPointerEnter clears, so hovering clears this
                // badge.
                redPointDisplay.FullName = $"ClassSchedule.Course.{courseCard.Course.Id}";
            }

            //课程类型
            if (courseCard.IsCategory)
            {
                Icon.sprite = SpriteTable.GetCatgoryIcon(courseCard.CategoryType, SpriteTable.Size.big);
                this.bg.color = ColorPlatteUtil.GetCategoryTypeColor(courseCard.CategoryType);

                tips.OverrideTipsData = TextTable.CategoryTypeText(courseCard.CategoryType);

                var list = Module<LessonModule>.Instance.GetCourseListFromCatgory(courseCard.CategoryType);
                // An empty or null course list for the category replaces the category colour with
                // the disabled colour.
                if (list is null || list.Count == 0)
                    bg.color = ColorPlatteUtil.GlobalTable.Disable;
            }
            else
            {
                // A non-category card must have a Course, because its fields are read here without
                // a check.
                Icon.sprite = courseCard.Course.icon;
                
                // A course type other than these three keeps whatever bg colour it already had,
                // either from the prefab or from an earlier refresh.
                if (courseCard.Course.courseType == CourseType.Matin)
                {
                    bg.color = ColorPlatteUtil.GlobalTable.CourseColor_matin;
                }
                else if (courseCard.Course.courseType == CourseType.Comprehensive)
                {
                    bg.color = ColorPlatteUtil.GlobalTable.CourseColor_comprehensive;
                }
                else if (courseCard.Course.courseType == CourseType.Activities)
                {
                    bg.color = ColorPlatteUtil.GlobalTable.CourseColor_Activities;
                }

                tips.OverrideTipsData = courseCard.Course.GetCourseName();

                if (courseName)
                {
                    courseName.text = courseCard.Course.GetCourseName();
                }
            }
        }

        public void RefreshNumber()
        {
            // A negative count hides the number and keeps the card clickable. Zero or more shows
            // the number, and zero also disables the button. A positive count makes the button
            // interactable again.
            if (courseCard.Count >= 0)
            {
                courseCountGo.SetActive(true);
                courseCount.text = courseCard.Count.ToString();

                clickBtn.interactable = courseCard.Count > 0;
            }
            else
            {
                courseCountGo.SetActive(false);
                clickBtn.interactable = true;
            }
        }

        bool I_Tipsable.Tipsable => true;

        void I_Tipsable.DestoryTipsData(GameObject destoryObject)
        {
            // Destroys the object that GetTipsData returned.
            Helpers.DestroySelf(destoryObject.gameObject);
        }

        GameObject I_Tipsable.GetTipsData()
        {
            if (courseCard.IsCategory)
            {
                // A category tip is plain text made of the category name, a space and the
                // localised word for course.
                return TipsUtility.GetTextTips(TextTable.CategoryTypeText(courseCard.CategoryType) + " "  + Framework.I18nMgr.GetText("课程"));
            }
            else
            {
                var tipsArg = ObjectTable.GetUIDataInstanceComponment<CourseTips>("CourseTips", UILayer.MiddleUI);
                // CurClass is null because this cell is not tied to a particular class.
                tipsArg.SetData(new CourseTipsContext(){CurClass = null, Course = courseCard.Course});
                return tipsArg.gameObject;
            }
        }

        public void OnDragging(PointerEventData ped)
        {
            // Called while dragging and stored for CheckDragging. The value stays after the drag
            // ends.
            this.ped = ped;
        }


        #region IPutableComponent

        object IPutableComponent.GetDataObject()
        {
            return courseCard;
        }

        GameObject IPutableComponent.GetUIPanel()
        {
            return gameObject;
        }

        #endregion

        #region IDragableUI

        bool IDragableUI.CanDrag
        {
            get
            {
                // Only a count of exactly zero blocks dragging. A negative count, which hides the
                // number, still allows it.
                if (courseCard.Count == 0)
                    return false;
                return true;
            }
        }

        IDragableUI IDragableUI.CreateDragUI()
        {
            GameObject dragRoot = ObjectTable.GetUIDataInstance("CourseCellDragRoot", UILayer.MiddleUI);
            // Instantiate copies this component's serialized references. RefreshData then
            // reapplies the card to the copy, and the copy subscribes to drag events in its own
            // OnEnable.
            LessonBigCell newObj = Instantiate(this, dragRoot.transform);
            
            newObj.RefreshData(courseCard);

            return newObj;
        }

        #endregion

        #region DragEvaluate
        
        private void CheckDragging()
        {
            if (!isBeingDragged || ped is null)
                return;
            // Only a morning course goes on to mark slots. A category card has no course and stops
            // here.
            var course = courseCard?.Course;
            if (!course)
                return;

            if (!course.isMatin)
                return;

            ClassLessonSlotBlock lessonsSlotBlock = null;
            //射线远离自己的情况下自动给自己返回，反正为空
            foreach (var hoveredObject in ped.hovered)
            {
                lessonsSlotBlock = hoveredObject.GetComponentInParent<ClassLessonSlotBlock>();
                if(lessonsSlotBlock == this)
                {
                    lessonsSlotBlock = null;
                    continue;
                }

                if (lessonsSlotBlock)
                    break;
            }

            if (!lessonsSlotBlock)
                return;

            //上午课只能在第一排放
            if (!lessonsSlotBlock.row)
                return;
            // A row whose ClassLessonSlotBlocks is null gives null here, so the check fails and
            // nothing is marked.
            if (lessonsSlotBlock != lessonsSlotBlock.row.ClassLessonSlotBlocks?.FirstOrDefault())
                return;

            // Because this runs every Update while the drag lasts, the slot's frame stamp and
            // benefit value are refreshed each frame the pointer stays over it.
            lessonsSlotBlock.lastHoveredTime = Time.frameCount;
            lessonsSlotBlock.hoveredBenefitOtherCourse = course.benefitOtherCourse;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (tween)
            {
                tween.enabled = true;
                // The tween plays forward on enter, and OnPointerExit stops it and rewinds it to
                // zero.
                tween.SetForwardDirectionAndEnabled();
            }

            // Category cards have no course, so the tween still plays but no red point is cleared.
            if (this.courseCard == null || this.courseCard.Course == null)
            {
                return;
            }

            // Clears every red point whose name matches the pattern with this course's Id, which
            // includes the key set in RefreshData.
            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "ClassSchedule.Course.{0}",
                courseCard.Course.Id.ToString());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (tween)
            {
                tween.enabled = false;
                tween.normalizedTime = 0;
            }
        }

        private void Update()
        {
            // Runs every frame, but it returns at once unless this cell is being dragged and
            // pointer data has arrived.
            CheckDragging();
        }

        #endregion
    }
}
