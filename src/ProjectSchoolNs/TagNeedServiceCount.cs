/*
 * Obsolete serializable count paired with a tag id picked through the tag selector.
 */
using System;
using ProjectSchoolNs.TagBuffNs;

namespace ProjectSchoolNs
{
    [Obsolete]
    [Serializable]
    public struct TagNeedServiceCount
    {
        [TagSelecter]
        public long Id;
        public int Count;
    }
}
