/*
 * Fills a summary row for one class's lesson plan: its icon and name, an expected-result line
 * coloured as good when no student is abnormal and otherwise showing the abnormal count, and one
 * reason entry per course warning that has a definition. SetData expects the plan, its class, the
 * class membership and the plan's states to be set, and dereferences them without checks.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CourseNs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ClassLessonPlanStateElement : MonoBehaviour
    {
        [SerializeField] Image classIconImg;
        [SerializeField] TMP_Text classNameTxt;
        [SerializeField] TMP_Text completeTxt;
        [SerializeField] SimpleContentUI courseReasonPrefab;
        [SerializeField] Transform reasonRoot;

        SimpleElementContainer<SimpleContentUI> courseReasons;

        public void SetData(ClassLessonPlan data)
        {
            classIconImg.sprite = data.CurClass.GetIcon(false);
            classNameTxt.text = data.CurClass.GetName();
            // An empty class shows no expected-result line at all.
            if (data.CurClass.ClassMember.MemberCount <= 0)
            {
                completeTxt.gameObject.SetActive(false);
            }
            else
            {
                completeTxt.gameObject.SetActive(true);

                if (data.CourseState.AbnormalCount == 0)
                {
                    completeTxt.text = Framework.I18nMgr.GetText("预计达标");
                    completeTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
                else
                {
                    // The fallback format receives the abnormal count as {0}.
                    completeTxt.text = Framework.I18nMgr.GetFormartText("预计不达标人数", "预计不达标：{0}人", data.CourseState.AbnormalCount);
                    completeTxt.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
                }
            }

            courseReasons ??= new SimpleElementContainer<SimpleContentUI>(courseReasonPrefab, reasonRoot);
            using var scope = courseReasons.InitVisibleElementByScope();
            using (CollectionPool.GetCollectionScope<List<CourseWarningType>>(out var list))
            {
                data.ClassLessonPlanState.GetCourseWarningTypes(list);
                foreach (var item in list)
                {
                    // Warning types without a definition are skipped, so the reason list can be
                    // shorter than the warning list.
                    var definition = Module<LessonModule>.Instance.GetCourseWarningDefinition(item);
                    if (definition is not null)
                    {
                        scope.TakeOne(true).SetData(definition.messageI18n.GetText(), definition.icon);
                    }
                }
            }
        }
    }
}
