/*
 * Serializable pairing of a content id with an integer version.
 */
using System;

namespace ProjectSchoolNs.DLCNs
{
    [Serializable]
    public struct DLCVersion
    {
        public long Id;
        public int Version;
    }
}
