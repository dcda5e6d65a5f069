/*
 * Serializable organization management rows: a state with range, localized name and work-energy
 * factor, and a discipline level with range and name only.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public struct OrganizationManageStateConfig
    {
        public Vector2 Range;
        public I18nText NameI18n;
        public float WorkEnergyFator;
    }

    [Serializable]
    public struct OrganizationManageDisciplineConfig
    {
        public Vector2 Range;
        public I18nText NameI18n;
    }
}
