/*
 * Compares characters by the total score of their live user, looked up by character id. A missing
 * live user counts as 0, and the reversed operands make higher totals compare as smaller.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.UINs.TableBoxNs;

namespace Zennerix.CharacterSystem
{
    [Serializable]
    public class CharacterCompare_LiveTotalScore : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            LiveUser targetX;
            float xScore  = Module<LiveGamePlayModule>.Instance.TryGetLiveUserByCharacterId(x.Id, out targetX)? targetX.TotalScore:0;
            LiveUser targetY;
            float yScore  = Module<LiveGamePlayModule>.Instance.TryGetLiveUserByCharacterId(y.Id, out targetY)? targetY.TotalScore:0;
            return yScore.CompareTo(xScore);
        }
    }
}
