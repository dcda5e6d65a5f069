/*
 * A per-major row in the preparation tips shows the major's icon, name and difficulty icon. It
 * then shows, for each of three student levels, how many students passed out of how many there
 * are. SetData counts each student under index Level − 1 and counts a pass only when the student's
 * ExaminationResult reports one. Students with no result still add to their level's total.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using Zennerix.CharacterSystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class GradeTargetMajorElement : MonoBehaviour
    {
        [SerializeField]
        private Image majorIcon;
        [SerializeField]
        TMP_Text nameTxt;
        [SerializeField]
        Image majorLevelIcon;
        public void SetTargetMajor(TargetMajorItem targetMajorItem)
        {
            majorIcon.sprite = targetMajorItem.icon;
            nameTxt.text= targetMajorItem.GetName();
            if(majorLevelIcon != null)
            {
                // majorLevelIcons is indexed directly by difficulty, and SetNativeSize resizes the
                // image to the new sprite.
                majorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelIcons[targetMajorItem.difficulty];
                majorLevelIcon.SetNativeSize();
            }
        }
        /// <summary>
        /// Three entries, one per student level in level order, matching the three counters in
        /// SetData.
        /// </summary>
        [SerializeField]
        SimpleContentUI[] grades;
        public void SetData(TargetMajorItem targetMajorItem, List<CharacterEntity> characterEntities)
        {
            SetTargetMajor(targetMajorItem);
            var sums = new int[3];
            var passs = new int[3];
            float aspirationAccumulator = 0;
            for (int j = 0; j < characterEntities.Count; j++)
            {
                // Each entity's Job is read as a Student and its Level must be 1–3 to index the
                // counters.
                var student = characterEntities[j].Job as Student;
                StudentExamResult result = student.ExaminationResult;
                sums[student.Level - 1]++;
                if (result != null)
                {
                    if (result.IsPass)
                    {
                        passs[student.Level - 1]++;
                    }

                    // For each of the four category types with a positive requirement, requirement
                    // and property are summed and their ratio added, e.g. requirements 10 and 20
                    // with properties 8 and 16 add 24/30 = 0.8.
                    float key = FrameworkNs.Module<ExamNs.GameLoopSpeedModule>.Instance.GetNextSmoothLevel(student.Level);
                    SecondProperty majorRequestMin = student.GetMajorRequirement(key);
                    float majorReqTotal = 0f;
                    float majorProTotal = 0f;
                    for (int i = 0; i < 4; i++)
                    {
                        CategoryType categoryType = (CategoryType)i;
                        float categoryReq = majorRequestMin.GetValueFromType(categoryType);
                        if (categoryReq <= 0f)
                        {
                            continue;
                        }
                        majorReqTotal += categoryReq;
                        majorProTotal += student.SecondProperty.GetValueFromType(categoryType);
                    }
                    if (majorReqTotal <= 0f)
                    {
                        aspirationAccumulator += 0f;
                    }
                    else
                    {
                        aspirationAccumulator += majorProTotal / majorReqTotal;
                    }
                }
            }

            var stuCount = characterEntities.Count;
            if (stuCount > 0)
            {
                _ = aspirationAccumulator / (stuCount * 1.5f);
            }
            // Each level row shows "passed/total" and is hidden when the level has no students;
            // all passed gives the good color, e.g. 2/2 is good and 1/2 not-good.
            for (int i = 0; i < 3; i++)
            {
                grades[i].SetData($"{passs[i]}/{sums[i]}");
                grades[i].gameObject.SetActive(sums[i] > 0);
                if(passs[i]== sums[i])
                {
                    grades[i].Text.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
                else
                {
                    grades[i].Text.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
                }
            }
        }
    }
}
