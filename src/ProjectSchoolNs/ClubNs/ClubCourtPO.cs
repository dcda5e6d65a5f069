/*
 * Serializable saved state of one club court: furniture id, external flag, strategy category id
 * and teams.
 */
using System;

namespace ProjectSchoolNs.ClubNs
{
    [Serializable]
    public struct ClubCourtPO
    {
        public long FurnitureId;
        public bool IsExternal;
        public long StrategyCategoryID;
        public TeamPO[] Teams;
    }
}
