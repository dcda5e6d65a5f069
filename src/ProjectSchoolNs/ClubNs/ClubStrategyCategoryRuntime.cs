/*
 * Wraps a ClubStrategyCategory asset for one club at runtime. The constructor builds one
 * ClubStrategyRuntime per strategy asset, in asset order, and each shares the club and this
 * category. Default interface methods pick strategies by level from that ordered list and compare
 * categories through the asset's BetterThan link.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public interface IClubStrategyCategoryRuntime
    {
        public long Id { get; }
        public string Name { get; }
        public UnityEngine.Sprite Icon { get; }
        public ClubBase Club { get; }
        public long BetterThanId { get; } 
        public IEnumerable<IClubStrategyRuntime> StrategyRuntimes { get; } 
        
        /// <summary>社团策略熟练度</summary>
        public float Proficiency { get; set; }

        /// <summary>获取当前的攻略效果</summary>
        public IClubStrategyRuntime GetStrategyRuntime()
        {
            // LastOrDefault takes the last match in array order, so this gives the highest
            // unlocked strategy only when strategies are listed by ascending UnlockLevel. For
            // example, unlock levels 1, 3 and 5 at club level 4 give the level-3 strategy, and at
            // level 0 they give null.
            return StrategyRuntimes.LastOrDefault(s => s.UnlockLevel <= Club.Level);
        }
        public IClubStrategyRuntime GetStrategy(int level)
        {
            return StrategyRuntimes.LastOrDefault(s => s.UnlockLevel <= level);
        }
        public IClubStrategyRuntime GetUnlockStrategy(int level)
        {
            // This is an exact match: it returns the first strategy unlocked at exactly this
            // level, or null.
            return StrategyRuntimes.FirstOrDefault(s => s.UnlockLevel == level);
        }
        
        public bool IsBetterThan(IClubStrategyCategoryRuntime strategyCategoryRuntime)
        {
            return BetterThanId == strategyCategoryRuntime.Id;
        }
    }

    public class ClubStrategyCategoryRuntime : IClubStrategyCategoryRuntime
    {
        private readonly ClubBase club;
        private readonly ClubStrategyCategory strategyCategory;
        private readonly IClubStrategyRuntime[] strategyRuntimes;

        public long Id => strategyCategory.Id;
        public string Name => strategyCategory.Name;
        public Sprite Icon => strategyCategory.Icon;
        public ClubBase Club => club;
        /// <summary>
        /// -1 stands for no BetterThan asset. Unity's bool check also treats a destroyed reference
        /// as unset.
        /// </summary>
        public long BetterThanId => strategyCategory.BetterThan ? strategyCategory.BetterThan.Id : -1;
        public IEnumerable<IClubStrategyRuntime> StrategyRuntimes => strategyRuntimes;
        public float Proficiency { get; set; }

        public ClubStrategyCategoryRuntime(ClubBase club, ClubStrategyCategory strategyCategory)
        {
            this.club = club;
            this.strategyCategory = strategyCategory;
            strategyRuntimes = new IClubStrategyRuntime[strategyCategory.Strategies.Length];

            for(int i=0;i<strategyCategory.Strategies.Length;i++)
            {
                var strategy = strategyCategory.Strategies[i];
                strategyRuntimes[i] = new ClubStrategyRuntime(club, this, strategy);
            }
        }
    }
}
