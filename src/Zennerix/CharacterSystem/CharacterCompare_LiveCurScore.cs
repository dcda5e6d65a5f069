/*
 * Compares characters by the current score of their live user, looked up by character id through
 * the live gameplay module. A character without a live user scores 0, and the reversed operands
 * make higher scores compare as smaller.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.UINs.TableBoxNs;

namespace Zennerix.CharacterSystem
{
    [Serializable]
    public class CharacterCompare_LiveCurScore : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            LiveUser targetX;
            float xScore  = Module<LiveGamePlayModule>.Instance.TryGetLiveUserByCharacterId(x.Id, out targetX)? targetX.Score:0;
            LiveUser targetY;
            float yScore  = Module<LiveGamePlayModule>.Instance.TryGetLiveUserByCharacterId(y.Id, out targetY)? targetY.Score:0;
            return yScore.CompareTo(xScore);
        }
    }
}
