/*
 * Compares characters by current major progress, with operands reversed so that higher progress
 * compares as smaller. Each character's job is used as a Student directly.
 */
using System;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs.TableBoxNs;

namespace Zennerix.CharacterSystem
{
    [Serializable]
    public class CharacterCompare_MajorProgress : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            float progressX = (x.Job as Student).GetCurrentMajorProgress();
            float progressY = (y.Job as Student).GetCurrentMajorProgress();
            return progressY.CompareTo(progressX);
        }
    }
}
