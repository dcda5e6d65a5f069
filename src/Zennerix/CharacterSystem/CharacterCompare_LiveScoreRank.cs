/*
 * Compares characters by the score rank of their live user, found by character id. A character
 * without one gets rank 0, and comparing y against x makes the higher rank number compare as
 * smaller.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.UINs.TableBoxNs;

namespace Zennerix.CharacterSystem
{
    [Serializable]
    public class CharacterCompare_LiveScoreRank : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            LiveUser targetX;
            float xRank  = Module<LiveGamePlayModule>.Instance.TryGetLiveUserByCharacterId(x.Id, out targetX)? targetX.ScoreRank:0;
            LiveUser targetY;
            float yRank  = Module<LiveGamePlayModule>.Instance.TryGetLiveUserByCharacterId(y.Id, out targetY)? targetY.ScoreRank:0;
            return yRank.CompareTo(xRank);
        }
    }
}
