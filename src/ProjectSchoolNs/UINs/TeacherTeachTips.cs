/*
 * Shows whether a teacher's teaching ability meets a lesson plan's requirement for the teacher's
 * category, coloring the text and background and showing the cultivate hint only when it falls
 * short.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class TeacherTeachTips : MonoBehaviour
    {
        public TMP_Text teachingAbilityText;
        public TMP_Text sufficientText;
        public GameObject cultivateGO;
        public UnityEngine.UI.Image stateBG;
        public void SetData(Teacher teacher, ClassLessonPlan plan)
        {
            if (teacher == null)
            {
                return;
            }
            // A null teacher or an empty class leaves the panel as it was.
            if (plan.CurClass.ClassMember.MemberCount == 0)
            {
                return;
            }
            var ability = teacher.TeachingAbility.Value;
            var required = plan.CourseState.GetRequiredAbility(teacher.CategoryType);
            // The shown ability is floored but the check uses the raw value: 49.6 against 50 reads
            // "49/50" and is not enough.
            teachingAbilityText.text = string.Format("{0}/{1}", Mathf.FloorToInt(ability), required);
            var good = ability >= required;
            sufficientText.text = "<style=Emoji>21</style>" + (good ? Framework.I18nMgr.GetText("教学能力足够", null) : Framework.I18nMgr.GetText("教学能力不足", null));
            teachingAbilityText.color = good ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            stateBG.color = good ? ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor : ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
            cultivateGO.SetActive(!good);
            gameObject.SetActive(true);
        }
    }
}
