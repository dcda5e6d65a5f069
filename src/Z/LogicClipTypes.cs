/*
 * Serializable logic clip kinds and the start and end markers of a region.
 */
using System;

namespace Z
{
    [Serializable]
    public enum LogicClipType
    {
        Mark,
        LoopRegion,
        TransitonRegion,
        Paused
    }

    [Serializable]
    public enum RegionPoint
    {
        Start,
        End
    }
}
