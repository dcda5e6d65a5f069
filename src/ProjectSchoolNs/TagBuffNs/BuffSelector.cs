/*
 * Serializable buff id chosen through a selector attribute.
 */
using System;

namespace ProjectSchoolNs.TagBuffNs
{
    [Serializable]
    public struct BuffSelector
    {
        [BuffSelecter]
        public long BuffId;
    }
}
