/*
 * Serializable entry pairing a special buildable entry with its localized text and icon.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    [I18nText]
    public class SpecialBuildableEntryConfig
    {
        public SpecialBuildableEntry entry;
        public I18nText textI18n;
        public Sprite icon;
    }
}
