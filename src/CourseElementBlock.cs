/*
 * Shows one lesson slot of a class's day schedule as a clickable cell. SetData stores the class
 * and slot and redraws the cell. The redraw shows the slot's current or previewed course icon, an
 * empty mask when no course is set, a frame when the slot is the lesson in progress, and a marker
 * when the teacher is absent. Hovering shows the course name as a text tip, and a click opens the
 * course panel for the class.
 */
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs;
using FrameworkNs;
using Zennerix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CourseElementBlock : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private GameObject EmptyMask;
    [SerializeField] private TipsBlock courseName;
    [SerializeField] private Image courseIcon;
    [SerializeField] private Image noTeacher;
    [SerializeField] private GameObject currentFrame;
    private Class curClass;
    private LessonSlot slot;
    private Course course;

    private void Awake()
    {
        // The tip is built at hover time from the latest slot and course, not when SetData runs.
        courseName.getTipsObject = GetTipsData;
    }

    void OnDestroy()
    {
        this.course = null;
        this.slot = null;
        this.curClass = null;
    }

    public void SetData(Class curClass, LessonSlot curSlot)
    {
        this.curClass = curClass;
        this.slot = curSlot;

        Refesh();
    }

    private void Refesh()
    {
        if (Module<LessonModule>.Instance == null) return;

        currentFrame.SetActive(slot.Index == Module<LessonModule>.Instance.CurrentLessonIndex); //判断当前格子是否在上课，设置特殊显示

        // The previous course is kept so the icon sprite is only reassigned when a different
        // course object is shown.
        var lastCourse = course; //获取上节课程
        // With no active layer the cell keeps its last course display; only the current-lesson
        // frame was updated above.
        if (slot.ActiveLayer == null)
        {
            return;
        }

        course = slot.ActiveLayer.GetPreviewOrCourse(); //获取或预览当前课程

        if (course == null)
        {
            if (EmptyMask.activeSelf == false) EmptyMask.SetActive(true); //无课程显示空白及遮罩

            return;
        }

        if (EmptyMask.activeSelf) EmptyMask.SetActive(false); //有课程，关闭空白及遮罩

        if (lastCourse != course)
        {
            courseIcon.sprite = course.iconBig; //如果课程变换，更换显示课程图标
        }

        // Courses of type noNeedTeacher skip this, so the marker keeps whatever state it had
        // before.
        if (course.courseTeacherType != CourseTeacherType.noNeedTeacher && noTeacher != null)
        {
            noTeacher.gameObject.SetActive(slot.ActiveLayer.GetTeacher() == null); //老师没上岗
        }
    }

    private GameObject GetTipsData()
    {
        // There is no tip until a slot has been set; a slot without a course shows the localized
        // "course not configured" text.
        return slot != null ? TipsUtility.GetTextTips(course == null ? Framework.I18nMgr.GetText("未配置课程") : course.GetCourseName()) : null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        UI_Main.Instance.CoursePanel.EditClass(curClass);
    }
}
