/*
 * A challenge completed by finishing any research. Its info follows the current research item for
 * its name, progress and reward preview. Each finished research adds its researchDifficulty times
 * Factor, rounded down, to a running Exp sum, and that sum is what gets paid. The sum is saved in
 * CurrentValue and cleared when the completion is reset.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.TechnologyNs;
using UnityEngine;

namespace ProjectSchoolNs.ChallengeNs
{
    [Serializable]
    public class ResearchAnyChallenge : ChallengeBase<ResearchAnyChallenge.Info>
    {
        /// <summary>
        /// Multiplier on research difficulty; with Factor 1.5 and difficulty 7, the Exp is 10.5,
        /// floored to 10.
        /// </summary>
        public float Factor = 1;

        public class Info : ChallengeInfo<ResearchAnyChallenge>
        {
            /// <summary>
            /// Exp summed over every research finished since the last reset.
            /// </summary>
            private int reward;
            private IReadOnlyTechnologyItemInfo lastResearchInfo;
            private ChallengeReward challengeReward;

            public override ChallengeReward Reward
            {
                get
                {
                    // When completed, the reward shows the summed Exp; otherwise it previews the
                    // Exp for the current item, or -1 when there is no item. Only Exp is set here,
                    // so the currency packet keeps its default.
                    if (IsCompleted)
                    {
                        challengeReward.Exp = reward;
                    }
                    else if (lastResearchInfo != null)
                    {
                        challengeReward.Exp = Mathf.FloorToInt(lastResearchInfo.Data.researchDifficulty * challenge.Factor);
                    }
                    else
                    {
                        challengeReward.Exp = -1;
                    }

                    return challengeReward;
                }
            }

            public override string Name
            {
                get
                {
                    if (lastResearchInfo != null)
                    {
                        var itemName = lastResearchInfo.Data.GetName();
                        return Framework.I18nMgr.GetFormartText("完成研究：{0}", "完成研究：{0}", new object[] { itemName });
                    }

                    return Framework.I18nMgr.GetText("任意研究一个项目", null);
                }
            }

            public override void ResetCompletedState()
            {
                // Clears the summed Exp; ChallengeModule copies Reward before calling this, so the
                // payout still carries the sum.
                base.ResetCompletedState();
                reward = 0;
            }

            protected override void OnSetup()
            {
                Module<TechnologyModule>.Instance.OnResearchTargetChanged += OnResearchTargetChanged;
                Module<TechnologyModule>.Instance.OnResearchCompleted += OnResearchCompleted;
                // Seeds the current research item, so the name and progress have a target before
                // any event fires.
                this.lastResearchInfo = Module<TechnologyModule>.Instance.CurrentTechnologyItemInfo;
            }

            private void OnResearchCompleted(IReadOnlyTechnologyItemInfo obj)
            {
                lastResearchInfo = obj;
                // Every finished research adds to the sum. Completed receives 1 for the first
                // completion since the reset and 0 after that, so later research grows the Exp
                // instead of the count. Example: difficulties 5 and 8 with Factor 1 give 13.
                reward += Mathf.FloorToInt(lastResearchInfo.Data.researchDifficulty * challenge.Factor);
                Completed(IsCompleted ? 0 : 1);
            }

            private void OnResearchTargetChanged(IReadOnlyTechnologyItemInfo obj)
            {
                lastResearchInfo = obj;
            }

            protected override void OnShutdown()
            {
                Module<TechnologyModule>.Instance.OnResearchTargetChanged -= OnResearchTargetChanged;
                Module<TechnologyModule>.Instance.OnResearchCompleted -= OnResearchCompleted;
            }

            protected override Vector2Int OnGetProgressRange()
            {
                if (lastResearchInfo == null) return Vector2Int.zero;
                // Progress is the item's fraction as a whole percent out of 100, truncated; for
                // example, 0.456 gives (45, 100). With no item, (0, 0) is returned.
                return new Vector2Int((int)(lastResearchInfo.Progress * 100), 100);
            }

            protected override void OnLoadState(ChallengeInfoState challengeInfoState)
            {
                base.OnLoadState(challengeInfoState);
                // CurrentValue holds the summed Exp rather than a progress value, matching
                // OnSaveState.
                reward = challengeInfoState.CurrentValue;
            }

            protected override void OnSaveState(ChallengeInfoState challengeInfoState)
            {
                base.OnSaveState(challengeInfoState);
                challengeInfoState.CurrentValue = reward;
            }

            public override bool IsPercentage => true;
        }
    }
}
