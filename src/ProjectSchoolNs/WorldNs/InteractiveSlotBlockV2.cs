/*
 * Serializable interactive slot entry placed under a facility type, with a localized name that
 * GetText reads.
 */
using System;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    [I18nText]
    public struct InteractiveSlotBlockV2
    {
        [FacilityTypeSelector]
        public int FacilityTypeID;

        public int SubID;

        /// <summary>
        /// Computed, not stored: FacilityTypeID 100 plus SubID 2 gives ID 102.
        /// </summary>
        public int ID => FacilityTypeID + SubID;

        public string DebugName;

        public I18nText NameI18n;

        [PostI18nText]
        public string GetText()
        {
            return NameI18n.GetText();
        }
    }
}
