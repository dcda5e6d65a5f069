/*
 * Tooltip body with two modes. The first SetData shows a target major: its per-category
 * requirement chart, its base reward and, when a student source is given, that source's extra
 * reward. The second SetData shows a club's recommended school: its point progress and completion
 * reward. Each mode turns on its own sections and hides the other mode's, and several references
 * are optional and checked before use.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class TargetSchoolMajorTips:MonoBehaviour
    {
        public TextMeshProUGUI targetTitleType;
        public TextMeshProUGUI majorName;
        public Image majorIcon;
        [SerializeField]
        private Image majorLevelIcon;
        [SerializeField]
        private TMP_Text targetTitle;
        [SerializeField]
        private GameObject courseDistributionRoot;
        [SerializeField]
        private LevelSlider courseDistribution;
        [SerializeField]
        private GameObject recommendRoot;
        [SerializeField]
        private RecommendProgressUIElement recommendProgressUIElement;
        public SchoolCurrencyGroupUI reward;
        public SchoolCurrencyGroupUI additionalReward;
        public GameObject addtionalRewardRoot;

        public void SetData(StudentSourceInstance studentSource, TargetMajorItem major)
        {
            targetTitleType.text = Framework.I18nMgr.GetText("目标志愿");
            majorName.text = major.GetName();
            if (majorIcon)
            {
                majorIcon.sprite = major.icon;
            }
            majorLevelIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.majorLevelIcons[major.difficulty];
            majorLevelIcon.SetNativeSize();

            // The list is borrowed from a pool and goes back when the scope ends at the end of the
            // method, so it is only valid while the chart is being filled.
            using var scope = CollectionPool.GetCollectionScope<List<LevelSliderWeightItem>>(out var items);
            // One chart entry per category type, weighted by the major's required value and
            // labelled with it rounded to a whole number, so 12.6 shows as 13.
            foreach (var type in ClassLessonPlan.CategoryTypes)
            {
                float value = major.FinalrequirementStruct.GetValueFromType(type);
                items.Add(new LevelSliderWeightItem()
                {
                    Icon = SpriteTable.GetCatgoryIcon(type, SpriteTable.Size.small),
                    Color = ColorPlatteUtil.GetCategoryTypeColor(type),
                    Title = value.ToString("0"),
                    ShowTitle = true,
                    Weight = value
                });
            }

            // Shows the course chart and hides the recommendation progress, which the school mode
            // does the other way round.
            if (courseDistributionRoot)
            {
                courseDistributionRoot.SetActive(true);
            }
            
            if (recommendRoot)
            {
                recommendRoot.SetActive(false);
            }
            if (courseDistribution)
            {
                courseDistribution.SetTitleByWeight(items);
            }
            //目标奖励
            CurrencyPacketFloat reward = (CurrencyPacketFloat)(major.reward*Module<ProjectSchoolNs.ExamNs.GameLoopSpeedModule>.Instance.RewardFactor);
            // The base reward is scaled by the game-loop reward factor and then by the start
            // preset's exam reward factor.
            this.reward.SetData(reward * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamRewardFactor);
            //额外奖励
            if (studentSource != null)
            {
                CurrencyPacketFloat additionalReward =
                    (CurrencyPacketFloat)(studentSource.GetAddtionalReward(major) *
                                          Module<ProjectSchoolNs.ExamNs.GameLoopSpeedModule>.Instance.RewardFactor);
                this.additionalReward.SetData(additionalReward);
            }
            else
            {
                addtionalRewardRoot.SetActive(false);
            }
        }

        /// <summary>
        /// School mode hides the difficulty icon and the course chart and shows point progress.
        /// </summary>
        public void SetData(ClubRecommendSchool school, int currentPoint)
        {
            targetTitleType.text = Framework.I18nMgr.GetText("保送学校");
            majorName.text = school.GetName();
            if (majorIcon)
            {
                majorIcon.sprite = school.icon;
            }
            majorLevelIcon.gameObject.SetActive(false);

            if (targetTitle)
            {
                targetTitle.text = Framework.I18nMgr.GetText("保送点数");
            }
            if (courseDistributionRoot)
            {
                courseDistributionRoot.SetActive(false);
            }

            
            if (recommendRoot)
            {
                recommendRoot.SetActive(true); 
                // Progress is points over points needed, clamped to 0–1: 30 of 50 gives 0.6, and
                // 70 of 50 gives 1.
                float progress = Mathf.Clamp01((float) currentPoint / school.pointNeeded);
                recommendProgressUIElement.SetData(school, progress, currentPoint); 
                if (recommendProgressUIElement.ProgressTxt)
                {
                    // The label shows the raw counts unclamped, so 70 of 50 reads "70/50".
                    recommendProgressUIElement.ProgressTxt.text = $"{currentPoint}/{school.pointNeeded}";
                }
            }

            CurrencyPacketFloat reward = (CurrencyPacketFloat)school.reward;
            this.reward.SetData(reward);
            // Only the base reward is shown, retitled, and the extra reward section is hidden.
            this.reward.SetTitle(Framework.I18nMgr.GetText("达成奖励"));
            addtionalRewardRoot.SetActive(false);
        }
    }
}
