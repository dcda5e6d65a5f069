/*
 * Builds the school ranking list on the exam result page from the friendly-school score ranking
 * held by the other-forces module, in that ranking's order. Each entry's rank is its position,
 * starting at 1. The player's own school takes its name, level and badge from the school module,
 * and its rank is also written into the passed result, the exam result record and the best-rank
 * statistic. Other schools show their configured name and icon when visible, otherwise a colored
 * unknown-school label and sprite. The assembled list then fills pooled element widgets.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.StatisticsNs;
using System.Collections.Generic;
using UnityEngine;
namespace ProjectSchoolNs.UINs
{
    public class ExamPerformanceRankPartPage : ExamPerformancePartPage
    {
        [SerializeField] private SchoolRankElement schoolRankElementPrefab;
        [SerializeField] private Transform schoolRankElementRoot;

        /// <summary>
        /// Created on the first SetData and reused on later calls.
        /// </summary>
        private SimpleElementContainer<SchoolRankElement> schoolRankElements;
        List<SchoolRankScore> schoolRankList = new();

        private ProjectSchoolNs.ExamNs.ExaminationModuleConfig examinationModuleConfig
        {
            get
            {
                return Module<ExamNs.ExaminationModule>.Instance.examinationModuleConfig;
            }
        }
        public override void SetData(ExamNs.SchoolExamResult schoolExamResult)
        {
            if (schoolRankElements == null)
            {
                schoolRankElements = new(schoolRankElementPrefab, schoolRankElementRoot);
            }
            // Elements for this pass are handed out by the scope through TakeOne, one per list
            // entry.
            using (var scope = schoolRankElements.InitVisibleElementByScope())
            {
                var typeSprite = AssetNs.SpriteTable.GetSprite("I_icon_ExamScore_00");
                schoolRankList.Clear();
                int i = 1;
                foreach (var item in Module<OtherForcesModule>.Instance.friendlySchoolExamScoreRank)
                {
                    // Matched against the module's current school instance to find the player's
                    // own entry.
                    if (item == Module<OtherForcesModule>.Instance.currentSchoolInstance)
                    {
                        schoolRankList.Add(new SchoolRankScore(Module<SchoolModule>.Instance.SchoolName, true, typeSprite, item.examScore) { SchoolLevel = Module<SchoolModule>.Instance.schoolLv, Icon = Module<SchoolModule>.Instance.SchoolBadgeData.Icon.Icon, Rank = i });
                        schoolExamResult.ScoreRank = i;
                        Module<ExamNs.ExaminationModule>.Instance.ExamResultRecord.ScoreRank = i;
                        // Mathf.Min keeps the lowest rank ever reached, e.g. a stored 3 and a new
                        // rank 5 leave 3.
                        Module<StatisticsModule>.Instance.highestExamRank = Mathf.Min(i, Module<StatisticsModule>.Instance.highestExamRank);
                    }
                    else
                    {
                        if (item.visable)
                        {
                            schoolRankList.Add(new SchoolRankScore(item.config.GetforceName, false, typeSprite, item.examScore) { SchoolLevel = item.schoolLv, Icon = item.config.Icon, Rank = i });
                        }
                        else
                        {
                            schoolRankList.Add(new SchoolRankScore("<color=#937848>" + FrameworkNs.Framework.I18nMgr.GetText("未相识的学校"), false, typeSprite, item.examScore) { SchoolLevel = item.schoolLv, Icon = AssetNs.SpriteTable.GetSprite("UnknowSchool"), Rank = i });
                        }
                    }
                    // Rank advances for every entry, hidden schools included, so each rank equals
                    // the position in the source ranking.
                    i++;
                }

                for (int j = 0; j < schoolRankList.Count; j++)
                {
                    scope.TakeOne().SetData(schoolRankList[j]);
                }
            }

        }
    }


}
