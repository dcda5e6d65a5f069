/*
 * Tracks one school's standing in a match spot and turns that standing into rewards. A MatchSpot
 * owns a list of these entries. It sets each entry's Spot through AddSchool and rewrites its rank
 * in Sort. The rank-based properties, StrategyRuntime and both reward methods all read that spot,
 * so Spot must be assigned before any of them is used.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.MassesNs;
using ProjectSchoolNs.GameItemNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubMatchSchool
    {
        /// <summary>
        /// Zero-based position in the spot's schools list, rewritten by MatchSpot.Sort;
        /// rankToDisplay adds one to it.
        /// </summary>
        public int rank;
        public int score;
        public long schoolID;

        private readonly IClubStrategyCategoryRuntime strategyCategoryRuntime;

        public bool HasStrategy => StrategyCategoryRuntime != null;
        public IClubStrategyCategoryRuntime StrategyCategoryRuntime => strategyCategoryRuntime;
        /// <summary>
        /// Null when no strategy category was given; otherwise the category's strategy for the
        /// current spot's level, so it needs Spot set.
        /// </summary>
        public IClubStrategyRuntime StrategyRuntime => strategyCategoryRuntime?.GetStrategy(matchSpot.Level);

        private MatchSpot matchSpot;

        public MatchSpot Spot
        {
            get { return matchSpot; }
            set { matchSpot = value; }
        }

        public int rankToDisplay => rank + 1;

        public ISchoolConfig school => Module<ClubModule>.Instance.GetSchoolSafe(schoolID);

        /// <summary>
        /// A school ID of zero marks the player's own school, which MatchSpot.Sort keeps at its
        /// stored rank instead of ranking by score.
        /// </summary>
        public bool isPlayer => schoolID == 0;

        public int spotLevel => matchSpot.Level;

        /// <summary>
        /// The zero-based rank divided by the number of schools in the spot; for example, rank 2 of
        /// 8 gives 0.25, and first place gives 0.
        /// </summary>
        public float proportionalRank => (float) rank / matchSpot.schools.Count;

        public ClubMatchSchool(IClubStrategyCategoryRuntime strategyCategoryRuntime, int score, long schoolId)
        {
            this.strategyCategoryRuntime = strategyCategoryRuntime;
            this.score = score;
            schoolID = schoolId;
        }

        /// <summary>
        /// Leaves the strategy category null, so HasStrategy is false and StrategyRuntime returns
        /// null.
        /// </summary>
        public ClubMatchSchool(int score, long schoolId)
        {
            this.score = score;
            schoolID = schoolId;
        }

        /// <summary>
        /// Scans the win or lose list in order and returns the first entry that matches.
        /// Proportional entries match when proportionalRank is below the entry's rank value; other
        /// entries match when the one-based rank equals it exactly. For example, rank 1 of 4 gives
        /// 0.25, which matches a proportional entry of 0.3 but not one of 0.2. When no entry
        /// matches, the last entry is returned.
        /// </summary>
        public ClubMatchReward GetReward(bool win)
        {
            var rewardQuery = win ? matchSpot.SpotConfig.winRewards : matchSpot.SpotConfig.loseRewards;

            foreach (var r in rewardQuery)
            {
                if (r.isProportionalRank)
                {
                    if (this.proportionalRank < r.rank) return r;
                }
                else
                {
                    if (rankToDisplay == r.rank) return r;
                }
            }

            return rewardQuery[^1];
        }

        public void GenRandomItem(bool win, List<long> unlockItem, List<long> AddItem)
        {
            if (win)
            {
                if (matchSpot.SpotConfig.rewardItemConfig != null)
                {
                    // Unity's integer Range excludes its upper bound, so one to four draws are
                    // made.
                    var c = UnityEngine.Random.Range(1, 5);

                    for (int i = 0; i < c; i++)
                    {
                        var item =
                            ProbabilityTool.GetRandomOne<GameItem>(matchSpot.SpotConfig.rewardItemConfig.pool);

                        // A draw can yield no item, so AddItem may receive fewer ids than the
                        // number of draws.
                        if (item)
                        {
                            AddItem.Add(item.Id);
                        }
                    }
                }

                if (matchSpot.SpotConfig.rewardUnlockItemConfig != null)
                {
                    // The filtered pool keeps empty entries and items the item module does not
                    // report as unlocked, so the draw can land on nothing but never picks an
                    // already unlocked item.
                    var list = new List<RandomListItem<GameItem>>();

                    foreach (var randomListItem in matchSpot.SpotConfig.rewardUnlockItemConfig.pool)
                    {
                        if (randomListItem.item == null)
                        {
                            list.CheckAndAdd(randomListItem);
                            continue;
                        }

                        if (!Module<GameItemModule>.Instance.CheckItemIsUnlock(randomListItem.item))
                        {
                            list.CheckAndAdd(randomListItem);
                        }
                    }

                    // At most one unlock item is added per win; losses add nothing at all.
                    if (list.Count > 0)
                    {
                        var item = ProbabilityTool.GetRandomOne<GameItem>(list);

                        if (item)
                        {
                            unlockItem.Add(item.Id);
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            return $"{rankToDisplay} {school?.name}";
        }
    }
}
