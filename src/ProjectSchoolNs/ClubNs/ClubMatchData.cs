/*
 * Serializable save records for clubs: id, level, last match time, widget settings, match spots
 * listing competing schools with their scores and strategies, and the player's match rank. Field
 * initializers give new records empty collections and turn the automatic widget options on.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using System;
using System.Collections.Generic;

namespace ProjectSchoolNs.ClubNs
{
    [Serializable]
    public class ClubDataPO
    {
        public long Id;
        public int Level;
        public float LastMatchTime;
        public ClubWidgetPO[] ClubWidgets;
        public MatchSpotPO[] Spots;
        public MatchRank PlayerMatchRank = new MatchRank(0, -1);
    }

    [Serializable]
    public class MatchSpotPO
    {
        public List<ClubMatchSchoolPO> Schools = new List<ClubMatchSchoolPO>();
    }

    [Serializable]
    public class ClubMatchSchoolPO
    {
        public int Score;
        public long SchoolID;
        public long StrategyCategoryID;
    }

    [Serializable]
    public class ClubWidgetPO
    {
        public long OrganizationId;
        public bool AutoRecruit = true;
        public bool AutoSelectCaptain = true;
        public bool AutoFillPoint = true;
        public List<FurnitureTrainingPO> FurnitureTrainingDatas = new List<FurnitureTrainingPO>();

        /// <summary>
        /// The attribute points readers to ClubCourts, but the list is still kept and initialized.
        /// </summary>
        [Obsolete("use ClubCourts")]
        public List<long> ExternalSiteFurniture = new List<long>();
        public ClubCourtPO[] ClubCourts = Array.Empty<ClubCourtPO>();
    }
}
