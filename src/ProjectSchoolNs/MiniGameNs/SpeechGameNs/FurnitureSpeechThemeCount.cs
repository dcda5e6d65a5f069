/*
 * Serializable pairing of a furniture id, picked through a selector attribute, with a count.
 */
using System;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    [Serializable]
    public struct FurnitureSpeechThemeCount
    {
        [FurnitureSelector]
        public long furnitureID;
        public int count;
    }
}
