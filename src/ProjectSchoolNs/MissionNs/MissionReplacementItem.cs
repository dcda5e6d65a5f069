/*
 * Serializable pair of old and new mission ids, both chosen through a mission selector attribute.
 */
using System;

namespace ProjectSchoolNs.MissionNs
{
    [Serializable]
    public struct MissionReplacementItem
    {
        [MissionSelectorAttribute]
        public long OldMissionId;
        [MissionSelectorAttribute]
        public long NewMissionId;
    }
}
