/*
 * Three match tiers, Level1 to Level3, numbered from zero.
 */
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public enum MatchSpotEnum
    {
        Level1 = 0,
        Level2 = 1,
        Level3 = 2,
    }
}
