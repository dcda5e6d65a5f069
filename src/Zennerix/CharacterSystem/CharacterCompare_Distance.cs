/*
 * Compares two characters by straight-line distance from a shared target, with operands reversed
 * so that the larger distance compares as smaller. With no target set, every pair compares equal.
 */
using System;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs.TableBoxNs;

namespace Zennerix.CharacterSystem
{
    [Serializable]
    public class CharacterCompare_Distance : CharacterCompare
    {
        /// <summary>
        /// Not serialized, so it has to be assigned at runtime before any comparison can use it.
        /// </summary>
        [NonSerialized]
        public I_FollowableTarget Target;
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            if (ObjectUtility.IsNull(Target)) return 0;
            
            float xDistance = GameMathTools.GetP2PDistance(x.Position, Target.GetPosition());
            float yDistance = GameMathTools.GetP2PDistance(y.Position, Target.GetPosition());
            
            return yDistance.CompareTo(xDistance);
        }
    }
}
