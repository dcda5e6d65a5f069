/*
 * Shows a semester-stage condition row with a reward, reusing the base row's binding and events.
 * It adds a reward icon and reward text, recomputed from the node's stage reward config each time
 * the condition is checked. It replaces the base checks and Update, so it raises no update tips.
 */
using FrameworkNs;
using Fenbemex;
using Zennerix.MissionSystem;
using Zennerix.SemesterSystem;
using ProjectSchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XNode;

namespace MissionSystem
{
    public class StageConditionUIBlock_Default : MissionConditionUIBlock
    {
        public TMPro.TextMeshProUGUI rewardText;
        public Image rewardTypeIcon;

        /// <summary>
        /// Negative amounts show the amount followed by the base amount in small size; other
        /// amounts get a plus sign. Example: count -5 with base 20 gives a tagged -5 then a size-10
        /// 20, and count 0 gives +0.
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
            // base.SetData already calls OnConditionCheck, which refreshes the reward, so this
            // call refreshes it a second time.
            base.SetData(condition);
            RefreshReward();
        }

        private void RefreshReward()
        {
            var result = conditionNode.CalculateCiditionReward();

            // Reward types other than money and reputation leave the icon and text unchanged.
            switch (conditionNode.stageReward.type)
            {
                case StageRewardConfig.RewardType.money:
                    rewardTypeIcon.sprite = ProjectSchoolNs.AssetNs.SpriteTable.GetSprite("Icon_SmallMoney");
                    rewardText.text = GetText(result.money, result.baseMoney);
                    break;
                case StageRewardConfig.RewardType.reputation:
                    rewardTypeIcon.sprite = ProjectSchoolNs.AssetNs.SpriteTable.GetSprite("Icon_SmallReputation");
                    rewardText.text = GetText(result.reputation, result.baseReputation);
                    break;
            }
        }

        /// <summary>
        /// Replaces the base behaviour: no progress ratio and no update tips for stage rows, only
        /// the done tween and the refreshed text and reward.
        /// </summary>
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
            // Sets progress without touching lastprogress or raising tips.
            progress = conditionNode.GetProgress();
            RefreshReward();
        }


        public override void Update()
        {
            if (float.IsNaN(ConditionProgress.value))
            {
                ConditionProgress.value = 0;
            }

            // With KeepUpdate, the text, toggle and reward are recomputed every frame; otherwise
            // only the slider eases.
            if (conditionNode.KeepUpdate)
            {
                conditionname.text = conditionNode.GetMissionText(true);
                conditionState.isOn = conditionNode.IsTrue;
                RefreshReward();
            }

            ConditionProgress.value = Mathf.Lerp(ConditionProgress.value, progress, Time.unscaledDeltaTime * 5.0f);
        }
    }
}
