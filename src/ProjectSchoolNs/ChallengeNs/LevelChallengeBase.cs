/*
 * Gives challenges a level range backed by an array of per-level configs. MinLevel and MaxLevel
 * come from startLevel and the array length, IsValid checks a level against them, and
 * GetLevelConfig maps a level to an array entry. The nested info base caches the current level's
 * config on each OnSetLevel. The common variant adds a saved running value that AddValue turns
 * into completions each time it reaches TargetValue.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.ChallengeNs
{
    /// <summary>多级挑战项目</summary>
    [Serializable]
    public abstract class
        LevelChallengeBase<TInfo, TLevelConfig> : ChallengeBase<TInfo>, ILevelChallenge
        where TInfo : ChallengeInfo, new() where TLevelConfig : LevelChallengeConfig
    {
        [SerializeField] protected int startLevel = 0;
        [SerializeField] protected TLevelConfig[] levelConfigs;
        /// <summary>最小等级</summary>
        public int MinLevel => startLevel == 0 ? 1 : startLevel;
        /// <summary>最大等级</summary>
        public int MaxLevel => MinLevel + (levelConfigs?.Length ?? 0) - 1;
        /// <summary>
        /// A negative startLevel accepts any level. Otherwise, startLevel 0 with three configs
        /// accepts levels 1 to 3.
        /// </summary>
        public override bool IsValid(int level)
        {
            if (startLevel < 0)
                return true;
            if (level >= MinLevel && level <= MaxLevel)
                return true;
            return false;
        }
        public TLevelConfig GetLevelConfig(int level)
        {
            // An empty array yields no config.
            if (levelConfigs?.Length == 0)
                return default;
            // With a negative startLevel, levels past the end reuse the last config. For example,
            // five configs and level 8 give index 4.
            if (startLevel < 0)
            {
                return levelConfigs[Mathf.Min(level - 1, levelConfigs.Length - 1)];
            }

            // A startLevel of 0 counts as 1, so level 1 maps to index 0. Levels outside the array
            // yield no config.
            var index = level - Mathf.Max(startLevel, 1);
            if (index < 0 || index >= levelConfigs.Length)
                return default;
            return levelConfigs[index];
        }

        LevelChallengeConfig ILevelChallenge.GetLevelConfig(int level)
        {
            return GetLevelConfig(level);
        }

        public abstract class LevelInfoBase<TChallenge> : ChallengeInfo<TChallenge>
            where TChallenge : LevelChallengeBase<TInfo, TLevelConfig>
        {
            protected TLevelConfig levelConfig;
            public override ChallengeReward Reward => levelConfig?.Reward ?? default;

            protected override void OnSetLevel()
            {
                base.OnSetLevel();
                // Reloaded on every level change, so Reward and subclasses read the config for the
                // current level.
                levelConfig = GenericChallenge.GetLevelConfig(Level);
            }
        }
    }

    [Serializable]
    public abstract class CommonLevelChallengeBase<TInfo, TLevelConfig> :
        LevelChallengeBase<TInfo, TLevelConfig> where TInfo : ChallengeInfo, new()
        where TLevelConfig : CommonLevelChallengeConfig
    {
        public abstract class CommonLevelInfoBase<TChallenge> : LevelInfoBase<TChallenge>
            where TChallenge : CommonLevelChallengeBase<TInfo, TLevelConfig>
        {
            protected int currentValue;
            protected override void OnLoadState(ChallengeInfoState challengeInfoState)
            {
                base.OnLoadState(challengeInfoState);
                currentValue = challengeInfoState.CurrentValue;
            }

            protected override void OnSaveState(ChallengeInfoState challengeInfoState)
            {
                base.OnSaveState(challengeInfoState);
                challengeInfoState.CurrentValue = currentValue;
            }

            protected void AddValue(int value)
            {
                // Example: TargetValue 10, currentValue 7 and AddValue(25) give 32. completedCount
                // is then 3, and 2 carries over.
                currentValue += value;
                if (currentValue < levelConfig.TargetValue)
                {
                    NotifyChallengeStateChanged();
                    return;
                }

                var completedCount = currentValue / levelConfig.TargetValue;
                currentValue = Mathf.Max(0, currentValue - completedCount * levelConfig.TargetValue);
                Completed(completedCount);
            }

            protected override Vector2Int OnGetProgressRange()
            {
                return new Vector2Int(currentValue, levelConfig.TargetValue);
            }
        }
    }

    [Serializable]
    public abstract class CommonLevelChallengeBase<TInfo> : CommonLevelChallengeBase<TInfo, CommonLevelChallengeConfig>
        where TInfo : ChallengeInfo, new()
    {
    }
}
