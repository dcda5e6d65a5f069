/*
 * Serializable facility type entry holding an ID, a debug name, and a localized name that GetText
 * returns.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    [I18nText]
    public struct FacilityTypeBlockV2
    {
        public int ID;

        public string DebugName;

        public I18nText NameI18n;

        [PostI18nText]
        public string GetText()
        {
            return NameI18n.GetText();
        }
    }
}
