/*
 * Counts completed ending goals from EndingModule. It can be limited to one ending through
 * endingId and to one game difficulty through difficultyType. Both filters default to any, so with
 * the default settings every completed ending adds one.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.EndingNS;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public class EndGameStatisticCalculator : StatisticCalculator
    {
        [SerializeField] private bool anyEnding = true;

        [SerializeField] private long endingId;
        
        [SerializeField] private bool anyDifficulty = true;

        [SerializeField] private GameDifficultyType difficultyType;

        protected override void OnSetup()
        {
            Module<EndingModule>.Instance.OnEndingGlalCompletedCompleted += OnEndingGlalCompletedCompleted;
        }

        protected override void OnShutdown()
        {
            Module<EndingModule>.Instance.OnEndingGlalCompletedCompleted -= OnEndingGlalCompletedCompleted;
        }

        private void OnEndingGlalCompletedCompleted(EndingGoalRuntime obj)
        {
            if (obj == null)
            {
                return;
            }

            if (anyEnding)
            {
                if (anyDifficulty)
                {
                    AddOne();
                }
                else if (difficultyType == Module<GameModeModule>.Instance.GameDifficulty)
                {
                    AddOne();
                }
                return;
            }

            // With anyEnding off, the goal's Id must equal endingId before the same difficulty
            // test is applied.
            if (endingId == obj.goal.Id)
            {
                if (anyDifficulty)
                {
                    AddOne();
                }
                else if (difficultyType == Module<GameModeModule>.Instance.GameDifficulty)
                {
                    AddOne();
                }
            }
            
        }
        
        
    }
}
