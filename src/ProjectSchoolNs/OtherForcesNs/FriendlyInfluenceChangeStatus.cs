/*
 * Serializable record of a friendliness change: ticks, state, display flag and mail id.
 */
using System;

namespace ProjectSchoolNs.OtherForcesNs
{
    [Serializable]
    public struct FriendlyInfluenceChangeStatus
    {
        public long ChangedTicks;
        public int State;
        public bool DisplayMessage;
        public long DisplayMailId;
    }

}
