/*
 * Serializable furniture type entry placed under a facility type, with a localized name that
 * GetText reads.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    [I18nText]
    public struct FurnitureTypeBlockV2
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

        public string GetText()
        {
            return NameI18n.GetText();
        }
    }
}
