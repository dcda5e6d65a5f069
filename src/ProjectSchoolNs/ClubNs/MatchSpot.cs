/*
 * MatchRank pairs a level with a rank and defaults to level 0 and rank -1. MatchSpot groups the
 * schools at one level under a spot config. It moves schools into its own list and ranks them by
 * score, while keeping the player's school at its stored rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.Map;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    [Serializable]
    public struct MatchRank
    {
        public int Level;
        public int Rank;

        public MatchRank(int level, int rank)
        {
            Level = level;
            Rank = rank;
        }

        public static readonly MatchRank Default = new MatchRank(0, -1);
    }

    public class MatchSpot
    {
        public readonly ClubBase Club;
        public readonly int Level;
        public readonly MatchSpotConfig SpotConfig;

        public List<ClubMatchSchool> schools = new();

        public MatchSpot(ClubBase club, MatchSpotConfig spotConfig, int level)
        {
            Club = club;
            SpotConfig = spotConfig;
            Level = level;
        }

        public void AddSchool(ClubMatchSchool school)
        {
            // Removes the school from any previous spot first, so a school sits in only one spot's
            // list at a time.
            school.Spot?.schools.Remove(school);
            school.Spot = this;
            schools.Add(school);
        }

        /// <summary>
        /// Takes the player out and sorts the rest by descending score. It then reinserts the
        /// player at its previous rank index and rewrites every rank to its list position. For
        /// example, a player at rank 1 with others scoring 50, 80 and 30 gives 80, player, 50, 30,
        /// ranked 0 to 3. Equal scores may come out in either order, since List.Sort is not stable.
        /// </summary>
        public void Sort()
        {
            var playerSchool = schools.FirstOrDefault(s => s.isPlayer);
            schools.Remove(playerSchool);
            schools.Sort((a, b) => b.score.CompareTo(a.score));
            if (playerSchool != null)
            {
                schools.Insert(playerSchool.rank, playerSchool);
            }

            for (int i = 0; i < schools.Count; i++)
            {
                schools[i].rank = i;
            }
        }
    }
}
