/*
 * Counts how often one configured game mode starts: OnSetup attaches to the game mode module's
 * start event, and each start of a matching mode adds one.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class GameModeStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private GameModeType gameModeType;

        protected override void OnSetup()
        {
            Module<GameModeModule>.Instance.OnGameModeStarted += OnGameModeStarted;
        }

        protected override void OnShutdown()
        {
            Module<GameModeModule>.Instance.OnGameModeStarted -= OnGameModeStarted;
        }

        private void OnGameModeStarted(GameModeType gameModeType)
        {
            // The parameter shadows the field, so this.gameModeType is the configured mode and the
            // bare name is the mode that just started.
            if (this.gameModeType != gameModeType) return;
            AddOne();
        }
    }
}
