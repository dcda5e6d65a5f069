/*
 * Serializable tag id chosen through a selector attribute.
 */
using System;

namespace ProjectSchoolNs.TagBuffNs
{
    [Serializable]
    public struct TagSelector
    {
        [TagSelecter]
        public long TagID;
    }
}
