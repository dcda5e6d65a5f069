/*
 * Lets a course card start brush painting on the schedule. Its confirm bind clears any highlight
 * frame on the card, finds the ClassScheduleEditFC under the surrounding ClassScheduleUI and
 * enters Brush mode with the card as the drag source.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using ActionBindNs = ProjectSchoolNs.InputNs.ActionBindNs;
using PresetNs = ProjectSchoolNs.InputNs.PresetNs;

namespace ProjectSchoolNs.FocusNs
{
    public class CourseCardFC : FocusController<LessonBigCell>
    {
        [SerializeField]
        protected PresetNs.KeyConfigRef<ActionBindNs.ButtonKeyConfig> keyConfig = new()
        {
            KeyConfig = new ActionBindNs.ButtonKeyConfig(ActionBindNs.ButtonKeyType.Confirm, new I18nText("确定"))
        };
        protected IActionBindHandle<ActionBindNs.ButtonAB> actionBindHandle;
        private ClassScheduleEditFC classScheduleEditFC;

        protected override void OnInitController()
        {
            base.OnInitController();
            actionBindHandle = this.ReqActionBind<ActionBindNs.ButtonAB>(true);
            actionBindHandle.ActionBind.Init(keyConfig);
            actionBindHandle.ActionBind.OnClick += OnClick;
        }

        private void OnClick()
        {
            if (component.TryGetComponent<HighlightFrameNs.IHighlightFrameTarget>(out var target))
            {
                HighlightFrameNs.HighlightUtility.CleanHeightLightFrame(target);
            }
            // The editor is looked up on first use and cached. With no ClassScheduleUI parent the
            // click does nothing, and the lookup is tried again on the next click.
            if (classScheduleEditFC == null)
            {
                ClassScheduleUI classScheduleUI = transform.GetComponentInParent<ClassScheduleUI>();
                if (!classScheduleUI)
                {
                    return;
                }
                classScheduleEditFC = classScheduleUI.ClassLessonPlanUI.GetComponentInChildren<ClassScheduleEditFC>();
            }
            // The found editor is checked as well, since the lesson plan may hold no
            // ClassScheduleEditFC.
            if (classScheduleEditFC)
            {
                classScheduleEditFC.EnterBrushMode(component, component.CourseCard);
            }
        }
    }
}
