/*
 * Serializable unlock content attached to a technology id chosen through the technology selector.
 */
using System;
using ProjectSchoolNs.TechnologyNs;

namespace ProjectSchoolNs
{
    [Serializable]
    public struct TechNodeAttachContent
    {
        [TechnologySelecter]
        public long id;
        public UnlockDataContent content;
    }
}
