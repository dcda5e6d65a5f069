/*
 * Serializable music-club lookups: one maps an instrument type to job indexes, the other maps an
 * instrument type to a strategy category.
 */
using System;
using ProjectSchoolNs.MusicEditorNs;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    [Serializable]
    public struct JobInstrumentalTypeMap
    {
        public InstrumentalTypes InstrumentalTypes;
        public int[] JobIndexs;
    }

    [Serializable]
    public struct StrategyInstrumentalTypeMap
    {
        public InstrumentalTypes InstrumentalTypes;
        public ClubStrategyCategory ClubStrategyCategory;
    }
}
