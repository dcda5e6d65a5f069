/*
 * Shows a semester-stage condition row whose reward grows in milestones along a progress bar. On
 * each check it destroys its milestone tags and creates one per milestone of the reward type,
 * placed on SliderRect and marked once progress has passed it. It also rewrites the minimum
 * reward, the reward text and the min/max progress label. The base binding drives these checks,
 * while Update eases the bar and, with KeepUpdate, rebuilds everything every frame.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.MissionSystem;
using Zennerix.SemesterSystem;
using MissionSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XNode;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;

namespace MissionSystem
{
    public class StageConditionUIBlock_Progress : MissionConditionUIBlock
    {
        public RectTransform SliderRect;
        public TMPro.TextMeshProUGUI rewardText;
        public TMPro.TextMeshProUGUI minValue;
        public TMPro.TextMeshProUGUI ProgressText;
        public Image rewardTypeIcon;

        /// <summary>
        /// Negative amounts are followed by the base amount in small size; other amounts get a plus
        /// sign, so 12 becomes +12.
        /// </summary>
        public string GetText(int count, int baseCount)
        {
            if (count < 0)
            {
                return NColor(count) + NormalColor(baseCount);
            }

            return PColor(count);
        }

        public string PColor(int count)
        {
            return string.Format("<color=#1c7a15>+{0}</color>", count);
        }

        public string NColor(int count)
        {
            return string.Format("<color=#982536>{0}</color>", count);
        }

        public string NormalColor(int count)
        {
            return string.Format("<size=10>{0}</size>", count);
        }

        public override void SetData(ConditionNode condition)
        {
            base.SetData(condition);
            // base.SetData has already rebuilt once through OnConditionCheck and then set the bar
            // to 0; this rebuild runs again after that.
            RefreshDisplay();
        }

        private void RefreshDisplay()
        {
            // Old tags are cleared first so that repeated rebuilds do not stack tags on the
            // slider.
            var boxs = GetComponentsInChildren<MilestoneTagUI>();
            foreach (var box in boxs)
            {
                Helpers.DestroySelf(box.gameObject);
            }

            var result = conditionNode.CalculateCiditionReward();



            switch (conditionNode.stageReward.type)
            {
                case StageRewardConfig.RewardType.money:
                    // The default milestone amount labels the low end of the bar.
                    minValue.text = conditionNode.stageReward.DefaultStageRewardMilestone_money.money.ToString();
                    rewardTypeIcon.sprite = ProjectSchoolNs.AssetNs.SpriteTable.GetSprite("Icon_SmallMoney");
                    foreach (var stageReward in conditionNode.stageReward.stageRewardMilestone_money)
                    {
                        // Strictly greater: at progress 0.5, a milestone at 0.5 is not yet marked
                        // as passed.
                        bool isgone = conditionNode.GetProgress() > stageReward.progress;
                        var mk = ObjectTable.GetUIDataInstanceComponment<MilestoneTagUI>("MilestoneTagUI", UILayer.MiddleUI, SliderRect);
                        // Each tag is laid out from the slider rect and its own progress, and
                        // shows the milestone's money.
                        mk.setData(SliderRect.rect, stageReward.progress, stageReward.money, isgone);


                    }

                    rewardText.text = GetText(result.money, result.baseMoney);
                    break;
                case StageRewardConfig.RewardType.reputation:
                    minValue.text = conditionNode.stageReward.DefaultStageRewardMilestone_reputation.reputation.ToString();
                    rewardTypeIcon.sprite = ProjectSchoolNs.AssetNs.SpriteTable.GetSprite("Icon_SmallReputation");
                    foreach (var stageReward in conditionNode.stageReward.stageRewardMilestone_reputation)
                    {
                        bool isgone = conditionNode.GetProgress() > stageReward.progress;
                        var _v = ObjectTable.GetUIDataInstanceComponment<MilestoneTagUI>("MilestoneTagUI", UILayer.MiddleUI, SliderRect);

                        _v.setData(SliderRect.rect, stageReward.progress, stageReward.reputation, isgone);
                    }

                    rewardText.text = GetText(result.reputation, result.baseReputation);
                    break;
            }

            Vector2Int minMaxValue = conditionNode.GetMinMaxProgress();
            // Example: a vector of (3, 10) shows 3/10.
            ProgressText.text = minMaxValue.x + "/" + minMaxValue.y;
            // Resets the bar to empty on each rebuild, so the lerp in Update animates it back up;
            // with KeepUpdate the rebuild runs every frame, so the bar is left to the lerp.
            if (!conditionNode.KeepUpdate)
            {
                ConditionProgress.value = 0;
            }
        }

        public override void OnValueChanged()
        {
            if (isClose)
            {
                return;
            }

            if (conditionNode.IsTrue)
            {
                OnTrueTween.SetForwardDirectionAndEnabled();
            }
            else
            {
                OnTrueTween.SetBackDirectionAndEnabled();
            }

            OnConditionCheck();
        }

        public override void OnConditionCheck()
        {
            conditionname.text = conditionNode.GetMissionText(true);
            conditionState.isOn = conditionNode.IsTrue;
            progress = conditionNode.GetProgress();
            // Every value or progress change rebuilds the tags, so their passed marks follow the
            // new progress.
            RefreshDisplay();
        }


        public override void Update()
        {
            if (float.IsNaN(ConditionProgress.value))
            {
                ConditionProgress.value = 0;
            }

            // Under KeepUpdate, the rebuild destroys and recreates every tag each frame.
            if (conditionNode.KeepUpdate)
            {
                conditionname.text = conditionNode.GetMissionText(true);
                conditionState.isOn = conditionNode.IsTrue;
                RefreshDisplay();
            }

            ConditionProgress.value = Mathf.Lerp(ConditionProgress.value, progress, Time.unscaledDeltaTime * 5.0f);
        }
    }
}
