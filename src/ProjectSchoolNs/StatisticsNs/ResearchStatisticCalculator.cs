/*
 * Counts research completions under one of four checks chosen by checkType: all research finished,
 * one technology id finished, a stage item finished at the configured stage, or a completion at
 * that stage after which the whole stage is finished. Each case returns early when its condition
 * fails, so the final AddOne runs only for a passing case.
 */
using FrameworkNs;
using ProjectSchoolNs.TechnologyNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class ResearchStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private CheckType checkType;

        [SerializeField]
        [TechnologySelecter]
        private long technologyId;

        /// <summary>
        /// Read only by the two stage check types.
        /// </summary>
        [SerializeField]
        private int stage;

        protected override void OnSetup()
        {
            Module<TechnologyModule>.Instance.OnResearchCompleted += OnResearchCompleted;
        }

        protected override void OnShutdown()
        {
            Module<TechnologyModule>.Instance.OnResearchCompleted -= OnResearchCompleted;
        }

        private void OnResearchCompleted(IReadOnlyTechnologyItemInfo technologyItemInfo)
        {
            switch (checkType)
            {
                case CheckType.AllResearchCompleted:
                    if(!Module<TechnologyModule>.Instance.AllResearchCompleted) return;
                    break;
                case CheckType.ResearchCompleted:
                    if(technologyItemInfo.Id != technologyId) return;
                    break;
                case CheckType.StageResearchCompleted:
                    // This case requires both IsStage and a matching Stage, while the stage-all
                    // case checks only Stage.
                    if(!technologyItemInfo.IsStage) return;
                    if(technologyItemInfo.Stage != stage) return;
                    break;
                case CheckType.StageAllResearchCompleted:
                    // Matching the completed item's Stage keeps research finished later in other
                    // stages from counting this stage again.
                    if(technologyItemInfo.Stage != stage || !Module<TechnologyModule>.Instance.StageAllResearchCompleted(stage)) return;
                    break;
                default:
                    return;
            }
            AddOne();
        }

        private enum CheckType
        {
            AllResearchCompleted,
            ResearchCompleted,
            StageResearchCompleted,
            StageAllResearchCompleted
        }
    }
}
